/*
 * Keeps one SharePoint ACS context per user session in a web app. A context is built from the
 * context token carried by the request, stored in session state along with a cache-key cookie, and
 * later reused only if the incoming request still matches it. The four overrides are hooks called
 * by the base SharePointContextProvider.
 */
using System;
using System.Net;
using System.Web;
using Microsoft.IdentityModel.S2S.Tokens;
using Microsoft.IdentityModel.Tokens;
namespace Prirador.BackupAndRecovery.BRCmd
{
    public class SharePointAcsContextProvider : SharePointContextProvider
    {
        private const string SPContextKey = "SPContext";
        private const string SPCacheKeyKey = "SPCacheKey";

        protected override SharePointContext CreateSharePointContext(Uri spHostUrl, Uri spAppWebUrl, string spLanguage, string spClientTag, string spProductNumber, HttpRequestBase httpRequest)
        {
            // Note: The pattern used here is for demonstration only. A real-world implementation may have a more complex cache and may not be appropriate in all circumstances.
            string contextTokenString = TokenHelper.GetContextTokenFromRequest(httpRequest);
            // Without a context token in the request no context can be built, so null is returned.
            if (string.IsNullOrEmpty(contextTokenString))
                return null;

            SharePointContextToken contextToken = null;
            try
            {
                // The token is validated with the request's host authority as audience; network
                // failures and audience mismatches give null, and any other exception propagates
                // to the caller.
                contextToken = TokenHelper.ReadAndValidateContextToken(contextTokenString, httpRequest.Url.Authority);
            }
            catch (WebException)
            {
                return null;
            }
            catch (AudienceUriValidationFailedException)
            {
                return null;
            }

            return new SharePointAcsContext(spHostUrl, spAppWebUrl, spLanguage, spClientTag, spProductNumber, contextTokenString, contextToken);
        }

        protected override bool ValidateSharePointContext(SharePointContext spContext, HttpContextBase httpContext)
        {
            SharePointAcsContext spAcsContext = spContext as SharePointAcsContext;

            if (spAcsContext != null)
            {
                Uri spHostUrl = SharePointContext.GetSPHostUrl(httpContext.Request);
                string contextToken = TokenHelper.GetContextTokenFromRequest(httpContext.Request);
                HttpCookie spCacheKeyCookie = httpContext.Request.Cookies[SPCacheKeyKey];
                string spCacheKey = spCacheKeyCookie != null ? spCacheKeyCookie.Value : null;

                // The cached context is accepted only if the host URL equals the stored one, the
                // cookie's cache key is non-empty and equal to the stored key, the stored token is
                // non-empty, and the request carries either no token or the same token; a
                // different token in the request causes a rejection.
                return spHostUrl == spAcsContext.SPHostUrl &&
                    !string.IsNullOrEmpty(spAcsContext.CacheKey) &&
                    spCacheKey == spAcsContext.CacheKey &&
                    !string.IsNullOrEmpty(spAcsContext.ContextToken) &&
                    (string.IsNullOrEmpty(contextToken) || contextToken == spAcsContext.ContextToken);
            }

            // A null context, or one of any other type, always fails validation.
            return false;
        }

        protected override SharePointContext LoadSharePointContext(HttpContextBase httpContext)
        {
            // Gives null if the session holds nothing under the key or holds an object that is not
            // an ACS context.
            return httpContext.Session[SPContextKey] as SharePointAcsContext;
        }

        protected override void SaveSharePointContext(SharePointContext spContext, HttpContextBase httpContext)
        {
            SharePointAcsContext spAcsContext = spContext as SharePointAcsContext;
            if (spAcsContext != null)
            {
                // The cookie is sent only over HTTPS and hidden from scripts, and it ties the
                // browser to the session copy checked in ValidateSharePointContext.
                HttpCookie spCacheKeyCookie = new HttpCookie(SPCacheKeyKey)
                {
                    Value = spAcsContext.CacheKey,
                    Secure = true,
                    HttpOnly = true
                };

                httpContext.Response.AppendCookie(spCacheKeyCookie);
            }

            // This runs even when the cast failed, so saving a non-ACS context sets the session
            // entry to null.
            httpContext.Session[SPContextKey] = spAcsContext;
        }
    }
}
