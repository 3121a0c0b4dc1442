/*
 * Lists the webs a backup is limited to and finds the entry for a given web. An entry matches on
 * either the web's ID or its server-relative URL, so only one of the two has to agree.
 */
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using Prirador.BackupAndRecovery.Core.Config;

namespace Prirador.BackupAndRecovery.Core.Config
{
    public class IncludeFilter
    {
        private List<WebBackupConfig> _webs = new List<WebBackupConfig>();
        public List<WebBackupConfig> Webs
        {
            get { return _webs; }
            set { _webs = value; }
        }

        /// <summary>
        /// Matches on either the ID or the server-relative URL, as GetWebConfig does.
        /// </summary>
        public bool HasWeb(Web web)
        {
            return Webs.Any(t => t.ID == web.Id || t.ServerRelativeUrl == web.ServerRelativeUrl);
        }

        public WebBackupConfig GetWebConfig(Web web)
        {
            // Returns the first matching entry in list order, or null when none matches.
            return Webs.FirstOrDefault(t => t.ID == web.Id || t.ServerRelativeUrl == web.ServerRelativeUrl);
        }

    }
}
