/*
 * Backs up a SharePoint site through the client object model in two passes: it first gathers a
 * tree of web and list metadata for a filtered set of webs, then copies each listed list's data as
 * CSV through the storage provider, and finally writes the whole metadata tree as JSON. Control
 * runs from DoBackup through _initWebFilter, GetBackupMetadata and the recursive GetWebMetadata
 * and GetListsMetadata, then through the recursive BackupWeb and BackupLists over the gathered
 * WebMetadata. The shared _logger is assigned only in DoBackup, and BackupMeta must be filled
 * before BackupWeb and SaveSerializeMetaData read it. Options flags decide which metadata parts
 * are collected.
 */
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Prirador.BackupAndRecovery.Core.Config;
using Prirador.BackupAndRecovery.Core.Data.StorageProviders;
using Prirador.BackupAndRecovery.Core.Extensions;
using System.Linq.Expressions;
using Prirador.BackupAndRecovery.Core.Filters;
using Prirador.BackupAndRecovery.Core.MetaData;
using System.Web.Script.Serialization;

namespace Prirador.BackupAndRecovery.Core
{
    public partial class Backup
    {
        /// <summary>
        /// Assigned only inside DoBackup, yet every logging method uses it, so those methods are
        /// meant to be reached while DoBackup is running.
        /// </summary>
        private PnPMonitoredScope _logger;
        /// <summary>
        /// Keeps its default instance when the WebFilter constructor is used, because that
        /// constructor never assigns Options.
        /// </summary>
        private BackupOptions _options = new BackupOptions(); 
        private ClientContext _context;
        /// <summary>
        /// Filled by _initWebFilter; DoBackup reads WebMeta.WebId from it and SaveSerializeMetaData
        /// serializes all of it.
        /// </summary>
        private BackupMetadata _backupMeta;
        private IStorageProvider _storageProvider;
        private WebFilter _webFilter;

        /// <summary>Represents backup options.
        /// 
        /// </summary>
        public BackupOptions Options 
        { 
            get { return _options; } 
            private set { _options = value; } 
        }
        public ClientContext Context
        {
            get { return _context; }
            private set { _context = value; }
        }
        public BackupMetadata BackupMeta
        {
            get { return _backupMeta; }
            private set { _backupMeta = value; }
        }
        public IStorageProvider StorageProvider
        {
            get { return _storageProvider; }
            private set { _storageProvider = value; }
        }
        public WebFilter WFilter
        {
            get { return _webFilter; }
            private set { _webFilter = value; }
        }
        public Backup(ClientContext context, IStorageProvider storageProvider, BackupOptions options)
        {
            Context = context;
            StorageProvider = storageProvider;
            Options = options;
        }

        /// <summary>
        /// With this constructor the given filter is used as is, while the metadata parts gathered
        /// still follow the flags of the default BackupOptions.
        /// </summary>
        public Backup(ClientContext context, IStorageProvider storageProvider, WebFilter webFilter)
        {
            Context = context;
            StorageProvider = storageProvider;
            WFilter = webFilter;
        }
        private void _initWebFilter()
        {
            // The filter is built from Options only when the constructor supplied none.
            WFilter = WFilter ?? WebFilter.CreateFromWebFiltered(Context.Web, Options.IncludeFilter, Options.Recursive);
            _logger.LogInfo("Begin: Get metadata");
            // Metadata is gathered before any data is copied, since BackupWeb walks the resulting
            // WebMetadata tree rather than the site.
            BackupMeta = GetBackupMetadata(WFilter);
            _logger.LogInfo("End: Get metadata");
        }

        /// <summary>
        /// Get lists metadata from specified web
        /// </summary>
        public List<ListMetaData> GetListsMetadata(Web web, List<Guid> filterLists)
        {
            // Returns only non-hidden lists whose Id is in filterLists, with their properties
            // already loaded in one request.
            var lists = GetListsForProcessing(web, filterLists);
            var listsData = new List<ListMetaData>();

            foreach (var list in lists)
            {
                var listData = new ListMetaData
                {
                    Id = list.Id,
                    Title = list.Title,
                    Url = list.RootFolder.ServerRelativeUrl.TrimStart(web.ServerRelativeUrl),
                    Description = list.Description,
                    BaseTemplate = list.BaseTemplate,
                    BaseType = list.BaseType,
                    HasUniqueRoleAssignments = list.HasUniqueRoleAssignments
                };

                _logger.LogInfo("Save list \"{0}\" views", list.Title);
                listData.ViewsMeta = SaveViewsMeta(list);

                // Fields were already limited to non-hidden ones on the server; this adds a
                // client-side check that FieldMetadata supports the field type, and the projection
                // runs when AddRange enumerates it.
                IQueryable<FieldMetadata> fieldsData = list.Fields.Where(f=> FieldMetadata.IsFieldTypeSupported(f)).Select(f => new FieldMetadata(f));
                IQueryable<ContentTypeMetaData> ctData = list.ContentTypes.Select(ct => new ContentTypeMetaData(ct));
                // Role assignments are recorded only for lists that break inheritance, so an empty
                // RoleAssignmentsData means the list inherits from its web.
                if (list.HasUniqueRoleAssignments)
                {
                    var roleAssignmentsData = list.RoleAssignments.Select(r => new RoleAssignmentsData(r));
                    listData.RoleAssignmentsData.AddRange(roleAssignmentsData);
                }
                listData.ContentTypesData.AddRange(ctData);
                listData.FieldsData.AddRange(fieldsData);
                listsData.Add(listData);
            }
            return listsData;
        }

