/*
 * These tests drive SharePointAcsContextProvider through hand-built request, response and session
 * fakes, with a context token signed in the test. The first request carries the token and should
 * yield a SharePointAcsContext that is stored in the session under "SPContext" and backed by a
 * secure, HttpOnly "SPCacheKey" cookie. Later requests that share the session get that context
 * back only when their cookie matches the cache key. Missing pieces, a wrong audience or a broken
 * signature must yield null or an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using Prirador.BackupAndRecovery.BRCmd;
using Xunit;

namespace Prirador.BackupAndRecovery.Tests
{
    /// <summary>
    /// The test plays the web host: its own request, response, session and cookies.
    /// </summary>
    public class AcsContextTests
    {
        private const string HostUrl = "https://contoso.test/sites/source";
        /// <summary>
        /// Both values come from app settings; the secret must be Base64 because Token decodes it
        /// to get the HMAC key.
        /// </summary>
        private static readonly string ClientId = ConfigurationManager.AppSettings["ClientId"];
        private static readonly string ClientSecret = ConfigurationManager.AppSettings["ClientSecret"];

        private class Request : HttpRequestBase
        {
            private readonly NameValueCollection _query = new NameValueCollection();
            private readonly NameValueCollection _form = new NameValueCollection();
            private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
            private readonly Uri _url;

            public Request(string host, string token)
            {
                // The host given here forms the request URL, which the tests expect to match the
                // host in the token's audience.
                _url = new Uri("https://" + host + "/Pages/Default.aspx");
                _query["SPHostUrl"] = HostUrl;
                _query["SPLanguage"] = "en-US";
                // A null token leaves the form empty, which models a follow-up request that can
                // only rely on the session and cookie.
                if (token != null)
                {
                    _form["SPAppToken"] = token;
                }
            }

            public override NameValueCollection QueryString => _query;
            public override NameValueCollection Form => _form;
            public override HttpCookieCollection Cookies => _cookies;
            public override Uri Url => _url;
        }

        private class Response : HttpResponseBase
        {
            private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
            public override HttpCookieCollection Cookies => _cookies;
            /// <summary>
            /// Appended cookies go into the same collection that Cookies returns, so the test can
            /// read back what the provider wrote.
            /// </summary>
            public override void AppendCookie(HttpCookie cookie) => _cookies.Add(cookie);
        }

        private class Session : HttpSessionStateBase
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public override object this[string name]
            {
                // Missing keys read as null instead of throwing, so tests can assert that nothing
                // was saved.
                get => _values.TryGetValue(name, out var value) ? value : null;
                set => _values[name] = value;
            }
        }

        private class Context : HttpContextBase
        {
            private readonly Request _request;
            private readonly Response _response = new Response();
            private readonly Session _session;

            public Context(Request request, Session session)
            {
                _request = request;
                _session = session;
            }

            public override HttpRequestBase Request => _request;
            public override HttpResponseBase Response => _response;
            public override HttpSessionStateBase Session => _session;
        }

        /// <summary>
        /// Converts to Base64url as JWT uses it: padding is dropped and '+' and '/' become '-' and
        /// '_'. For example, two bytes encode to 4 characters with one '=', which leaves 3.
        /// </summary>
        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>An HS256 context token for the add-in at appHost, signed with the test config's secret.</summary>
        private static string Token(string appHost)
        {
            // Unix seconds. With nbf one minute back and exp one hour ahead, the token is valid
            // whenever the test runs.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // The audience is ClientId/appHost@realm-1, and appctx is JSON nested as an escaped
            // string inside JSON; it carries the cache key that the test expects back.
            string payload = "{\"aud\":\"" + ClientId + "/" + appHost + "@realm-1\",\"iss\":\"sts@realm-1\","
                             + "\"nbf\":" + (now - 60) + ",\"exp\":" + (now + 3600) + ",\"appctx\":\"{\\\"CacheKey\\\":\\\"cache-key-1\\\"}\"}";
            string unsigned = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(payload));
            using (var hmac = new HMACSHA256(Convert.FromBase64String(ClientSecret)))
            {
                // The HS256 signature is computed over the ASCII bytes of "header.payload", then
                // Base64url-encoded and appended as the third segment.
                return unsigned + "." + Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(unsigned)));
            }
        }

        [Fact]
        public void ValidTokenCreatesAndSavesContextThatTheCookieBringsBack()
        {
            var provider = new SharePointAcsContextProvider();
            var session = new Session();
            var first = new Context(new Request("addin.test", Token("addin.test")), session);

            var created = Assert.IsType<SharePointAcsContext>(provider.GetSharePointContext(first));

            Assert.Equal(new Uri(HostUrl), created.SPHostUrl);
            Assert.Equal("en-US", created.SPLanguage);
            Assert.Equal("cache-key-1", created.CacheKey);
            Assert.Same(created, session["SPContext"]);
            var cookie = first.Response.Cookies["SPCacheKey"];
            Assert.Equal("cache-key-1", cookie.Value);
            Assert.True(cookie.Secure && cookie.HttpOnly);

            var next = new Request("addin.test", null);
            next.Cookies.Add(new HttpCookie("SPCacheKey", "cache-key-1"));
            // A request with only the matching cookie must return the very object saved in the
            // session, not a rebuilt one.
            Assert.Same(created, provider.GetSharePointContext(new Context(next, session)));

            var wrongCookie = new Request("addin.test", null);
            wrongCookie.Cookies.Add(new HttpCookie("SPCacheKey", "other"));
            // A cookie that doesn't match the stored cache key must not unlock the saved context.
            Assert.Null(provider.GetSharePointContext(new Context(wrongCookie, session)));
        }

        [Fact]
        public void RequestWithoutHostTokenOrRightAudienceGetsNoContext()
        {
            var provider = new SharePointAcsContextProvider();
            var session = new Session();

            // Three refusals in turn: no token, a token issued for another host, and a missing
            // SPHostUrl. None of them may leave a context in the session.
            Assert.Null(provider.GetSharePointContext(new Context(new Request("addin.test", null), session)));
            Assert.Null(provider.GetSharePointContext(new Context(new Request("other.test", Token("addin.test")), session)));
            var noHost = new Request("addin.test", Token("addin.test"));
            noHost.QueryString.Remove("SPHostUrl");
            Assert.Null(provider.GetSharePointContext(new Context(noHost, session)));
            Assert.Null(session["SPContext"]);
        }

        [Fact]
        public void TamperedSignatureIsRefusedWithAnException()
        {
            var token = Token("addin.test");
            // The last two signature characters are replaced, with "BB" if they were already "AA",
            // so the token always differs from the signed one.
            token = token.Substring(0, token.Length - 2) + (token.EndsWith("AA") ? "BB" : "AA");

            Assert.Throws<SecurityTokenValidationException>(() =>
                new SharePointAcsContextProvider().GetSharePointContext(new Context(new Request("addin.test", token), new Session())));
        }
    }
}
