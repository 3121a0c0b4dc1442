/*
 * Builds a SharePoint Online ClientContext from a login and password, and makes one server
 * round-trip before returning it. A bad URL or rejected credentials therefore fail inside this
 * call rather than at the caller's first query.
 */
namespace Prirador.BackupAndRecovery.Core
{
    using System;
    using System.Security;
    using Microsoft.SharePoint.Client;    

    public static class ContextUtility
    {
        public static ClientContext InitContext(string webFullUrl, string login, string password, string domain = null)
        {
            // Empty strings are rejected the same as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(webFullUrl))
            {
                throw new ArgumentNullException("webFullUrl");
            }

            if (string.IsNullOrEmpty(login))
            {
                throw new ArgumentNullException("login");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            // SharePointOnlineCredentials requires a SecureString, so the plain password is copied
            // into one character by character.
            var securePassword = new SecureString();
            foreach (var c in password)
            {
                securePassword.AppendChar(c);
            }
           
            var context = new ClientContext(webFullUrl);
            context.Credentials = new SharePointOnlineCredentials(login, securePassword);
            var web = context.Web;
            context.Load(web);
            try
            {
                // Loading the Web forces an authenticated request, which confirms that the URL and
                // credentials work.
                context.ExecuteQuery();
            }
            catch
            {
                // A failed connection is disposed here so no half-initialised context leaks; the
                // bare throw rethrows the original exception.
                context.Dispose();
                throw;
            }

            // The returned context is open and owned by the caller, who must dispose it.
            return context;
        }
    }
}