        private List<ViewMeta> SaveViewsMeta(List list)
        {
            // Loads the Views collection only if it is not loaded yet, which may cost one server
            // round trip.
            var viewCollection = list.EnsureProperty(li => li.Views);
            var viewsData = new List<ViewMeta>();

            foreach (var view in viewCollection)
            {
                // Views needing client integration, read-only, hidden or untitled views are left
                // out of the metadata.
                if (view.RequiresClientIntegration || view.ReadOnlyView || view.Hidden || string.IsNullOrEmpty(view.Title))
                    continue;

                // ViewFields is loaded separately for each kept view, so a list with many views
                // costs one request per view when the fields are not yet loaded.
                view.EnsureProperty(v => v.ViewFields);
                var viewData = new ViewMeta
                {
                    Title = view.Title,
                    ViewTypeKind = view.ViewType,
                    RowLimit = view.RowLimit,
                    ViewFields = view.ViewFields.ToArray(),
                    PersonalView = view.PersonalView,
                    Paged = view.Paged,
                    Default = view.DefaultView
                };
                // Query stays unset when the view has no query text, rather than holding an empty
                // string.
                if (!string.IsNullOrEmpty(view.ViewQuery))
                {
                    viewData.Query = view.ViewQuery;
                }

                viewsData.Add(viewData);
            }

            return viewsData;
        }

        /// <summary>
        /// Returns the not hidden web lists whose ids are in the filter
        /// </summary>
        private IEnumerable<List> GetListsForProcessing(Web web, List<Guid> filterLists)
        {
            // Include asks for every list property that GetListsMetadata reads, so the lists,
            // their non-hidden fields and non-hidden content types arrive in a single batch.
            var listsQuery = web.Lists
                                     .Include(list => list.Title, list => list.Id, list => list.DefaultDisplayFormUrl,
                                      list => list.SchemaXml, list => list.BaseTemplate, list => list.BaseType,
                                      list => list.TemplateFeatureId, list => list.Description, list => list.RootFolder,
                                      list => list.HasUniqueRoleAssignments, list=>list.RoleAssignments,
                                      list=>list.Fields.Where(ff=>!ff.Hidden),
                                      list=>list.ContentTypes.Where(ct=>!ct.Hidden));

            // Hidden lists are dropped in the server query, and ExecuteQuery runs once for the
            // whole set.
            var listsAsyncRequest = web.Context.LoadQuery(listsQuery.
                                                            Where(list => !list.Hidden));
            web.Context.ExecuteQuery();
            // The Id filter is applied lazily on the client; an empty filterLists yields no lists,
            // so nothing is backed up for that web.
            return listsAsyncRequest.Where(list => filterLists.Contains(list.Id));
        }

        /// <summary>
        /// Folders and other non-file items return early, and only file items have their content
        /// saved.
        /// </summary>
        private void ProcessItemFile(Web web, ListItem item)
        {
            item.EnsureProperty(i => i.FileSystemObjectType);

            if (item.FileSystemObjectType != FileSystemObjectType.File)
                return;

            var itemFile = item.EnsureProperty(itm => itm.File);
            ProcessFile(web, itemFile);
        }

        private IEnumerable<string> GetAttachmentsForListItem(ListItem listItem)
        {
            var attachments = new List<string>();

            foreach (Attachment attachment in listItem.AttachmentFiles)
            {
                // Each attachment is opened by its server-relative URL on the item's parent web
                // and saved, and the same URL is returned so it can be recorded.
                var attachmentFile = listItem.ParentList.ParentWeb.GetFileByServerRelativeUrl(attachment.ServerRelativeUrl);
                listItem.Context.Load(attachmentFile);

                ProcessFile(listItem.ParentList.ParentWeb, attachmentFile);
                attachments.Add(attachment.ServerRelativeUrl);
            }

            return attachments;
        }

