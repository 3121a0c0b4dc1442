/*
 * Rebuilds a SharePoint site from backup metadata and a storage provider. DoRestore first restores
 * site users and groups, then RestoreWebRecursive walks the web filter tree depth-first; for each
 * web it restores role definitions, role assignments, site fields, content types and the filtered
 * lists. RestoreLists works in phases over all lists of one web: create lists and non-lookup
 * fields, add lookup fields, create views, create items, then write field values. Two collections
 * carry state across the whole run: _restoredObjects maps backup GUIDs to new GUIDs, and
 * _listDataObjectIDs links backed-up item IDs to new items. Lookup fields and lookup values are
 * remapped through them, so they are handled only after their target lists and items exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeDevPnP.Core.Entities;
using OfficeDevPnP.Core.Diagnostics;
using OfficeDevPnP.Core.Utilities;
using Prirador.BackupAndRecovery.Core.Config;
using Prirador.BackupAndRecovery.Core.Data.StorageProviders;
using Prirador.BackupAndRecovery.Core.Extensions;
using Prirador.BackupAndRecovery.Core.Filters;
using Prirador.BackupAndRecovery.Core.MetaData;
using Prirador.BackupAndRecovery.Core.Utilities;
using ContentType = Microsoft.SharePoint.Client.ContentType;
using Field = Microsoft.SharePoint.Client.Field;
using File = Microsoft.SharePoint.Client.File;
using List = Microsoft.SharePoint.Client.List;
using PermissionKind = Microsoft.SharePoint.Client.PermissionKind;
using PrincipalType = Microsoft.SharePoint.Client.Utilities.PrincipalType;
using RoleDefinition = Microsoft.SharePoint.Client.RoleDefinition;
using View = Microsoft.SharePoint.Client.View;
using Web = Microsoft.SharePoint.Client.Web;

namespace Prirador.BackupAndRecovery.Core
{
    using System.Data;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// One instance holds the mapping state for a whole DoRestore run. Neither mapping collection
    /// is ever cleared, so links recorded for an earlier web stay visible while later webs are
    /// restored.
    /// </summary>
    public class Restore
    {
        /// <summary>
        /// Keys are backup GUIDs of lists, fields and created webs, and values are the GUIDs of
        /// their new counterparts; all three kinds share this one dictionary. AddFieldsToList reads
        /// it to point lookup fields at the new list, and RestoreLists reads it to find a list's
        /// metadata again from the new list ID.
        /// </summary>
        private Dictionary<Guid, Guid> _restoredObjects = new Dictionary<Guid, Guid>();
        /// <summary>
        /// One entry per created item. SourceItemId is the backup ID, TargetItemId is the new item ID and
        /// TargetListId is the new list GUID. Lookup remapping and the final field-value pass both
        /// depend on it, so an item that was skipped gets no entry.
        /// </summary>
        private List<ListItemLink> _listDataObjectIDs = new List<ListItemLink>();
        private PnPMonitoredScope _scope;

        /// <summary>
        /// Client context of the target site; every query in this class runs through this context
        /// or one reached from its Web.
        /// </summary>
        public ClientContext Context { get; private set; }

        public BackupMetadata BackupMeta { get; private set; }
        /// <summary>
        /// Supplies the per-list CSV data tables, library file streams and attachment streams.
        /// </summary>
        public IStorageProvider  StorageProvider { get; private set; }

        /// <summary>
        /// The constructor keeps the default instance when null is passed, so UsersMapping can be
        /// read without a null check.
        /// </summary>
        public RestoreOptions RestoreConfig
        {
            get { return _restoreConfig; }
            private set { _restoreConfig = value; }
        }

        /// <summary>
        /// Filter current web
        /// </summary>
        public WebFilter WFilter { get; private set; }

        // Current web
        private WebMetadata _webMeta;
        /// <summary>
        /// Metadata of the web being restored. It is reassigned at the start of each
        /// RestoreWebRecursive call and not put back when a child call returns, so it is only
        /// meaningful while that web's own RestoreLists runs.
        /// </summary>
        private WebMetadata WebMeta
        {
            get { return _webMeta; }
            set { _webMeta = value; }
        }

        private Web _web;
        private Web CurWeb
        {
            get { return _web; }
            set { _web = value; }
        }

        /// <summary>
        /// Default options, kept when the constructor receives null.
        /// </summary>
        private RestoreOptions _restoreConfig = new RestoreOptions();


        /// <summary>
        /// Object that Contains information about users that  must be mapped.
        /// </summary>
        public IEnumerable<Config.UserMap> UsersMap { get; private set; }

        /// <summary>
        /// Only stores its arguments; no server call is made until DoRestore. A null filter is
        /// allowed and is replaced in DoRestore.
        /// </summary>
        public Restore(ClientContext ctx, BackupMetadata backupMeta, IStorageProvider storageProvider, RestoreOptions restoreConfig, WebFilter filter)
        {
            Context = ctx;
            BackupMeta = backupMeta;
            StorageProvider = storageProvider;
            WFilter = filter;
            CurWeb = ctx.Web;

            if (restoreConfig != null)
            {
                RestoreConfig = restoreConfig;
            }
        }

        /// <summary>
        /// Restore trigger
        /// </summary>
        public void DoRestore()
        {
            // Every method logs through _scope, which is set only here. RestoreLists also reads
            // WebMeta, which is set only in RestoreWebRecursive.
            using (_scope = new PnPMonitoredScope("Core.Restore"))
            {
                // With no filter given, one is built from the backup's root web metadata.
                if (WFilter == null)
                {
                    WFilter = WebFilter.CreateFromWebMetadata(this.BackupMeta.WebMeta);
                }

                // UsersMap is used later by TryCalculateListItemNewValue as the fallback for user
                // IDs that RestoreConfig.UsersMapping does not cover.
                UsersMap = UserMapUtility.RestoreUserMapFromConfigAndCsv(BackupMeta.UsersData, Context.Web);
                // Users come before groups because RestoreSiteGroups adds members by login name,
                // and both come before the webs, whose role assignments refer to these principals.
                RestoreSiteUsers(Context.Web, BackupMeta.UsersData);
                RestoreSiteGroups(Context.Web, BackupMeta.GroupsData);

                // Recursion starts at the context's web with the root filter.
                RestoreWebRecursive(WFilter, Context.Web);
            }
        }

        /// <summary>
        /// Role definitions are restored before role assignments because the assignments bind
        /// definitions by name. Site content types are restored before lists because
        /// RestoreListContentTypes looks them up on the web.
        /// </summary>
        private void RestoreWebRecursive(WebFilter webFilter, Web web)
        {
            // The filter's ID selects the web's entry in the backup metadata tree.
            WebMeta = BackupMeta.WebMeta.FindByID(webFilter.ID);

            RestoreWebRoleDefinition(web, WebMeta);
            RestoreWebRoleAssignments(web, WebMeta);
            RestoreWebFields(web, WebMeta);
            RestoreWebContentTypes(web, WebMeta);
            RestoreLists(web, webFilter.ServerRelativeUrl, webFilter.Lists);


            // Child webs are handled depth-first after the parent's lists are finished. A missing
            // child web is created, and an existing one is reused.
            foreach (var filter in webFilter.Webs)
            {

                var childWebMeta = BackupMeta.WebMeta.FindByID(filter.ID);

                var childWeb = EnsureWeb(web, childWebMeta);
        
                RestoreWebRecursive(filter, childWeb);

            }
        }

        /// <summary>
        /// Restore lists in web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="webServerRelativeUrl"></param>
        /// <param name="listNames"></param>
        public void RestoreLists(Web web, string webServerRelativeUrl, IEnumerable<ListFilter> listNames)
        {
            // Only backed-up lists whose title appears in the filter are restored; filter titles
            // with no metadata are ignored. The query is deferred, so every later First call walks
            // it again.
            var listsMeta = WebMeta.Lists.Where(l => listNames.Select(n => n.Title).Contains(l.Title));

          
            // Collects the target lists in processing order so that the later phases visit the
            // same lists.
            List<List> lists = new List<List>();

            foreach (ListMetaData listMeta in listsMeta)
            {
                _scope.LogInfo("Ensure list {0}", listMeta.Title);

                var list = EnsureList(web, listMeta);

                // Covers lists that already existed; CreateList writes the same entry for new
                // lists.
                _restoredObjects[listMeta.Id] = list.Id;
                lists.Add(list);

                // Inheritance is broken here before the list's role assignments are added.
                RestoreListProperties(list, listMeta);
                RestoreListRoleAssignments(list, listMeta);

                RestoreListContentTypes(web, list, listMeta);

                // Restore list fields
                _scope.LogInfo("Add fields for list: {0}", listMeta.Title);
                // Lookup fields are held back until every list of this web is in _restoredObjects,
                // because a lookup field needs the new GUID of the list it points to.
                AddFieldsToList(web, list, listMeta.FieldsData.Where(f => f.FieldTypeKind != FieldType.Lookup));
            }

            //Create Look Up Filelds
            foreach (List list in lists)
            {               
                // Metadata is found by mapping the new list ID back. If two backed-up lists
                // resolved to the same target list, the first matching one is used.
                var listMeta = listsMeta.First(l => _restoredObjects[l.Id] == list.Id);

                var lookupFields = listMeta.FieldsData.Where(f => f.FieldTypeKind == FieldType.Lookup);
                if (lookupFields.Any())
                {
                    AddFieldsToList(web, list, lookupFields);
                }

            }


            //Restore Views (work with lookups)            
            foreach (List list in lists)
            {
                // Views are created after both field passes so that the fields a view names
                // already exist on the list.
                var listMeta = listsMeta.First(l => _restoredObjects[l.Id] == list.Id);              
                RestoreListViews(list, listMeta);
            }

            //Restore ListItems           
            foreach (List list in lists)
            {          
                // Same reverse lookup as above.
                var listMeta = listsMeta.First(l => _restoredObjects[l.Id] == list.Id);                   
                // find list in backupFile and import data if any                
                DataTable dt = ImportListData(webServerRelativeUrl, listMeta);                
                // Creates items and records them in _listDataObjectIDs; field values other than
                // content type are written only in the last phase, after items of every list of
                // this web exist.
                CreateListItems(web, list, listMeta, dt);
            }


            //Create values for LookUp field
            foreach (List list in lists)
            {           
                   
                // Last phase: items can now take lookup values pointing at items of any list
                // restored so far.
                var listMeta = listsMeta.First(l => _restoredObjects[l.Id] == list.Id);

                // Loads only the properties read below, in one round trip.
                var fieldsQuery = list.Fields.Include(f => f.InternalName, f => f.Title, f => f.FieldTypeKind, f => f.ReadOnlyField);
                var loadedFields = web.Context.LoadQuery(fieldsQuery);
                web.Context.ExecuteQueryRetry();

                // A list field is written only when a backed-up field has the same display name
                // and type and the list field is not read-only. For example, a backed-up Text
                // field titled "Status" matches a list field titled "Status" of type Text.
                var writableFields = loadedFields.Where(f => listMeta.FieldsData.Any(m => m.DisplayName == f.Title && m.FieldTypeKind == f.FieldTypeKind) && !f.ReadOnlyField).ToList();

                //lookup values
                foreach (Field f in writableFields.Where(f => f.FieldTypeKind == FieldType.Lookup))
                {
                    // Если поле зависит от списка, которое создается после данного списка то может возникнуть исключение. Поэтому данная логика в try!
                    try { ((FieldLookup)f).EnsureProperty(fl => fl.LookupList); }
                    catch { }
                }

                // Only items created during this run for this list get values; items skipped as
                // already present have no link.
                var itemLinks = _listDataObjectIDs.Where(d => d.TargetListId == list.Id).ToList();

                _scope.LogInfo("Begin restore list items field values. List: {0}", list.Title);
                foreach (ListItemLink itemLink in itemLinks)
                {
                    // The item is not loaded here; RestoreItemFieldValues sends the update and
                    // runs the query for it.
                    ListItem li = list.GetItemById(itemLink.TargetItemId);
                    try
                    {
                        // A failure on one item is logged with its backup ID, and the remaining
                        // items are still processed.
                        RestoreItemFieldValues(web, li, writableFields, itemLink.SourceRow);
                    }
                    catch (Exception ex)
                    {
                        _scope.LogError(ex, "RestoreItemFieldValues. Item ID: {0}", itemLink.SourceRow["ID"]);
                    }
                }
                _scope.LogInfo("End restore list items field values. List: {0}", list.Title);

            }
        }



        /// <summary>
        /// Creates only the backed-up views whose title the list does not have yet; existing views
        /// are left as they are.
        /// </summary>
        private void RestoreListViews(List list, ListMetaData listMeta)
        {
            // get current list views names
            list.EnsureProperty(l => l.Views);

            // Except compares titles as a set, so duplicate backed-up titles collapse into one
            // entry here; the Where below still yields every view whose title is in the set.
            var viewsToCreate = listMeta.ViewsMeta.Select(v => v.Title).Except(list.Views.Select(v => v.Title));

            foreach (ViewMeta viewMeta in listMeta.ViewsMeta.Where(v => viewsToCreate.Contains(v.Title)))
            {
                try
                {
                    // ViewTypeKind is parsed case-insensitively. A name that is not a ViewType
                    // member throws, and that exception is logged by the catch below.
                    list.CreateView(viewMeta.Title, (ViewType)Enum.Parse(typeof(ViewType), viewMeta.ViewTypeKind, true), 
                                    viewMeta.ViewFields, viewMeta.RowLimit, viewMeta.Default, viewMeta.Query, viewMeta.PersonalView, viewMeta.Paged);

                }
                catch (Exception ex)
                {
                    _scope.LogError(ex, ex.Message);
                }
                _scope.LogInfo("List {0}. View {1} restored.", listMeta.Title, viewMeta.Title);
            }
        }

        /// <summary>
        /// Calculate the value to write into the field from the backed-up value
        /// </summary>
        /// <param name="field"></param>
        /// <param name="itemFieldValue"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool TryCalculateListItemNewValue(Field field, string itemFieldValue, out object obj)
        {

            // The result is null unless a case below produces a value.
            obj = null;

            // A missing cell or a JSON null leaves the field untouched.
            if (itemFieldValue == null || itemFieldValue == "null")
            {
                return false;
            }

            // Each cell holds a JSON literal. For example, a Text cell "\"abc\"" gives the string
            // abc and a Number cell "3.5" gives 3.5. Field types without a case leave obj null, so
            // such fields are never written.
            switch (field.FieldTypeKind)
            {
                case FieldType.Text:
                    obj = JsonConvert.DeserializeObject<string>(itemFieldValue);
                    break;
                case FieldType.Note:
                    obj = JsonConvert.DeserializeObject<string>(itemFieldValue);
                    break;
                case FieldType.DateTime:
                    obj = JsonConvert.DeserializeObject<DateTime>(itemFieldValue);
                    break;
                case FieldType.Choice:
                    obj = JsonConvert.DeserializeObject<string>(itemFieldValue);
                    break;
                // The LookupList value is compared with TargetListId below. This works because
                // AddFieldsToList set it to the new list's GUID.
                case FieldType.Lookup:
                    // An empty JSON array means the lookup had no value, so nothing is written.
                    if (itemFieldValue != "[]")
                    {
                        FieldLookupValue lv = JsonConvert.DeserializeObject<FieldLookupValue>(itemFieldValue);
                        // The backed-up lookup ID is an item ID of the old list. The link must
                        // have that SourceItemId and belong to the field's new lookup list; for
                        // example, backed-up LookupId 12 whose item was recreated as item 40
                        // becomes LookupId 40. With no such link obj stays null and the field is
                        // skipped.
                        int oldLookupId = lv.LookupId;
                        string lookupList = ((FieldLookup)field).LookupList;

                        // LookupList is present only if RestoreLists managed to load it; an empty
                        // value means no remapping is attempted.
                        if (!string.IsNullOrEmpty(lookupList))
                        {
                            // A LookupList that is not a GUID string throws here; the caller's
                            // catch logs it and the item's other values are not written.
                            Guid lookupListId = new Guid(lookupList);
                            var restoreObject = _listDataObjectIDs
                                .FirstOrDefault(d => d.SourceItemId == oldLookupId && d.TargetListId == lookupListId);

                            if (restoreObject != null)
                            {
                                obj = new FieldLookupValue { LookupId = restoreObject.TargetItemId };
                            }
                        }
                    }
                    break;
                case FieldType.Boolean:
                    obj = JsonConvert.DeserializeObject<bool>(itemFieldValue);
                    break;
                case FieldType.Number:
                    obj = JsonConvert.DeserializeObject<double>(itemFieldValue);
                    break;
                case FieldType.Currency:
                    obj = JsonConvert.DeserializeObject<double>(itemFieldValue);
                    break;
                case FieldType.URL:
                    obj = JsonConvert.DeserializeObject<FieldUrlValue>(itemFieldValue);
                    break;
                case FieldType.MultiChoice:
                    obj = JsonConvert.DeserializeObject<string[]>(itemFieldValue);
                    break;
                case FieldType.User:
                    // A multi-user field is stored as a JSON array, and a single-user field as a
                    // JSON object.
                    JToken token = JToken.Parse(itemFieldValue);
                    if (token is JArray)
                    {
                        FieldUserValue[] userValues = token.ToObject<FieldUserValue[]>();

                        foreach (var userValue in userValues)
                        {
                            // A mapping from RestoreConfig takes precedence over UsersMap.
                            UserMap userMap = RestoreConfig.UsersMapping
                                                .FirstOrDefault(m => m.OldID == userValue.LookupId);

                            if (userMap == null) userMap = UsersMap.FirstOrDefault(m => m.OldID == userValue.LookupId);

                            // In the array case an unmapped user keeps its old ID and the whole
                            // array is still written.
                            if (userMap != null) userValue.LookupId = userMap.NewID;
                        }
                        obj = userValues;
                    }
                    else if (token is JObject)
                    {
                        FieldUserValue userValue = token.ToObject<FieldUserValue>();

                        UserMap userMap = RestoreConfig.UsersMapping
                                            .FirstOrDefault(m => m.OldID == userValue.LookupId);

                        if (userMap == null) userMap = UsersMap.FirstOrDefault(m => m.OldID == userValue.LookupId);

                        // In the single-user case the value is written only when a mapping exists.
                        if (userMap != null)
                        {
                            userValue.LookupId = userMap.NewID;
                            obj = userValue;
                        }
                    }
                    break;
            }

            // True only when a value was produced, which is the only case in which the caller
            // assigns it.
            return obj != null;
        }

        /// <summary>
        /// Restore values for item fields
        /// </summary>
        /// <param name="web"></param>
        /// <param name="item"></param>
        /// <param name="fields"></param>
        /// <param name="dr"></param>
        private void RestoreItemFieldValues(Web web, ListItem item, IEnumerable<Field> fields, DataRow dr)
        {
            // The data table needs a column named after each writable field's internal name; a
            // missing column or a DBNull cell throws, and RestoreLists logs the item and moves on.
            foreach (var field in fields)
            {
                if (TryCalculateListItemNewValue(field, (string)dr[field.InternalName], out object obj))
                {
                    item[field.InternalName] = obj;
                }
            }

            // update the item
            item.Update();
            // One round trip per item, sending every value assigned above together.
            web.Context.ExecuteQuery();
        }

        public DataTable ImportListData(string webServerRelativeUrl, ListMetaData listMeta)
        {
            // The data file path is the web's server-relative URL combined with the list title and
            // the CSV postfix.
            return StorageProvider.ReadCsvFileAsDataTable(UrlUtility.Combine(webServerRelativeUrl, listMeta.Title + Constants.CSV_DATAFILE_POSTFIX));
        }

        /// <summary>
        /// Creates one item, folder or file per data row and records every created one in
        /// _listDataObjectIDs. An empty table creates nothing.
        /// </summary>
        public void CreateListItems(Web web, List list, ListMetaData listMeta, DataTable dt)
        {
            // get a query for fields that could be part of list structure
            var query = list.Fields.Include(f => f.InternalName, f => f.FieldTypeKind);
            web.Context.LoadQuery(query);
            web.Context.ExecuteQueryRetry();

            if(dt.Rows.Count > 0)
            {
                // Loads ServerRelativeUrl, which CreateLibraryItem uses to build folder URLs.
                web.EnsureProperty(w => w.ServerRelativeUrl);

                ListItem listItem = null;
                // Libraries go through CreateLibraryItem, which uploads files. Other lists go through
                // CreateListItem, which adds plain items and folders.
                if (listMeta.BaseType == BaseType.DocumentLibrary)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        listItem = CreateLibraryItem(web, list, dr);
                        if (listItem != null)
                        {
                            // Items obtained through a file or folder need their Id loaded before
                            // it can be stored in the link.
                            listItem.EnsureProperty(li => li.Id);
                            // The row's ID column must hold integer text; int.Parse throws
                            // otherwise, and nothing in this method catches that.
                            _listDataObjectIDs.Add(new ListItemLink()
                            {
                                SourceRow = dr,
                                TargetItemId = listItem.Id,
                                SourceItemId = int.Parse(dr["ID"].ToString()),
                                TargetListId = list.Id,
                                SourceListId = listMeta.Id
                            });
                            // The content type is matched by name on the web; if none is found the
                            // item keeps the one it was created with.
                            AddItemContentType(web, list, listItem, dr["ContentType"].ToString());
                            RestoreItemPermissions(listItem, dr["Permission"].ToString());
                        }
                    }
                }
                else
                {
                    // The list root folder URL is the base under which CreateListItem rebuilds the
                    // row's subfolder path.
                    var rootFolderServerRelUrl = list.EnsureProperty(l => l.RootFolder).EnsureProperty(f => f.ServerRelativeUrl);


                    foreach (DataRow dr in dt.Rows)
                    {
                        listItem = CreateListItem(list, dr, rootFolderServerRelUrl);

                        if (listItem != null)
                        {
                            // li.Id is already loaded, because CreateListItem ran the query after
                            // AddItem.
                            _listDataObjectIDs.Add(new ListItemLink()
                            {
                                SourceRow = dr,
                                TargetItemId = listItem.Id,
                                SourceItemId = int.Parse(dr["ID"].ToString()),
                                TargetListId = list.Id,
                                SourceListId = listMeta.Id
                            });
                            AddItemContentType(web, list, listItem, dr["ContentType"].ToString());
                            RestoreItemPermissions(listItem, dr["Permission"].ToString());
                            // Attachments are restored only on this path, not for library items.
                            UploadRowAttachments(listItem, dr);
                        }
                    }
                }

            }          
        }

        /// <summary>
        /// Returns the new item, or null when the row is a folder that already exists or when the
        /// server returned no real ID.
        /// </summary>
        private ListItem CreateListItem(List list, DataRow dr, string listRootFolderUrl)
        {       
            ListItem li = null;
          
            // Keeps the path segments after "Lists" and the list's own folder name. For example,
            // "/sites/a/Lists/Tasks/Sub/Inner" gives ["Sub", "Inner"], so the item goes to
            // root/Sub/Inner. A path without a "Lists" segment gives an empty array, meaning the
            // list root.
            string[] parts = ((string)dr["FileDirRef"]).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).SkipWhile(p => p != "Lists").Skip(2).ToArray();
            string docfolder = UrlUtility.Combine(listRootFolderUrl, parts);
            ListItemCreationInformation lici = null;
            if ((string)dr["ContentType"] ==  "Folder")
            {
                // A folder row's Title cell is a JSON string and becomes the folder's leaf name.
                string title = JsonConvert.DeserializeObject<string>((string)dr["Title"]);
                if (!list.ParentWeb.DoesFolderExists(UrlUtility.Combine(docfolder, title)))
                {
                    lici = new ListItemCreationInformation();
                    lici.UnderlyingObjectType = FileSystemObjectType.Folder;
                    lici.LeafName = title;
                }
                else
                {
                    // An existing folder is not recreated and gets no link, but rows inside it are
                    // still placed there because the path exists.
                    _scope.LogInfo(Constants.FolderExistsMessage, UrlUtility.Combine(docfolder, title));                                     
                }
            }
            else
            {
                lici = new ListItemCreationInformation();
            }
         

            li = null;
            if (lici != null)
            {

                // FolderUrl makes the item or folder land in the subfolder that was computed
                // above.
                lici.FolderUrl = docfolder;
                li = list.AddItem(lici);
                li.Update();
                list.Context.ExecuteQueryRetry();
            }

            bool isNewItem = false;
            // An Id of -1 is treated as not created, so the row gets no link.
            if(li != null && li.Id != -1)
            {
                isNewItem = true;

                _scope.LogInfo(Constants.ListItemCreatedMessage, list.Title, li.Id);
            }

            if(!isNewItem)
            {
                return null;
            }

            return li;

        }

        /// <summary>
        /// Returns the list item of a newly created folder or uploaded file. Existing folders and
        /// files, and any exception, give null, so such rows are not linked. Exceptions are logged
        /// rather than rethrown.
        /// </summary>
        private ListItem CreateLibraryItem(Web web, List list, DataRow dr)
        {
            ListItem listItem = null;
            try
            {
                // FileDirRef is reduced with the backed-up web's server-relative URL, and
                // EnsureFolderPath then makes the containing folder path exist on the target web.
                string folderPath = ((string)dr["FileDirRef"]).TrimStart(WebMeta.ServerRelativeUrl);
                Folder folder = web.EnsureFolderPath(folderPath);
                string fileRef = (string)dr["FileRef"];

                if ((string)dr["ContentType"] == "Folder")
                {
                    // The existence check uses the full URL under the target web, built from the
                    // same reduced FileRef.
                    string folderUrl = UrlUtility.Combine(web.ServerRelativeUrl, fileRef.TrimStart(WebMeta.ServerRelativeUrl));
                    if (!web.DoesFolderExists(folderUrl))
                    {
                        Folder newFolder = web.EnsureFolderPath(fileRef.TrimStart(WebMeta.ServerRelativeUrl));
                        listItem = newFolder.ListItemAllFields;
                        _scope.LogInfo(Constants.FolderCreatedMessage, newFolder.ServerRelativeUrl);
                    }
                    else
                    {
                        _scope.LogInfo(Constants.FolderExistsMessage, folderUrl);
                    }
                }
                else
                {
                    string fileName = fileRef.Split('/').Last();
                    // A file is uploaded only when GetFile returns null, so an existing file is
                    // left as it is.
                    if (folder.GetFile(fileName) == null)
                    {
                        File file;
                        // The stored file is read by its backed-up FileRef, and the stream is
                        // disposed once the upload finishes.
                        using(System.IO.Stream fileStream = StorageProvider.GetFileStream(fileRef))
                        {
                            file = folder.UploadFile(fileRef.Split('/').Last(), fileStream, false);
                        }
                        listItem = file.ListItemAllFields;
                        _scope.LogInfo(Constants.FileCreatedMessage, file.ServerRelativeUrl);
                    }
                    else
                    {
                        _scope.LogInfo(Constants.FileExistsMessage, UrlUtility.Combine(folder.ServerRelativeUrl, fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                _scope.LogError(ex, "RestoreLibraryItem. Error: {0}", ex.Message);
            }

            return listItem;
        }

        private void AddItemContentType(Web web, List list, ListItem listItem, string contentTypeName)
        {
            // The content type is looked up by name on the web, not on the list.
            ContentType ct = web.GetContentTypeByName(contentTypeName);

            if (ct != null)
            {

                list.Context.Load(ct);
                list.Context.ExecuteQuery();

                // Setting ContentTypeId switches the item's content type, and the update is sent
                // at once.
                listItem["ContentTypeId"] = ct.Id;
                listItem.Update();

                listItem.Context.ExecuteQueryRetry();

            }
        }

        private void RestoreItemPermissions(ListItem item, string perm)
        {
            // An empty permission cell means the item keeps inherited permissions.
            if (!string.IsNullOrEmpty(perm))
            {
                // Inheritance is broken without copying, so the item ends up with only the
                // backed-up assignments.
                BreakListItemRoleInheritance(item);
                RestoreListItemRoleAssignments(item, perm);
            }
        }

        private void UploadRowAttachments(ListItem item, DataRow dr)
        {
            // The cell holds a JSON array of attachment paths; MaxJsonLength is raised to its
            // maximum so long arrays are accepted.
            List<string> attachmentsLinks = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }
                .Deserialize<List<string>>((string)dr[Constants.CSV_COLUMN_AttachmentUrls]);
            UploadItemAttachments(item, attachmentsLinks);
        }

        /// <summary>
        /// Add role assignments to list item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="perm"></param>
        public void RestoreListItemRoleAssignments(ListItem item, string perm)
        {
            // The permission cell is a JSON array of role assignments, each with a principal type,
            // login name and role definition names.
            var roleAssignments = JsonConvert.DeserializeObject<List<RoleAssignmentsData>>(perm);

            item.EnsureProperties(l => l.RoleAssignments);

            foreach (var roleAssignment in roleAssignments)
            {
                // A fresh bindings collection per assignment; definitions are resolved by name on
                // the item's parent web.
                RoleDefinitionBindingCollection roleDefinitionBindings = new RoleDefinitionBindingCollection(item.ParentList.ParentWeb.Context);
                foreach (string roleDefinitionBinding in roleAssignment.RoleDefinitionBindings)
                {
                    RoleDefinition roleDefinition = item.ParentList.ParentWeb.RoleDefinitions.GetByName(roleDefinitionBinding);
                    item.ParentList.ParentWeb.Context.Load(roleDefinition);
                    roleDefinitionBindings.Add(roleDefinition);
                }

                Principal principal = null;
                // Principal types other than these three leave principal null, so no assignment is
                // added, though the query below still runs.
                switch (roleAssignment.PrincipalType)
                {
                    case PrincipalType.User:
                        principal = item.ParentList.ParentWeb.EnsureUser(roleAssignment.LoginName);
                        break;
                    case PrincipalType.SecurityGroup:
                        principal = item.ParentList.ParentWeb.SiteGroups.GetByName(roleAssignment.LoginName);
                        break;
                    case PrincipalType.SharePointGroup:
                        principal = item.ParentList.ParentWeb.SiteGroups.GetByName(roleAssignment.LoginName);
                        break;
                }

                if (principal != null)
                    item.RoleAssignments.Add(principal, roleDefinitionBindings);
                try
                {
                    // One query per assignment, so a failing assignment is logged and the others
                    // are still applied.
                    item.Context.ExecuteQuery();
                }
                catch (Exception ex)
                {
                    _scope.LogError(ex, ex.Message);
                }

            }
        }


        /// <summary>
        /// Add content type to Web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="webMeta"></param>
        public void RestoreWebContentTypes(Web web, WebMetadata webMeta)
        {
            // Adds backed-up site content types whose name is not already on the web, creating
            // each one from its schema XML.
            if (webMeta.ContentTypesData.Any())
            {

                var contentTypeQuery = web.ContentTypes.Include(f => f.Name, f => f.Id);               

                var contentTypes = web.Context.LoadQuery(contentTypeQuery);

                web.Context.ExecuteQueryRetry();

                // The name check runs against the content types loaded above, and
                // ContentTypeExistsByName adds a second check before creating.
                foreach (ContentTypeMetaData contentTypeMeta in webMeta.ContentTypesData.Where(c => !contentTypes.Select(ct => ct.Name).Contains(c.Name)))
                {
                    if (!web.ContentTypeExistsByName(contentTypeMeta.Name, true))
                    {
                        web.CreateContentTypeFromXMLString(contentTypeMeta.SchemaXml);
                    }
                }
            }
        }

        /// <summary>
        /// Add role definition to Web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="webMeta"></param>
        public void RestoreWebRoleDefinition(Web web, WebMetadata webMeta)
        {
            // Adds only role definitions whose name is missing; a same-named definition is left
            // unchanged even if its permissions differ.
            if (webMeta.RoleDefinitionData.Any())
            {

                web.EnsureProperties(w => w.RoleDefinitions);

                List<string> existingRoles = web.RoleDefinitions.Select(r => r.Name).ToList();

                foreach (RoleDefinitionData role in webMeta.RoleDefinitionData.Where(r => !existingRoles.Contains(r.Name)).ToList())
                {                  
                    BasePermissions bp = new Microsoft.SharePoint.Client.BasePermissions();
                    // The permission set is built up one permission kind at a time.
                    foreach (PermissionKind permission in role.Permissions)
                    {
                        bp.Set(permission);
                    }

                    RoleDefinitionCreationInformation rdci = new RoleDefinitionCreationInformation();
                    rdci.Name = role.Name;
                    rdci.Description = role.Description;
                    rdci.BasePermissions = bp;

                    web.RoleDefinitions.Add(rdci);
                }
                // All new definitions are sent in a single query.
                web.Context.ExecuteQuery();
            }
        }

        /// <summary>
        /// Create and add users to the web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="usersData"></param>
        public void RestoreSiteUsers(Web web, IEnumerable<UsersData> usersData)
        {
            // Adds backed-up users whose login name is not already among the site users.
            if (usersData.Any())
            {
                _scope.LogInfo(Constants.MSG_BEGIN, Constants.MSG_RestoreSiteUsers);

                try
                {
                    web.EnsureProperties(w => w.SiteUsers);

                    var siteUsers = web.SiteUsers.Select(r => r.LoginName).ToList();
                  

                    foreach (UsersData user in usersData.Where(u => !siteUsers.Contains(u.LoginName)).ToList())
                    {
                        UserCreationInformation userInfo = new UserCreationInformation();
                        userInfo.LoginName = user.LoginName;
                        userInfo.Email = user.Email;
                        userInfo.Title = user.Title;

                        web.SiteUsers.Add(userInfo);
                    }

                    // All additions go in one query; if it fails, the error is logged and none of
                    // the batch is known to have been applied.
                    web.Context.ExecuteQuery();
                }
                catch (Exception ex)
                {
                    _scope.LogError(ex, ex.Message);
                }

                _scope.LogInfo(Constants.MSG_END, Constants.MSG_RestoreSiteUsers);
            }

        }

        /// <summary>
        /// Create and add groups to the web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="groupsData"></param>
        public void RestoreSiteGroups(Web web, IEnumerable<GroupsData> groupsData)
        {
            // Adds groups whose login name is missing, with their members. The single query at the
            // end is not wrapped in a catch, so a failure here ends DoRestore.
            if (groupsData.Any())
            {
                _scope.LogInfo(Constants.MSG_BEGIN, Constants.MSG_RestoreSiteGroups);

                web.EnsureProperties(w => w.SiteGroups);

                var groups = web.SiteGroups.Select(r => r.LoginName).ToList();

                foreach (GroupsData group in groupsData.Where(g => !groups.Contains(g.LoginName)).ToList())
                {
                    Group g = web.AddGroup(group.Title, group.Description, true, true, false);
                    
                    foreach (string groupMember in group.Members)
                    {
                        //ensure user if not exists
                        User user = web.EnsureUser(groupMember);
                        g.Users.AddUser(user);                                
                    }

                    g.Update();                      
                }

                web.Context.ExecuteQuery();
                _scope.LogInfo(Constants.MSG_END, Constants.MSG_RestoreSiteGroups);
            }
        }

        /// <summary>
        /// Add role assignments to Web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="webMeta"></param>
        public void RestoreWebRoleAssignments(Web web, WebMetadata webMeta)
        {
            // Adds each backed-up role assignment of the web, one query per assignment so that a
            // failure is logged and the rest continue.
            if (webMeta.RoleAssignmentsData.Any())
            {

                web.EnsureProperties(w => w.RoleAssignments);

                foreach (RoleAssignmentsData roleAssignment in webMeta.RoleAssignmentsData)
                {
                    RoleDefinitionBindingCollection roleDefinitionBindings =
                        new RoleDefinitionBindingCollection(web.Context);

                    // ensure role definitions for this role assignment
                    foreach (string roleDefinitionBinding in roleAssignment.RoleDefinitionBindings)
                    {
                        RoleDefinition roleDefinition = web.RoleDefinitions.GetByName(roleDefinitionBinding);
                        web.Context.Load(roleDefinition);

                        roleDefinitionBindings.Add(roleDefinition);
                    }

                    Principal principal = null;
                    switch (roleAssignment.PrincipalType)
                    {
                        case PrincipalType.User:
                            principal = web.EnsureUser(roleAssignment.LoginName);
                            break;
                        case PrincipalType.SecurityGroup:
                            principal = web.SiteGroups.GetByName(roleAssignment.LoginName);
                            break;
                        case PrincipalType.SharePointGroup:
                            principal = web.SiteGroups.GetByName(roleAssignment.LoginName);
                            break;
                    }

                    // Principal types other than User, SecurityGroup and SharePointGroup add
                    // nothing.
                    if (principal != null)
                        web.RoleAssignments.Add(principal, roleDefinitionBindings);


                    try
                    {
                        web.Context.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        _scope.LogError(ex, ex.Message);
                    }


                }
            }
        }

        /// <summary>
        /// Add field to Web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="webMeta"></param>
        public void RestoreWebFields(Web web, WebMetadata webMeta)
        {
            // Creates backed-up site fields whose internal name is missing, from their schema XML.
            if (webMeta.FieldsData.Any())
            {
                var queryFields = web.Fields.Include(f => f.InternalName, f => f.Id);

                var loadedFields = web.Context.LoadQuery(queryFields);

                web.Context.ExecuteQueryRetry();

                var fields = loadedFields.Select(f => f.InternalName).ToList();

                foreach (ColumnMetaData field in webMeta.FieldsData.Where(f => !fields.Contains(f.InternalName)))
                {
                    // A second existence check by internal name runs just before each creation.
                    if (!Extensions.WebExtensions.FieldExistsByName(web, field.InternalName, true))
                    {
                        web.CreateFieldsFromXMLString(field.SchemaXml);
                    }
                }
            }

        }

        /// <summary>
        /// Add content types to List
        /// </summary>
        /// <param name="web"></param>
        /// <param name="list"></param>
        /// <param name="listMeta"></param>
        public void RestoreListContentTypes(Web web, List list, ListMetaData listMeta)
        {
            // Adds backed-up content types the list lacks by name. A content type missing on the
            // web by both name and ID is created from its schema; one found by name is reused. One
            // missing by name but present by ID leaves contentType null and is not added.
            _scope.LogInfo("Restore List Content Types. List: " + listMeta.Title);

            var contentTypeQuery = list.ContentTypes.Include(f => f.Name, f => f.Id);

            var listContentTypes = web.Context.LoadQuery(contentTypeQuery);

            web.Context.ExecuteQueryRetry();

            foreach (ContentTypeMetaData contentTypeMeta in listMeta.ContentTypesData.Where(c => !listContentTypes.Select(ct => ct.Name).Contains(c.Name)))
            {
                ContentType contentType = null;
                if (!list.ParentWeb.ContentTypeExistsByName(contentTypeMeta.Name, true))
                {
                    if (!list.ParentWeb.ContentTypeExistsById(contentTypeMeta.Id.ToString(), false))
                    {
                        contentType = web.CreateContentTypeFromXMLString(contentTypeMeta.SchemaXml);
                    }
                }
                else
                {
                    contentType = web.GetContentTypeByName(contentTypeMeta.Name, false);
                }

                if (contentType != null)
                {
                    // Pending work on the context is sent before the content type is attached to
                    // the list.
                    list.Context.ExecuteQuery();
                    list.AddContentTypeToList(contentType, false);
                    web.Context.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Add role assignments to List
        /// </summary>
        /// <param name="list"></param>
        /// <param name="listMeta"></param>
        public void RestoreListRoleAssignments(List list, ListMetaData listMeta)
        {
            // Only lists with unique permissions get assignments; RestoreListProperties has
            // already broken inheritance for them.
            if (listMeta.HasUniqueRoleAssignments)
            {
                list.EnsureProperties(l => l.RoleAssignments);

                foreach (RoleAssignmentsData roleAssignment in listMeta.RoleAssignmentsData)
                {
                    RoleDefinitionBindingCollection roleDefinitionBindings =
                        new RoleDefinitionBindingCollection(list.ParentWeb.Context);
                    foreach (string roleDefinitionBinding in roleAssignment.RoleDefinitionBindings)
                    {
                        RoleDefinition roleDefinition = list.ParentWeb.RoleDefinitions.GetByName(roleDefinitionBinding);
                        list.ParentWeb.Context.Load(roleDefinition);

                        roleDefinitionBindings.Add(roleDefinition);
                    }

                    Principal principal = null;
                    // As with webs and items, only these three principal types produce an
                    // assignment.
                    switch (roleAssignment.PrincipalType)
                    {
                        case PrincipalType.User:
                            principal = list.ParentWeb.EnsureUser(roleAssignment.LoginName);
                            break;
                        case PrincipalType.SecurityGroup:
                            principal = list.ParentWeb.SiteGroups.GetByName(roleAssignment.LoginName);
                            break;
                        case PrincipalType.SharePointGroup:
                            principal = list.ParentWeb.SiteGroups.GetByName(roleAssignment.LoginName);
                            break;
                    }

                    if (principal != null)
                        list.RoleAssignments.Add(principal, roleDefinitionBindings);
                    try
                    {
                        list.Context.ExecuteQuery();
                    }

                    catch (Exception ex)
                    {
                        _scope.LogError(ex, "RestoreListRoleAssignments. Error: {0}", ex.Message);
                    }


                }
            }
        }

        /// <summary>
        /// Download attachment from storage and upload to SharePoint list item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="attachmentsLinks"></param>
        public void UploadItemAttachments(ListItem item, IEnumerable<string> attachmentsLinks)
        {
            // A null list of links adds nothing. Each attachment is read from storage by the web's
            // storage identifier, the web title and the link, and it is saved under the link's
            // file name.
            if(attachmentsLinks != null)
            {
                foreach (string attachmentsLink in attachmentsLinks)
                {

                    using(System.IO.Stream attachmentStream = StorageProvider.GetListAttachmentStream(WebMeta.StorageIdentifier, WebMeta.Title, attachmentsLink))
                    {
                        Extensions.ListItemExtensions.AddAttachment(item, System.IO.Path.GetFileName(attachmentsLink), attachmentStream);
                    }
                }
            }
        }

        private void CreateList(Web web, ListMetaData listMeta)
        {
            // The list URL is passed without its leading slash, and the template type comes from
            // the backup.
            List list = web.Lists.Add(new ListCreationInformation()
            {
                Title = listMeta.Title,
                Description = listMeta.Description,
                Url = listMeta.Url.TrimStart("/"),
                TemplateType = listMeta.BaseTemplate
            });
            web.Context.ExecuteQueryRetry();

            list.EnsureProperty(li => li.Id);
            // Records the mapping so that lookup fields on other lists can point at this one.
            _restoredObjects[listMeta.Id] = list.Id;
        }

        private void RestoreListProperties(List list, ListMetaData listMeta)
        {
            // Breaking inheritance without copying leaves only the assignments that
            // RestoreListRoleAssignments adds afterwards.
            if (listMeta.HasUniqueRoleAssignments)
            {
                list.BreakRoleInheritance(false, false);
                list.ParentWeb.Context.ExecuteQueryRetry();
            }
        }

        private void BreakListItemRoleInheritance(ListItem item)
        {
            item.BreakRoleInheritance(false, false);
            item.ParentList.ParentWeb.Context.ExecuteQueryRetry();
        }

        private Web EnsureWeb(Web parentWeb, WebMetadata webMeta)
        {
            Web web;
            // Only the last URL segment is used, relative to the parent web.
            string webUrl = webMeta.ServerRelativeUrl.Split('/').Last();

            // An existing web is reused without changes and is not added to _restoredObjects.
            if (parentWeb.WebExists(webUrl))
            {
                _scope.LogInfo(Constants.WebExistsMessage, webUrl);
                web = parentWeb.GetWeb(webUrl);
            }
            else
            {
                web = CreateWeb(parentWeb, webMeta);
            }

            return web;
        }

        private List EnsureList(Web web, ListMetaData listMeta)
        {
            // The list is created only when neither its title nor its URL exists on the web.
            if (!web.ListExists(listMeta.Title) && web.GetListByUrl(listMeta.Url) == null)
            {
                CreateList(web, listMeta);
            }

            // The list is fetched by title, or by URL when a list with another title holds it.
            return web.GetListByTitle(listMeta.Title) ?? web.GetListByUrl(listMeta.Url);
        }

        private Web CreateWeb(Web parentWeb, WebMetadata webMeta)
        {
            // The leaf URL segment becomes the new web's URL under the parent.
            string webUrl = webMeta.ServerRelativeUrl.Split('/').Last();
            _scope.LogInfo(Constants.MSG_BEGIN, string.Format(Constants.CreateWebMessage, webUrl));

            // The owner comes from the backup; the storage, time zone and user code values are
            // fixed for every created web.
            SiteEntity siteEntity = new SiteEntity()
            {
                Url = webUrl,
                SiteOwnerLogin = BackupMeta.Owner,
                Template = webMeta.WebTemplate,
                Title = webMeta.Title,
                StorageMaximumLevel = 1000,
                StorageWarningLevel = 500,
                TimeZoneId = 7,
                UserCodeMaximumLevel = 7,
                UserCodeWarningLevel = 1
            };

            Web newWeb = parentWeb.CreateWeb(siteEntity, true, true);
            parentWeb.Context.Load(newWeb);

            // Passing true as the first argument copies the parent's assignments, and
            // RestoreWebRoleAssignments later adds the backed-up ones.
            if (webMeta.HasUniqueRoleAssignments)
            {
                newWeb.BreakRoleInheritance(true, false);
            }

            parentWeb.Context.ExecuteQuery();
            _scope.LogInfo(Constants.MSG_END, string.Format(Constants.CreateWebMessage, webUrl));

            // Only created webs are mapped; EnsureWeb does not map webs that already exist.
            _restoredObjects[webMeta.WebId] = newWeb.Id;
            return newWeb;
        }

        /// <summary>
        /// Creates each backed-up field the list lacks. A field is skipped when its display name or
        /// internal name already matches, case-insensitively. Lookup fields are created only when
        /// their target list has been restored in this run.
        /// </summary>
        private void AddFieldsToList(Web web, List list, IEnumerable<FieldMetadata> fieldsMeta)
        {
            var query = list.Fields.Include(f => f.Title, f => f.InternalName);
            var existingFields = list.Context.LoadQuery(query);
            web.Context.ExecuteQueryRetry();

            foreach (FieldMetadata fieldMeta in fieldsMeta)
            {
                if (existingFields.Any(f => string.Equals(f.Title, fieldMeta.DisplayName, StringComparison.InvariantCultureIgnoreCase)
                                         || string.Equals(f.InternalName, fieldMeta.InternalName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                if (fieldMeta.FieldTypeKind == FieldType.Lookup)
                {
                    // The lookup's target list GUID and shown field are read from the List and
                    // ShowField attributes of the backed-up schema.
                    XDocument schema = XDocument.Parse(fieldMeta.SchemaXml);
                    Guid oldLookupListId = new Guid(schema.Root.Attribute("List").Value);

                    // A lookup whose target list was not restored in this run, in this web or an
                    // earlier one, is skipped without a log entry.
                    if (_restoredObjects.ContainsKey(oldLookupListId))
                    {
                        FieldCreationInformation fieldInfo = new FieldCreationInformation(FieldType.Lookup);
                        fieldInfo.Id = fieldMeta.Id;
                        fieldInfo.DisplayName = fieldMeta.DisplayName;
                        fieldInfo.Required = fieldMeta.Required;
                        fieldInfo.InternalName = fieldMeta.InternalName;

                        FieldLookup lookupField = list.CreateField<FieldLookup>(fieldInfo, true);
                        string showField = schema.Root.Attribute("ShowField").Value;
                        // The lookup is stored as the GUID of the new list, so
                        // TryCalculateListItemNewValue can match it against
                        // ListItemLink.TargetListId.
                        lookupField.LookupList = _restoredObjects[oldLookupListId].ToString();
                        lookupField.LookupField = showField;
                        lookupField.Update();
                        web.Context.ExecuteQuery();

                        _restoredObjects[fieldMeta.Id] = lookupField.Id;
                    }
                }
                else
                {
                    // AddFieldInternalNameHint asks for the internal name given in the schema XML
                    // rather than one derived from the display name.
                    Field field = list.Fields.AddFieldAsXml(fieldMeta.SchemaXml, true, AddFieldOptions.AddFieldInternalNameHint);
                    web.Context.ExecuteQuery();
                    field.EnsureProperty(fld => fld.Id);

                    _restoredObjects[fieldMeta.Id] = field.Id;
                }
            }
        }
    }
}
