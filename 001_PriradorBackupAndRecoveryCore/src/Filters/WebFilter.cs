/*
 * Builds a tree of WebFilter nodes, one per web with its lists, either from a live client web or
 * from saved WebMetadata. The public CreateFromWeb overloads and CreateFromWebFiltered all lead
 * into the private five-argument CreateFromWeb. That method reads the web's properties and picks
 * its lists, narrowed by the include filter entry when one matches the web. It then descends into
 * sub webs while the depth limit allows. GetNodeAndDescendants flattens the finished tree.
 */
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Prirador.BackupAndRecovery.Core.Config;
using Prirador.BackupAndRecovery.Core.MetaData;

namespace Prirador.BackupAndRecovery.Core.Filters
{
    public class WebFilter : MapFilterBase
    {
        private readonly List<WebFilter> _webs = new List<WebFilter>();
        public List<WebFilter> Webs => _webs;
        public string Url { get; set; }
        public List<ListFilter> Lists { get; set; }

        public IEnumerable<WebFilter> GetNodeAndDescendants()
        {
            // Yields this node first and then each child's subtree in order, a lazy depth-first
            // pre-order walk.
            return new[] { this }.Concat(Webs.SelectMany(t => t.GetNodeAndDescendants()));
           
        }


        public static WebFilter CreateFromWeb(Web web, bool recursive = true)
        {
            // A maxWebDepth of 0 means no depth limit, so recursive true here walks every sub web.
            return CreateFromWeb(web, 0, recursive);

        }

        public static WebFilter CreateFromWeb(Web web, int maxWebDepth)
        {
           return CreateFromWeb(web, maxWebDepth, true);
        }

        public static WebFilter CreateFromWebMetadata(WebMetadata webMeta)
        {
            var web = new WebFilter()
            {
                ID = webMeta.WebId,
                Title = webMeta.Title,
                Url = webMeta.Url,
                ServerRelativeUrl = webMeta.ServerRelativeUrl
            };
            // ParentWebID reads web.ID, which the initializer above has already set; ToList runs
            // the lambda immediately.
            web.Lists = webMeta.Lists.Select(l => new ListFilter { ID = l.Id, Title = l.Title, ParentWebID = web.ID }).ToList();
            foreach (var subWeb in webMeta.Webs)
            {
                web.Webs.Add(CreateFromWebMetadata(subWeb));
            }
            return web;
        }

        internal static WebFilter CreateFromWebFiltered(Web web, IncludeFilter includeFilter, bool recursive)
        {
            int currentDepth = 0;
            return CreateFromWeb(web, 0, recursive, includeFilter, ref currentDepth);
        }

        private static WebFilter CreateFromWeb(Web web, int maxWebDepth, bool recursive)
        {
            int currentDepth = 0;
            return CreateFromWeb(web, maxWebDepth, recursive, null, ref currentDepth);
        }

        private static WebFilter CreateFromWeb(Web web, int maxWebDepth, bool recursive, IncludeFilter includeFilter, ref int currentDepth)
        {

            // Loads these properties, including the Webs and Lists collections, before the code
            // below reads them.
            web.EnsureProperties(w => w.Id, w => w.Title, w => w.Url, w => w.ServerRelativeUrl, w => w.Webs, w => w.Lists);
            var webFilter = new WebFilter()
            {
                ID = web.Id,
                Title = web.Title,
                Url = web.Url,
                ServerRelativeUrl = web.ServerRelativeUrl
            };
            if (includeFilter != null)
            {
                var webIncludeFilter = includeFilter.GetWebConfig(web);
                if (webIncludeFilter != null)
                {
                    webFilter.Lists = web.Lists.Where(l => webIncludeFilter.HasList(l)).Select(l => new ListFilter { ID = l.Id, Title = l.Title, ParentWebID = webFilter.ID }).ToList();
                }
                else
                {
                    // A web with no entry in the include filter keeps all its lists and is still
                    // descended into.
                    webFilter.Lists = web.Lists.Select(l => new ListFilter { ID = l.Id, Title = l.Title, ParentWebID = webFilter.ID }).ToList();
                }
            }
            else
            {
                webFilter.Lists = web.Lists.Select(l => new ListFilter { ID = l.Id, Title = l.Title, ParentWebID = webFilter.ID }).ToList();
            }

            if (recursive)
            {
                // Take maxWebDepth 1: the root runs at depth 0, and since 0 < 1 its children are
                // visited at depth 1. For those children 1 < 1 fails, so the tree holds only the
                // root and its direct sub webs. A negative maxWebDepth passes neither test and
                // adds no sub webs.
                if ((maxWebDepth > 0 && currentDepth < maxWebDepth) || maxWebDepth == 0)
                {
                    // currentDepth is passed by ref and restored after the sub webs, so every
                    // sibling starts at the same depth.
                    currentDepth++;
                    foreach (var subWeb in web.Webs)
                    {
                        webFilter.Webs.Add(CreateFromWeb(subWeb, maxWebDepth, recursive, includeFilter, ref currentDepth));
                    }
                    currentDepth--;
                }
            }
            return webFilter;
        }
    }
}
