/*
 * Runs one backup or recovery of a SharePoint site from the command line. Main parses arguments
 * into Options, sets up trace logging to the console and a timestamped file, checks the local
 * path, builds an authenticated ClientContext for whichever side is the site, and hands it to
 * BackupOperation or RecoveryOperation. Both operations load GlobalOptions from the XML config,
 * wrap the local folder in a LocalStorageProvider, and pass both to the Core Backup or Restore
 * class. Each web request sent through the context increments the static RequestCount, which each
 * operation logs when it ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using CommandLine;
using OfficeDevPnP.Core;
using OfficeDevPnP.Core.Diagnostics;
using Prirador.BackupAndRecovery.Core;
using Prirador.BackupAndRecovery.Core.Config;
using Prirador.BackupAndRecovery.Core.Data.StorageProviders;
using Prirador.BackupAndRecovery.Core.MetaData;
using Microsoft.SharePoint.Client;
using System.Web.Script.Serialization;

namespace Prirador.BackupAndRecovery.BRCmd
{
    class Program
    {
        public static readonly string DateTimeFormat = "yyyyMMddHHmm";
        public static readonly string LogCategory = "Prirador Backup & Recovery Cmd";
        /// <summary>
        /// Incremented only by the handler attached in GetContext and read only for the final log
        /// line of each operation.
        /// </summary>
        public static int RequestCount = 0;

        static void Main(string[] args)
        {
            var opt = new Options();
            var isOptParsed = Parser.Default.ParseArguments(args, opt);

            // If parsing fails, no log file is created and nothing runs, but "Completed." is still
            // printed.
            if (isOptParsed)
            {
                InitLogging();

                if (CheckArgs(opt))
                {
                    // For backup the site is Source; for recovery it is Destination, and Source is
                    // the backup folder.
                    string targetUrl = (opt.Operation == OperationType.Backup) ? opt.Source : opt.Destination;

                    // ctx is null when authentication threw, and both operations test for that
                    // before doing anything.
                    var ctx = GetContext(opt.AuthenticationMode, targetUrl, opt.UserName, opt.UserPassword, opt.Domain);

                    if (opt.Operation == OperationType.Backup)
                    {
                        BackupOperation(ctx, opt);
                    }
                    else if (opt.Operation == OperationType.Recovery)
                    {
                        RecoveryOperation(ctx, opt);
                    }
                }
            }
            Console.WriteLine("Completed.");
            // Flushes and closes the console and file listeners.
            Trace.Close();
        }

        private static bool CheckArgs(Options opt)
        {
            bool res = true;

            if (opt.Operation == OperationType.Backup)
            {
                try
                {
                    // This only checks the path's syntax, throwing on illegal characters or
                    // unsupported formats; the folder does not have to exist at this point.
                    Path.GetFullPath(opt.Destination);
                }
                catch(Exception e)
                {
                    res = false;
                    Log.Error(LogCategory, "Destination: {0}", e.Message);
                }
            }
            else if (opt.Operation == OperationType.Recovery)
            {
                // Recovery reads the backup from this folder, so it must already exist.
                if (!Directory.Exists(opt.Source))
                {
                    res = false;
                    Log.Error(LogCategory, "Source folder '{0}' doesn't exist", opt.Source);
                }
            }
            return res;
        }

        private static void InitLogging()
        {
            // The Logs folder is relative to the working directory, and the file name carries a
            // minute-resolution timestamp, so with FileMode.Append two runs started in the same
            // minute write to the same file.
            if (!Directory.Exists("Logs"))
            {
                Directory.CreateDirectory("Logs");
            }

            // Create a writer and open the file:
            TextWriterTraceListener textLogger = new TextWriterTraceListener(new FileStream("Logs\\GarleZaCmdLog_" + DateTime.Now.ToString(DateTimeFormat) + ".log", FileMode.Append, FileAccess.Write));
            ConsoleTraceListener consoleLogger = new ConsoleTraceListener();
            Trace.Listeners.Add(consoleLogger);
            Trace.Listeners.Add(textLogger);
        }

        private static void RecoveryOperation(ClientContext ctx, Options opt)
        {
            if (ctx != null && CheckWebAccess(ctx))
            {
                try
                {
                    var gOptions = GlobalOptions.LoadFromXml(opt.ConfigPath);

                    LocalStorageProvider storage = new LocalStorageProvider(opt.Source);
                    // Reads the global metadata file written at backup time, by the name held in
                    // Constants.GlobalMetaFileName.
                    var text = storage.ReadAllText(Constants.GlobalMetaFileName);

                    // Get backup metadata
                    var jsSerializer = new JavaScriptSerializer
                    {
                        MaxJsonLength = int.MaxValue
                    };

                    // MaxJsonLength was raised to int.MaxValue just above so large metadata does
                    // not exceed the serializer's default length limit.
                    BackupMetadata backup = jsSerializer.Deserialize<BackupMetadata>(text);

                    // Restore gets the context, the deserialized metadata, the same storage to
                    // read backed-up files from, and the RestoreConfig section of the config.
                    var recovery = new Prirador.BackupAndRecovery.Core.Restore(ctx, backup, storage,
                        gOptions.RestoreConfig, null);

                    // Restore data to sharepoint site
                    recovery.DoRestore();
                }
                catch (Exception e)
                {
                    // A failure in config loading, reading, deserializing or restoring is logged
                    // here, and the program still finishes through Main.
                    Log.Error(e, LogCategory, e.Message);
                }
            }
            Log.Info("Program", "Request counter: " + RequestCount);
        }

        private static void BackupOperation(ClientContext ctx, Options opt)
        {
            if (ctx != null && CheckWebAccess(ctx))
            {
                try
                {
                    GlobalOptions gOptions = GlobalOptions.LoadFromXml(opt.ConfigPath);
                    // The -r flag overrides any Recursive value loaded from the config file.
                    gOptions.BackupConfig.Recursive = opt.Recursive;
                    LocalStorageProvider storage = new LocalStorageProvider(opt.Destination);

                    Backup bak = new Backup(ctx, storage, gOptions.BackupConfig);
                    bak.DoBackup();
                }
                catch (Exception e)
                {
                    Log.Error(e, LogCategory, e.Message);
                }
            }
            Log.Info("Program", "Request counter: " + RequestCount);
        }

        private static bool CheckWebAccess(ClientContext ctx)
        {
            try
            {
                // Forces a round trip to load ServerRelativeUrl; a wrong URL or bad credentials
                // surface as an exception here, and the operation is then skipped.
                ctx.Web.EnsureProperty(w => w.ServerRelativeUrl);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogCategory, e.Message);
            }
            return false;
        }

        // Chose web authentication mode by AuthenticationMode enum
        private static ClientContext GetContext(AuthMode authMode, string site, string user, string password, string domain)
        {
            ClientContext ctx = null;
            try
            {
                Log.Info(LogCategory, "Authentication mode: {0}", authMode);
                var authMgr = new AuthenticationManager();
                // NTLM passes the domain along; OFFICE365 does not use it.
                switch (authMode)
                {
                    case AuthMode.NTLM:
                        ctx = authMgr.GetNetworkCredentialAuthenticatedContext(site, user, password, domain);
                        break;
                    case AuthMode.OFFICE365:
                        ctx = authMgr.GetSharePointOnlineAuthenticatedContextTenant(site, user, password);
                        break;
                }

                // Counts every request this context sends, including the one made by
                // CheckWebAccess.
                ctx.ExecutingWebRequest += (sender, args) =>
                {
                    RequestCount++;
                };
            }
            catch (Exception e)
            {
                Log.Error(LogCategory, e.Message);
            }
            // Null when authentication failed; callers test for that.
            return ctx;
        }
    }
}