        private void ProcessFile(Web web, File file)
        {
            file.EnsureProperty(f => f.ServerRelativeUrl);
            // OpenBinaryStream only queues the request; its Value is filled after the following
            // query runs.
            var fileData = file.OpenBinaryStream();

            // Execute query which converts Stream object from InProgress to Completed State
            Context.ExecuteQueryRetry(10, 500);

            if (fileData != null)
            {
                web.EnsureProperty(w => w.ServerRelativeUrl);
                // The file is stored under its own server-relative URL, so stored paths mirror the
                // site's folder structure.
                StorageProvider.SaveFromStream(fileData.Value, file.ServerRelativeUrl);
            }
        }

        /// <summary>
        /// DoBackup
        /// </summary>
        public void DoBackup()
        {
            // The scope lives only for this call; _logger keeps pointing at it after it is
            // disposed.
            using (var scope = new PnPMonitoredScope("Core"))
            {
                _logger = scope;
                _logger.LogInfo("Begin: Backup");
                // Set before any save in this run, so every file written by the provider during
                // the run sees the same timestamp.
                StorageProvider.TimeStamp = DateTime.Now;
                _initWebFilter();
                // The root web is reopened by the id recorded in the metadata and loaded together
                // with its ServerRelativeUrl, which BackupLists uses to build CSV paths.
                var web = Context.Site.OpenWebById(BackupMeta.WebMeta.WebId);
                Context.Load(web);
                Context.Load(web, w => w.ServerRelativeUrl);
                Context.ExecuteQuery();
                BackupWeb(web, BackupMeta.WebMeta);
                // The metadata JSON is written last, after all list data.
                SaveSerializeMetaData();
                _logger.LogInfo("End: Backup");
            }
        }

        /// <summary>
        /// saves the metadata of the site to the storage
        /// </summary>
        private void SaveSerializeMetaData()
        {
            _logger.LogInfo("Begin: Save Global Meta");
            // MaxJsonLength is raised to Int32.MaxValue because the serializer's default limit of
            // 2,097,152 characters would make Serialize throw on large site metadata.
            var serializer = new JavaScriptSerializer {MaxJsonLength = Int32.MaxValue};
            var webSerialized = serializer.Serialize(BackupMeta);
            StorageProvider.SaveFromText(webSerialized, Constants.GlobalMetaFileName);
            _logger.LogInfo("End: Save Global Meta");
        }

        private void BackupWeb(Web web, WebMetadata webMeta)
        {
            _logger.LogInfo("Begin: Backup web: " + webMeta.Url);

            BackupLists(web, webMeta.Lists);

            // Child webs come from the metadata tree, each opened with its own ExecuteQuery, so
            // the recursion depth equals the depth of the filter tree.
            foreach (var childweb in webMeta.Webs)
            {
                var w = Context.Site.OpenWebById(childweb.WebId);
                Context.Load(w);
                Context.ExecuteQuery();
                BackupWeb(w, childweb);
            }
            _logger.LogInfo("End: Backup web: " + webMeta.Url);
        }


        private void BackupLists(Web web, List<ListMetaData> lists)
        {
            _logger.LogInfo(Constants.MSG_BEGIN, "Backup web lists");
            foreach (var list in lists)
            {
                // Each list is wrapped separately so that an error is logged and the remaining
                // lists are still backed up; the failing list simply gets no CSV.
                try
                {
                    _logger.LogInfo("Begin: Backup list: {0}", list.Title);

                    // The list is found by the title recorded in the metadata during this same
                    // run, not by its Id.
                    List targetList = web.Lists.GetByTitle(list.Title);
                    var internalNames = list.FieldsData.Select(fld => fld.InternalName);
                    // Only the internal names of fields that passed the supported-type check are
                    // passed as columns.
                    var dt = GetListData(targetList, internalNames.ToArray());

                    // For a web at "/sites/a" and a list titled "Docs", the path is
                    // "/sites/a/Docs" followed by CSV_DATAFILE_POSTFIX.
                    StorageProvider.SaveDataTableAsCSV(web.ServerRelativeUrl + "/" + list.Title + Constants.CSV_DATAFILE_POSTFIX, dt);

                    _logger.LogInfo("End: Backup list: {0}", list.Title);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Backup list: {0}. Error Message: {1}", list.Title, ex.Message);
                }
            }
            _logger.LogInfo(Constants.MSG_END, "Backup web lists");
        }
        private BackupMetadata GetBackupMetadata(WebFilter webFilter)
        {
            // This web is used only for users and groups; the owner comes from the site itself.
            var web = Context.Site.OpenWebById(webFilter.ID);
            BackupMetadata backupMeta = new BackupMetadata();
            // Each flag is checked independently, and the helpers below catch their own errors, so
            // a failure leaves that part of the metadata empty instead of stopping the backup.
            if (Options.SiteUsers)
            {
                this.AddUsersMeta(web, backupMeta);
            }
            if (Options.SiteGroups)
            {
                this.AddSiteGroupsMeta(web, backupMeta);
            }
            if (Options.SiteOwners)
            {
                this.AddSiteOwnerMeta(web, backupMeta);
            }
            backupMeta.WebMeta = this.GetWebMetadata(webFilter);
            return backupMeta;
        }

