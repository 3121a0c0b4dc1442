/*
 * Matches backed-up users to a target web. It queues EnsureUser for each login, loads them all in
 * one ExecuteQuery and then pairs each old ID and login with the new ones.
 */
namespace Prirador.BackupAndRecovery.Core.Utilities
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Client;
    using Prirador.BackupAndRecovery.Core.Config;
    using Prirador.BackupAndRecovery.Core.MetaData;

    public static class UserMapUtility
    {
        /// <summary>
        /// Pairs each backed-up user with the target web's user of the same login.
        /// </summary>
        public static IEnumerable<UserMap> RestoreUserMapFromConfigAndCsv(IEnumerable<UsersData> usersData, Web web)
        {
            // ToList fixes the ensured User objects, so the ones loaded below are the ones read
            // afterwards rather than fresh, unloaded copies.
            var users = usersData.Select(u => new { Old = u, New = web.EnsureUser(u.LoginName) }).ToList();
            foreach (var user in users)
            {
                web.Context.Load(user.New);
            }
            // A single login that cannot be ensured fails the whole request, and no map is
            // returned.
            web.Context.ExecuteQuery();
            return users.Select(u => new UserMap { OldID = u.Old.Id, OldLogin = u.Old.LoginName, NewID = u.New.Id, NewLogin = u.New.LoginName }).ToList();
        }
    }
}
