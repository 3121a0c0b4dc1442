// Stand-in for SharePoint's client library (Microsoft.SharePoint.Client) and the SharePoint server
// behind it: the client context and the object/collection plumbing. Sites are JSON files in the
// folder named by SHAREPOINT_STANDIN_DIR (default "sites"); see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.SharePoint.Client
{
    public class WebRequestEventArgs : EventArgs
    {
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        /// <summary>
        /// The password is ignored here, whereas the real SharePointOnlineCredentials uses it to
        /// sign in to SharePoint Online.
        /// </summary>
        public SharePointOnlineCredentials(string username, SecureString password)
        {
            UserName = username;
        }

        public string UserName { get; }

        public NetworkCredential GetCredential(Uri uri, string authType) => null;
    }

    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Exception> _pendingErrors = new List<Exception>();
        private string _savedText;
        internal Site SiteData;
        internal string SitePath;
        internal Exception NotFound;

        public ICredentials Credentials { get; set; }

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter() }
        };

        /// <summary>The stand-in holds no connection, so there is nothing to release.</summary>
        public void Dispose()
        {
        }

        internal void Fail(string message) => _pendingErrors.Add(new ServerException(message));

        /// <summary>
        /// Nothing is fetched here, and every property is readable without a Load. The real client
        /// throws for a property or collection that was not loaded and then run through
        /// ExecuteQuery. Only retrievals of the form x =&gt; x.Collection.Where(...) change
        /// anything.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            ClientObjectQueryableExtension.ApplyRetrievals(clientObject, retrievals);
        }

        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            // The results are produced at once, whereas the real LoadQuery gives an enumerable
            // that is filled only by the next ExecuteQuery.
            return clientObjects.ToList();
        }

        /// <summary>One request: raises ExecutingWebRequest, reports the first deferred error and
        /// writes the site file back when it changed.</summary>
        public void ExecuteQuery()
        {
            ExecutingWebRequest?.Invoke(this, new WebRequestEventArgs());
            if (NotFound != null)
            {
                throw NotFound;
            }
            if (_pendingErrors.Count > 0)
            {
                // Only the first pending error is thrown and the rest are dropped, and nothing is
                // written to the site file in that call.
                var error = _pendingErrors[0];
                _pendingErrors.Clear();
                throw error;
            }
            var text = JsonConvert.SerializeObject(SiteData, JsonSettings);
            if (text != _savedText)
            {
                // Changes made through the objects reach the site file only when ExecuteQuery runs
                // and finds the serialized text changed.
                System.IO.File.WriteAllText(SitePath, text);
                _savedText = text;
            }
        }

        internal void MarkSaved(string text) => _savedText = text;
    }

    public class ClientContext : ClientRuntimeContext
    {
        private readonly Web _web;

        public ClientContext(string webFullUrl)
        {
            var dir = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_DIR");
            dir = string.IsNullOrEmpty(dir) ? "sites" : dir;
            var url = webFullUrl.TrimEnd('/');
            var best = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.json")
                    .Select(p => new { Path = p, Site = JsonConvert.DeserializeObject<Site>(System.IO.File.ReadAllText(p), JsonSettings) })
                    .Where(f => f.Site?.Url != null && (url + "/").StartsWith(f.Site.Url.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(f => f.Site.Url.Length).FirstOrDefault()
                : null;
            if (best != null)
            {
                SitePath = best.Path;
                SiteData = best.Site;
                MarkSaved(JsonConvert.SerializeObject(SiteData, JsonSettings));
                SiteData.Attach(this);
                _web = SiteData.AllWebs().FirstOrDefault(w => string.Equals(w.Url.TrimEnd('/'), url, StringComparison.OrdinalIgnoreCase));
            }
            if (_web == null)
            {
                // The 404 is raised by every later ExecuteQuery, not by this constructor, matching
                // the real client, which contacts the server only on ExecuteQuery.
                NotFound = new WebException("The remote server returned an error: (404) Not Found.");
                SiteData = SiteData ?? new Site { Url = url };
                _web = new Web { Context = this, Site = SiteData };
            }
        }

        public Web Web => _web;

        public Site Site => SiteData;
    }

    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ClientObject
    {
        public ClientRuntimeContext Context { get; internal set; }
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    /// <summary>A live view over the stand-in's stored objects; a Where inside a Load or Include
    /// retrieval narrows what the collection yields, as a loaded collection does.</summary>
    internal interface IFilterable
    {
        void SetFilter(Delegate filter);
    }

    public class ClientObjectCollection<T> : ClientObject, IQueryable<T>, IFilterable where T : ClientObject
    {
        private readonly Func<IEnumerable<T>> _source;
        private readonly Action<T> _wire;
        internal Func<T, bool> Filter;

        internal ClientObjectCollection(ClientRuntimeContext context, Func<IEnumerable<T>> source, Action<T> wire = null)
        {
            Context = context;
            _source = source;
            _wire = wire;
        }

        internal T Wire(T item)
        {
            if (item != null)
            {
                item.Context = Context;
                _wire?.Invoke(item);
            }
            return item;
        }

        void IFilterable.SetFilter(Delegate filter) => Filter = (Func<T, bool>)filter;

        /// <summary>The first element that matches; else a placeholder, and the error is
        /// reported by the next ExecuteQuery.</summary>
        internal T FindOrFail(Func<T, bool> match, string error, Func<T> placeholder)
        {
            var item = All.FirstOrDefault(match);
            if (item == null)
            {
                Context.Fail(error);
                item = placeholder();
            }
            return Wire(item);
        }

        internal IEnumerable<T> All => _source().Select(Wire).ToList();

        private IQueryable<T> Query => new EnumerableQuery<T>(All.Where(x => Filter == null || Filter(x)));

        public Type ElementType => typeof(T);

        public Expression Expression => Query.Expression;

        public IQueryProvider Provider => Query.Provider;

        public IEnumerator<T> GetEnumerator() => Query.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ClientObjectQueryableExtension
    {
        public static IQueryable<T> Include<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            foreach (var item in clientObjects.ToList())
            {
                ApplyRetrievals(item, retrievals);
            }
            return clientObjects;
        }

        /// <summary>Each retrieval of the form x => x.Collection.Where(predicate) sets what that
        /// collection yields; x => x.Collection loads it whole again.</summary>
        internal static void ApplyRetrievals<T>(T clientObject, Expression<Func<T, object>>[] retrievals)
        {
            foreach (var retrieval in retrievals)
            {
                var body = retrieval.Body is UnaryExpression u ? u.Operand : retrieval.Body;
                var call = body as MethodCallExpression;
                var member = (call != null && call.Method.Name == "Where" ? call.Arguments[0] : body) as MemberExpression;
                if (member == null || member.Expression != retrieval.Parameters[0] || !typeof(IFilterable).IsAssignableFrom(member.Type))
                {
                    continue;
                }
                var collection = (IFilterable)Expression.Lambda(member, retrieval.Parameters).Compile().DynamicInvoke(clientObject);
                var predicate = call != null && call.Method.Name == "Where" ? (LambdaExpression)(call.Arguments[1] is UnaryExpression q ? q.Operand : call.Arguments[1]) : null;
                collection?.SetFilter(predicate?.Compile());
            }
        }
    }
}
