/*
 * Describes the command-line arguments as an attribute-annotated class that the CommandLine parser
 * fills in, and Program reads the filled object to choose the operation, the SharePoint URL, the
 * local folder and the credentials. Source and Destination swap roles with Operation: for backup
 * Source is the site URL and Destination a folder, and for recovery it is the other way round.
 */
using CommandLine;
using CommandLine.Text;

namespace Prirador.BackupAndRecovery.BRCmd
{
    public class Options
    {
        [Option("ConfigPath", Required = false, DefaultValue = "Config.xml",
            HelpText = "Config file path")]
        public string ConfigPath { get; set; }

        [Option('u', "User", Required = true,
            HelpText = "Enter SharePoint user login")]
        public string UserName { get; set; }

        [Option('p', "Password", Required = true,
            HelpText = "Enter SharePoint user password")]
        public string UserPassword { get; set; }

        [Option('s', "Source", Required = true,
            HelpText = "SharePoint website absolute url")]
        public string Source { get; set; }

        [Option("Domain", Required = false,
            HelpText = "Domain of the user. For Windows authentication")]
        public string Domain { get; set; }

        [Option('d', "Destination", Required = true,
            HelpText = "Destination url for recovery or folder path for backup operation")]
        public string Destination { get; set; }

        [Option('o', "Operation", Required = true,
            HelpText = "Operation: backup | recovery")]
        public OperationType Operation { get; set; }

        /// <summary>
        /// Defaults to OFFICE365, and the help text is built with nameof so it shows the enum
        /// member names as they are written.
        /// </summary>
        [Option("AuthMode", Required = false, DefaultValue = AuthMode.OFFICE365,
            HelpText = "Authentication mode: "+nameof(AuthMode.NTLM)+" | "+nameof(AuthMode.OFFICE365))]
        public AuthMode AuthenticationMode { get; set; }

        [Option('r', "Recursive", HelpText = "Recursively save data from subsites (only for backup)")]
        public bool Recursive { get; set; }

        /// <summary>
        /// The parser fills this with the errors from the last parse, and GetUsage passes them
        /// through DefaultParsingErrorsHandler so they are listed under the help text.
        /// </summary>
        [ParserState]
        public IParserState LastParserState { get; set; }

        [HelpOption]
        public string GetUsage()
        {
            return HelpText.AutoBuild(this,
              (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current));
        }
    }
}
