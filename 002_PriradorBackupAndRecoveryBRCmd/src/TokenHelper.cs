using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using Microsoft.IdentityModel.S2S.Tokens;
using Microsoft.IdentityModel.Tokens;

namespace Prirador.BackupAndRecovery.BRCmd
{
    /// <summary>
    /// Reads and checks the context token that SharePoint sends to a web add-in. ClientId and
    /// ClientSecret (base64) come from the config file's app settings.
    /// </summary>
    public static class TokenHelper
    {
        private static readonly string[] ContextTokenParameterNames = { "AppContext", "AppContextToken", "AccessToken", "SPAppToken" };
        private static readonly string ClientId = ConfigurationManager.AppSettings["ClientId"];
        private static readonly string ClientSecret = ConfigurationManager.AppSettings["ClientSecret"];

        public static string GetContextTokenFromRequest(HttpRequestBase request)
        {
            return ContextTokenParameterNames
                .SelectMany(name => new[] { request.Form[name], request.QueryString[name] })
                .FirstOrDefault(token => !string.IsNullOrEmpty(token));
        }

        /// <summary>
        /// Checks the token's signature with ClientSecret and its lifetime, then that its audience
        /// is ClientId/appHostName@realm.
        /// </summary>
        public static SharePointContextToken ReadAndValidateContextToken(string contextTokenString, string appHostName)
        {
            var key = Convert.FromBase64String(ClientSecret);
            var token = new SharePointContextToken(new JsonWebSecurityTokenHandler().ReadAndValidateToken(contextTokenString, key));

            string expectedAudience = ClientId + "/" + appHostName + "@" + token.Realm;
            if (!string.Equals(token.Audience, expectedAudience, StringComparison.OrdinalIgnoreCase))
            {
                throw new AudienceUriValidationFailedException("The token's audience is not " + expectedAudience);
            }
            return token;
        }
    }

    public class SharePointContextToken : JsonWebSecurityToken
    {
        public SharePointContextToken(JsonWebSecurityToken token)
            : base(token.Issuer, token.Audience, token.ValidFrom, token.ValidTo, token.Claims)
        {
        }

        public string Realm => Audience?.Substring(Audience.IndexOf('@') + 1);

        /// <summary>
        /// The CacheKey of the token's appctx claim.
        /// </summary>
        public string CacheKey
        {
            get
            {
                string appctx = Claims.FirstOrDefault(c => c.ClaimType == "appctx")?.Value;
                return appctx == null ? null : new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(appctx)["CacheKey"] as string;
            }
        }
    }
}
