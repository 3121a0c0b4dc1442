// Stand-in for the PnP core library (OfficeDevPnP.Core): sign-in (not rebuilt: no password is
// checked), logging through System.Diagnostics.Trace, and the extension methods the project calls,
// working on the stand-in's site files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Entities;

namespace OfficeDevPnP.Core
{
    public class AuthenticationManager
    {
        public ClientContext GetNetworkCredentialAuthenticatedContext(string siteUrl, string user, string password, string domain)
        {
            return new ClientContext(siteUrl) { Credentials = new NetworkCredential(user, password, domain) };
        }

        public ClientContext GetSharePointOnlineAuthenticatedContextTenant(string siteUrl, string tenantUser, string tenantUserPassword)
        {
            var password = new SecureString();
            foreach (var c in tenantUserPassword ?? "")
            {
                password.AppendChar(c);
            }
            return new ClientContext(siteUrl) { Credentials = new SharePointOnlineCredentials(tenantUser, password) };
        }
    }
}

namespace OfficeDevPnP.Core.Diagnostics
{
    /// <summary>Each entry goes to the Trace listeners as "time [source] [level] message".</summary>
    public static class Log
    {
        internal static void Write(string level, string source, string message, object[] args, Exception ex = null)
        {
            var text = args != null && args.Length > 0 ? string.Format(message, args) : message;
            if (ex != null)
            {
                text += " " + ex;
            }
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{source}] [{level}] {text}");
            Trace.Flush();
        }

        public static void Info(string source, string message, params object[] args) => Write("Information", source, message, args);

        public static void Error(string source, string message, params object[] args) => Write("Error", source, message, args);

        public static void Error(Exception ex, string source, string message, params object[] args) => Write("Error", source, message, args, ex);
    }

    public class PnPMonitoredScope : IDisposable
    {
        private readonly string _name;

        public PnPMonitoredScope(string name)
        {
            _name = name;
        }

        public void LogInfo(string message, params object[] args) => Log.Write("Information", _name, message, args);

        public void LogError(string message, params object[] args) => Log.Write("Error", _name, message, args);

        public void LogError(Exception ex, string message, params object[] args) => Log.Write("Error", _name, message, args, ex);

        /// <summary>
        /// Dispose does nothing here, and the constructor logs nothing. PnP's scope logs its start
        /// and, on Dispose, its end with the elapsed time.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace OfficeDevPnP.Core.Entities
{
    public class SiteEntity
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string SiteOwnerLogin { get; set; }
        public string Template { get; set; }
        public long StorageMaximumLevel { get; set; }
        public long StorageWarningLevel { get; set; }
        public int TimeZoneId { get; set; }
        public double UserCodeMaximumLevel { get; set; }
        public double UserCodeWarningLevel { get; set; }
    }

    public class FieldCreationInformation
    {
        public FieldCreationInformation(FieldType fieldType)
        {
            FieldType = fieldType;
        }

        public FieldType FieldType { get; }
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string InternalName { get; set; }
        public bool Required { get; set; }
    }
}

namespace OfficeDevPnP.Core.Utilities
{
    public static class UrlUtility
    {
        public static string Combine(string path, params string[] relativePaths)
        {
            var result = path ?? "";
            foreach (var relative in relativePaths.Where(r => !string.IsNullOrEmpty(r)))
            {
                result = result.TrimEnd('/') + "/" + relative.TrimStart('/');
            }
            return result;
        }
    }
}

namespace Microsoft.SharePoint.Client
{
    public static class ClientObjectExtensions
    {
        public static TResult EnsureProperty<T, TResult>(this T clientObject, Expression<Func<T, TResult>> propertySelector) where T : ClientObject
        {
            // Runs the query on every call and never loads the selected property. PnP's version
            // loads the property and runs a query only when that property is not loaded yet.
            clientObject.Context.ExecuteQuery();
            return propertySelector.Compile()(clientObject);
        }

        public static void EnsureProperties<T>(this T clientObject, params Expression<Func<T, object>>[] propertySelector) where T : ClientObject
        {
            clientObject.Context.Load(clientObject, propertySelector);
            clientObject.Context.ExecuteQuery();
        }