        private void AddSiteOwnerMeta(Web web, BackupMetadata backupMeta)
        {
            try
            {
                _logger.LogInfo("Backup site owner");
                // Only LoginName is loaded, and that is all the metadata keeps about the owner.
                var owner = Context.Site.Owner;
                Context.Load(owner, o => o.LoginName);
                Context.ExecuteQuery();
                backupMeta.Owner = owner.LoginName;
            }
            catch(Exception e)
            {
                // Failures are logged at info level, not as errors.
                _logger.LogInfo("Get SiteOwner. {0}", e.Message);
            }
        }

        private void AddSiteGroupsMeta(Web web, BackupMetadata backupMeta)
        {
            try
            {
                _logger.LogInfo("Backup site groups");
                web.EnsureProperties(w => w.SiteGroups);
                // The projection runs when AddRange enumerates the loaded SiteGroups collection.
                IQueryable<GroupsData> groupsData = web.SiteGroups.Select(r => new GroupsData(r));
                backupMeta.GroupsData.AddRange(groupsData);
            }
            catch (Exception e)
            {
                _logger.LogInfo("Get SiteGroups. {0}", e.Message);
            }
        }

        private void AddUsersMeta(Web web, BackupMetadata backupMeta)
        {
            try
            {
                _logger.LogInfo("Backup site users");
                web.EnsureProperties(w => w.SiteUsers);
                // The projection runs when AddRange enumerates the loaded SiteUsers collection.
                IQueryable<UsersData> usersData = web.SiteUsers.Select(r => new UsersData(r));
                backupMeta.UsersData.AddRange(usersData);
            }
            catch (Exception e)
            {
                _logger.LogInfo("Get SiteUsers. {0}", e.Message);
            }
        }

        /// <summary>
        /// Gets metadata of the filtered web and its child webs
        /// </summary>
        private WebMetadata GetWebMetadata(WebFilter webFilter)
        {
            _logger.LogInfo("Begin: get meta for web: " + webFilter.Url);
            var web = Context.Site.OpenWebById(webFilter.ID);
            // Loads every web property and collection used below in one request before any flag is
            // checked.
            web.EnsureProperties(w => w.Id, w => w.Url, w => w.Title, w => w.WebTemplate, w => w.ContentTypes, w=>w.Fields,
                w => w.RoleDefinitions, w=>w.RoleAssignments, w => w.ServerRelativeUrl, w=>w.HasUniqueRoleAssignments);
            var webMeta = new WebMetadata { WebId = web.Id, Url = web.Url, ServerRelativeUrl = web.ServerRelativeUrl,
                                            Title = web.Title, WebTemplate = web.WebTemplate, HasUniqueRoleAssignments = web.HasUniqueRoleAssignments};
           
            if (Options.WebContentTypes)
            {
                IQueryable<ContentTypeMetaData> ctData = web.ContentTypes.Select(ct => new ContentTypeMetaData(ct));
                webMeta.ContentTypesData.AddRange(ctData);
            }
            if (Options.WebFields)
            {
                // Do not save fields hidden field because it intentionaly generated by system.
                var resultColumnsData = web.Fields.Where(p => p.Hidden != true)
                                                                               .Select(f => new ColumnMetaData(f));
                webMeta.FieldsData.AddRange(resultColumnsData);
            }
            if (Options.WebLists)
            {
                // The list ids come from the filter node for this web, so each web backs up only
                // the lists its filter names.
                webMeta.Lists.AddRange(GetListsMetadata(web, webFilter.Lists.Select(l=>l.ID).ToList()));
            }
            if (Options.WebRoleDefinition)
            {
                // Hidden role definitions are skipped, as hidden fields are above.
                var roleDefinitionData = web.RoleDefinitions.Where(p => p.Hidden != true)
                                                                               .Select(r => new RoleDefinitionData(r));
                webMeta.RoleDefinitionData.AddRange(roleDefinitionData);
            }
            if (Options.WebRoleAssignments)
            {
                // Unlike lists, web role assignments are saved whenever the flag is set, whether
                // or not the web has unique assignments.
                var roleAssignmentsData = web.RoleAssignments.Select(r => new RoleAssignmentsData(r));
                webMeta.RoleAssignmentsData.AddRange(roleAssignmentsData);
            }
            // The recursion follows the filter's Webs tree, so the resulting WebMetadata tree has
            // the same shape as the filter.
            foreach (var childWeb in webFilter.Webs)
            {
                webMeta.Webs.Add(GetWebMetadata(childWeb));
            }
            _logger.LogInfo("End: get meta for web: " + webFilter.Url);
            return webMeta;
        }
    }
}
