/*
 * Gives each test its own temp folder holding copies of the sample site JSON files and Config.xml.
 * It points the environment variable used for site lookups at that copy, for this process and for
 * the child processes it starts. Run launches the tool there and captures both output streams,
 * Backup wraps Run for the usual backup call, and Dispose deletes the whole folder. The assembly
 * attribute turns off parallel test runs, because the environment variable is process-wide and
 * each Scratch overwrites it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prirador.BackupAndRecovery.Tests
{
    /// <summary>
    /// A scratch working folder with copies of the sample sites, pointed at by
    /// SHAREPOINT_STANDIN_DIR, where BRCmd.exe runs as a user would run it.
    /// </summary>
    public sealed class Scratch : IDisposable
    {
        public const string Source = "http://localhost/sites/source";
        public const string Target = "http://localhost/sites/target";

        public Scratch()
        {
            // A hyphen-free GUID makes each folder name unique, and creating Sites also creates
            // Dir.
            Dir = Path.Combine(Path.GetTempPath(), "brcmd-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Sites);
            var repo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the first folder that contains stubs/sites.
            while (!Directory.Exists(Path.Combine(repo.FullName, "stubs", "sites")))
            {
                repo = repo.Parent;
            }
            foreach (var site in Directory.GetFiles(Path.Combine(repo.FullName, "stubs", "sites"), "*.json"))
            {
                File.Copy(site, Path.Combine(Sites, Path.GetFileName(site)));
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.xml"), Path.Combine(Dir, "Config.xml"));
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_DIR", Sites);
        }

        public string Dir { get; }

        public string Sites => Path.Combine(Dir, "sites");

        public string Out { get; private set; }

        public string Err { get; private set; }

        /// <summary>Runs BRCmd.exe (under Mono where it is the runtime) in the scratch folder.</summary>
        public string Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BRCmd.exe");
            // Each argument is wrapped in double quotes so a value with spaces stays one argument.
            var arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            // Under Mono, the mono host is started with the exe path first. MONO_IOMAP set to all
            // makes Mono's file-path lookups ignore case and tolerate either path separator.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["SHAREPOINT_STANDIN_DIR"] = Sites;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill and stall the child.
                var err = process.StandardError.ReadToEndAsync();
                Out = process.StandardOutput.ReadToEnd();
                Err = err.Result;
                process.WaitForExit();
            }
            return Out;
        }

        /// <summary>Backs a site up into the scratch folder and returns the stamped folder.</summary>
        public string Backup(string site, params string[] extra)
        {
            Run(new[] { "-o", "Backup", "-s", site, "-d", "backup", "-u", "admin@contoso.test", "-p", "secret" }.Concat(extra).ToArray());
            Assert.Contains("Completed.", Out);
            // Single fails unless the run created exactly one stamped folder under backup.
            return Directory.GetDirectories(Path.Combine(Dir, "backup")).Single();
        }

        public void Dispose()
        {
            // Deletes recursively, removing the site copies, backups and logs together.
            Directory.Delete(Dir, true);
        }
    }
}