        public static void ExecuteQueryRetry(this ClientRuntimeContext clientContext, int retryCount = 10, int delay = 500, string userAgent = null)
        {
            // retryCount, delay and userAgent are ignored, so the query runs once. PnP retries
            // with growing delays when SharePoint throttles the request.
            clientContext.ExecuteQuery();
        }
    }

    public static class PnPWebExtensions
    {
        private static IEnumerable<ContentType> ContentTypesOf(Web web, bool searchInSiteHierarchy) =>
            (searchInSiteHierarchy ? web.Ancestors() : new[] { web }).SelectMany(w => w.ContentTypeData);

        public static bool ContentTypeExistsByName(this Web web, string contentTypeName, bool searchInSiteHierarchy = false) =>
            GetContentTypeByName(web, contentTypeName, searchInSiteHierarchy) != null;

        public static bool ContentTypeExistsById(this Web web, string contentTypeId, bool searchInSiteHierarchy = false) =>
            ContentTypesOf(web, searchInSiteHierarchy).Any(c => string.Equals(c.IdValue, contentTypeId, StringComparison.OrdinalIgnoreCase));

        public static ContentType GetContentTypeByName(this Web web, string contentTypeName, bool searchInSiteHierarchy = false)
        {
            var contentType = ContentTypesOf(web, searchInSiteHierarchy).FirstOrDefault(c => string.Equals(c.Name, contentTypeName, StringComparison.OrdinalIgnoreCase));
            if (contentType != null)
            {
                contentType.Context = web.Context;
            }
            return contentType;
        }

        public static ContentType CreateContentTypeFromXMLString(this Web web, string xmlStructure)
        {
            var xml = XElement.Parse(xmlStructure);
            var contentType = new ContentType { Context = web.Context, IdValue = (string)xml.Attribute("ID"), Name = (string)xml.Attribute("Name") };
            web.ContentTypeData.Add(contentType);
            return contentType;
        }

        public static void CreateFieldsFromXMLString(this Web web, string xmlStructure)
        {
            var xml = XElement.Parse(xmlStructure);
            foreach (var field in xml.Name.LocalName == "Field" ? new[] { xml } : xml.Descendants("Field"))
            {
                web.Fields.Add(Field.FromXml(field), false);
            }
        }

        public static bool WebExists(this Web web, string webUrl) => GetWeb(web, webUrl) != null;

        public static Web GetWeb(this Web web, string webUrl) =>
            web.WebData.FirstOrDefault(w => string.Equals(w.ServerRelativeUrl.Split('/').Last(), webUrl.Trim('/'), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// inheritNavigation is ignored here. PnP uses it to set whether the new web shares its
        /// parent's navigation.
        /// </summary>
        public static Web CreateWeb(this Web parentWeb, SiteEntity subsite, bool inheritPermissions = true, bool inheritNavigation = true)
        {
            var web = new Web
            {
                Context = parentWeb.Context,
                Site = parentWeb.Site,
                ParentWeb = parentWeb,
                Id = Guid.NewGuid(),
                Title = subsite.Title,
                WebTemplate = subsite.Template,
                ServerRelativeUrl = parentWeb.Combine(subsite.Url)
            };
            if (!inheritPermissions)
            {
                web.BreakRoleInheritance(true, false);
            }
            parentWeb.WebData.Add(web);
            return web;
        }

        public static bool ListExists(this Web web, string listTitle) => GetListByTitle(web, listTitle) != null;

        /// <summary>
        /// The expressions are ignored here. PnP loads those list properties along with the list.
        /// </summary>
        public static List GetListByTitle(this Web web, string listTitle, params Expression<Func<List, object>>[] expressions) =>
            web.Lists.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));

        public static List GetListByUrl(this Web web, string webRelativeUrl, params Expression<Func<List, object>>[] expressions) =>
            web.Lists.FirstOrDefault(l => Web.Same(l.RootFolderUrl, web.Combine(webRelativeUrl)));

        public static bool DoesFolderExists(this Web web, string serverRelativeFolderUrl) =>
            web.Lists.Any(l => Web.Same(l.RootFolderUrl, serverRelativeFolderUrl) || l.FolderItem(serverRelativeFolderUrl) != null);

