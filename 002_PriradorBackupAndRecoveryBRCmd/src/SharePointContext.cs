/*
 * Carries the SharePoint values that a web add-in request brings and chooses a context for each
 * request. GetSharePointContext reads SPHostUrl first and returns null without a usable one.
 * Otherwise it asks a subclass for a saved context. Only when none is found, or the subclass
 * rejects it, does it build a new one from the query string and have the subclass save it. The ACS
 * variant also keeps the raw context token and the cache key from the parsed token.
 */
using System;
using System.Web;

namespace Prirador.BackupAndRecovery.BRCmd
{
    /// <summary>
    /// The SharePoint values a web add-in receives on its query string.
    /// </summary>
    public abstract class SharePointContext
    {
        /// <summary>
        /// These are query-string keys; GetSPHostUrl and GetSharePointContext read their values
        /// from Request.QueryString.
        /// </summary>
        public const string SPHostUrlKey = "SPHostUrl";
        public const string SPAppWebUrlKey = "SPAppWebUrl";
        public const string SPLanguageKey = "SPLanguage";
        public const string SPClientTagKey = "SPClientTag";
        public const string SPProductNumberKey = "SPProductNumber";

        protected SharePointContext(Uri spHostUrl, Uri spAppWebUrl, string spLanguage, string spClientTag, string spProductNumber)
        {
            SPHostUrl = spHostUrl;
            SPAppWebUrl = spAppWebUrl;
            SPLanguage = spLanguage;
            SPClientTag = spClientTag;
            SPProductNumber = spProductNumber;
        }

        public Uri SPHostUrl { get; }
        public Uri SPAppWebUrl { get; }
        public string SPLanguage { get; }
        public string SPClientTag { get; }
        public string SPProductNumber { get; }

        /// <summary>
        /// The SPHostUrl query value as an absolute http or https URI, else null.
        /// </summary>
        public static Uri GetSPHostUrl(HttpRequestBase httpRequest)
        {
            return Uri.TryCreate(httpRequest.QueryString[SPHostUrlKey], UriKind.Absolute, out Uri spHostUrl) &&
                   (spHostUrl.Scheme == Uri.UriSchemeHttp || spHostUrl.Scheme == Uri.UriSchemeHttps)
                ? spHostUrl
                : null;
        }
    }

    /// <summary>
    /// A context created from an ACS context token.
    /// </summary>
    public class SharePointAcsContext : SharePointContext
    {
        private readonly SharePointContextToken _contextToken;

        public SharePointAcsContext(Uri spHostUrl, Uri spAppWebUrl, string spLanguage, string spClientTag, string spProductNumber, string contextToken, SharePointContextToken contextTokenObj)
            : base(spHostUrl, spAppWebUrl, spLanguage, spClientTag, spProductNumber)
        {
            ContextToken = contextToken;
            _contextToken = contextTokenObj;
        }

        public string ContextToken { get; }

        /// <summary>
        /// This is null when no parsed token was passed in, or when the token carries no appctx
        /// claim.
        /// </summary>
        public string CacheKey => _contextToken?.CacheKey;
    }

    /// <summary>
    /// Gives a web request its SharePoint context: the saved one while it stays valid, else a new
    /// one made from the request and saved.
    /// </summary>
    public abstract class SharePointContextProvider
    {
        public SharePointContext GetSharePointContext(HttpContextBase httpContext)
        {
            Uri spHostUrl = SharePointContext.GetSPHostUrl(httpContext.Request);
            // Without a valid host URL, nothing is loaded, created or saved.
            if (spHostUrl == null)
            {
                return null;
            }

            SharePointContext spContext = LoadSharePointContext(httpContext);
            // Validation runs only on a context that was found, because the null check comes
            // first.
            if (spContext == null || !ValidateSharePointContext(spContext, httpContext))
            {
                var query = httpContext.Request.QueryString;
                // A missing or relative SPAppWebUrl leaves spAppWebUrl null, and the context is
                // still built with it.
                Uri.TryCreate(query[SharePointContext.SPAppWebUrlKey], UriKind.Absolute, out Uri spAppWebUrl);
                spContext = CreateSharePointContext(spHostUrl, spAppWebUrl, query[SharePointContext.SPLanguageKey],
                    query[SharePointContext.SPClientTagKey], query[SharePointContext.SPProductNumberKey], httpContext.Request);
                // A null from CreateSharePointContext is returned as is, and nothing is saved.
                if (spContext != null)
                {
                    // Only a newly built context is saved, so a valid loaded one is never
                    // rewritten.
                    SaveSharePointContext(spContext, httpContext);
                }
            }
            return spContext;
        }

        protected abstract SharePointContext CreateSharePointContext(Uri spHostUrl, Uri spAppWebUrl, string spLanguage, string spClientTag, string spProductNumber, HttpRequestBase httpRequest);

        protected abstract bool ValidateSharePointContext(SharePointContext spContext, HttpContextBase httpContext);

        protected abstract SharePointContext LoadSharePointContext(HttpContextBase httpContext);

        protected abstract void SaveSharePointContext(SharePointContext spContext, HttpContextBase httpContext);
    }
}