        /// <summary>Creates the missing folders of a web-relative path in the list it starts in.</summary>
        public static Folder EnsureFolderPath(this Web web, string webRelativeUrl, params Expression<Func<Folder, object>>[] expressions)
        {
            var url = web.Combine(webRelativeUrl);
            var list = web.Lists.Where(l => (url + "/").StartsWith(l.RootFolderUrl + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => l.RootFolderUrl.Length).FirstOrDefault();
            if (list == null)
            {
                throw new ServerException("No list contains the folder path " + url);
            }
            var current = list.RootFolderUrl;
            foreach (var segment in url.Substring(current.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var next = current + "/" + segment;
                if (list.FolderItem(next) == null)
                {
                    list.NewItem(FileSystemObjectType.Folder, current, segment);
                }
                current = next;
            }
            return new Folder(list, current);
        }

        /// <summary>
        /// groupIsOwner, updateAndExecuteQuery and onlyAllowMembersViewMembership are ignored. In
        /// PnP, groupIsOwner makes the new group its own owner, and onlyAllowMembersViewMembership
        /// limits who can see the group's members.
        /// </summary>
        public static Group AddGroup(this Web web, string groupName, string groupDescription, bool groupIsOwner, bool updateAndExecuteQuery = true, bool onlyAllowMembersViewMembership = false)
        {
            var group = new Group { Context = web.Context, Id = web.Site.NextPrincipalId(), Title = groupName, Description = groupDescription };
            web.Site.GroupData.Add(group);
            return group;
        }
    }

    public static class PnPListExtensions
    {
        /// <summary>
        /// defaultContent is ignored here. In PnP, true moves the content type to the front of the
        /// list's content type order so it becomes the default.
        /// </summary>
        public static void AddContentTypeToList(this List list, ContentType contentType, bool defaultContent = false)
        {
            if (!list.ContentTypeData.Any(c => c.IdValue == contentType.IdValue))
            {
                list.ContentTypeData.Add(new ContentType { IdValue = contentType.IdValue, Name = contentType.Name });
            }
        }

        public static View CreateView(this List list, string viewName, ViewType viewType, string[] viewFields, uint rowLimit, bool setAsDefault, string query = null, bool personal = false, bool paged = false)
        {
            if (setAsDefault)
            {
                list.ViewData.ForEach(v => v.DefaultView = false);
            }
            var view = new View
            {
                Context = list.Context, Title = viewName, ViewType = viewType.ToString().ToUpperInvariant(), ViewFields = (viewFields ?? new string[0]).ToList(),
                RowLimit = rowLimit, DefaultView = setAsDefault, ViewQuery = query, PersonalView = personal, Paged = paged
            };
            list.ViewData.Add(view);
            return view;
        }

        public static TField CreateField<TField>(this List list, FieldCreationInformation fieldCreationInformation, bool executeQuery = true) where TField : Field
        {
            var field = Field.Create(fieldCreationInformation.FieldType);
            field.Id = fieldCreationInformation.Id == Guid.Empty ? Guid.NewGuid() : fieldCreationInformation.Id;
            field.InternalName = fieldCreationInformation.InternalName;
            field.Title = fieldCreationInformation.DisplayName;
            field.Required = fieldCreationInformation.Required;
            return (TField)list.Fields.Add(field, true);
        }
    }

    public static class PnPFolderExtensions
    {
        public static File GetFile(this Folder folder, string fileName) =>
            folder.List.ItemData.Select(i => i.File).FirstOrDefault(f => f != null && Web.Same(f.ServerRelativeUrl, folder.ServerRelativeUrl + "/" + fileName));

        public static File UploadFile(this Folder folder, string fileName, Stream stream, bool overwriteIfExists)
        {
            var existing = GetFile(folder, fileName)?.ListItemAllFields;
            if (existing != null && !overwriteIfExists)
            {
                throw new ServerException("A file with the name " + fileName + " already exists.");
            }
            var item = existing ?? folder.List.NewItem(FileSystemObjectType.File, folder.ServerRelativeUrl, fileName);
            var data = new MemoryStream();
            stream.CopyTo(data);
            item.Content = data.ToArray();
            return item.File;
        }
    }
}
