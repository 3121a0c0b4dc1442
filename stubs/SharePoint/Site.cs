// Stand-in for the SharePoint server's sites as seen through Microsoft.SharePoint.Client: site,
// webs, lists, fields, content types, views, items, folders, files and attachments, all kept in the
// stand-in's site files (format in README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public enum BaseType { None = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }

    public enum FileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }

    public enum ViewType { None = 0, Html = 1, Grid = 2048, Calendar = 524288, Recurrence = 8193, Chart = 131072, Gantt = 67108864 }

    public enum AddFieldOptions { DefaultValue = 0, AddToDefaultContentType = 0, AddToNoContentType = 1, AddToAllContentTypes = 2, AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32 }

    public enum FieldType
    {
        Invalid = 0, Integer = 1, Text = 2, Note = 3, DateTime = 4, Counter = 5, Choice = 6, Lookup = 7, Boolean = 8,
        Number = 9, Currency = 10, URL = 11, Computed = 12, Threading = 13, Guid = 14, MultiChoice = 15, GridChoice = 16,
        Calculated = 17, File = 18, Attachments = 19, User = 20, Recurrence = 21, CrossProjectLink = 22, ModStat = 23,
        Error = 24, ContentTypeId = 25, PageSeparator = 26, ThreadIndex = 27, WorkflowStatus = 28, AllDayEvent = 29,
        WorkflowEventType = 30, Geolocation = 31, OutcomeChoice = 32, Location = 33, Thumbnail = 34, MaxItems = 35
    }

    public class Site : ClientObject
    {
        [JsonProperty] public string Url { get; set; }
        [JsonProperty("Owner")] internal string OwnerLogin;
        [JsonProperty("Users")] internal List<User> UserData = new List<User>();
        [JsonProperty("Groups")] internal List<Group> GroupData = new List<Group>();
        [JsonProperty("RoleDefinitions")] internal List<RoleDefinition> RoleDefinitionData = new List<RoleDefinition>();
        [JsonProperty] internal Web RootWeb;

        public User Owner => UserData.FirstOrDefault(u => u.LoginName == OwnerLogin);

        public Web OpenWebById(Guid gWebId)
        {
            var web = AllWebs().FirstOrDefault(w => w.Id == gWebId);
            if (web == null)
            {
                Context.Fail("Web not found: " + gWebId);
                web = new Web { Context = Context, Site = this };
            }
            return web;
        }

        internal IEnumerable<Web> AllWebs()
        {
            var webs = new List<Web>();
            void Walk(Web w) { webs.Add(w); w.WebData.ForEach(Walk); }
            if (RootWeb != null) Walk(RootWeb);
            return webs;
        }

        internal void Attach(ClientRuntimeContext context)
        {
            Context = context;
            foreach (var p in UserData.Cast<ClientObject>().Concat(GroupData).Concat(RoleDefinitionData)) p.Context = context;
            void Wire(Web web, Web parent)
            {
                web.Context = context;
                web.Site = this;
                web.ParentWeb = parent;
                foreach (var list in web.ListData)
                {
                    list.Context = context;
                    list.ParentWeb = web;
                    list.ItemData.ForEach(i => { i.Context = context; i.ParentList = list; });
                }
                web.WebData.ForEach(w => Wire(w, web));
            }
            if (RootWeb != null) Wire(RootWeb, null);
        }

        internal User EnsureUser(string login, string title, string email)
        {
            var user = UserData.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                user = new User { Id = NextPrincipalId(), Login = login, Title = title ?? login, Email = email, Context = Context };
                UserData.Add(user);
            }
            return user;
        }

        internal int NextPrincipalId() => UserData.Cast<Principal>().Concat(GroupData).Select(p => p.Id).DefaultIfEmpty(0).Max() + 1;

        internal Principal FindPrincipal(string login) =>
            (Principal)UserData.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase))
            ?? GroupData.FirstOrDefault(g => string.Equals(g.Title, login, StringComparison.OrdinalIgnoreCase));

        internal UserCollection SiteUsers => new UserCollection(Context, () => UserData, u => { });
        internal GroupCollection SiteGroups => new GroupCollection(Context, () => GroupData);
        internal RoleDefinitionCollection RoleDefinitions => new RoleDefinitionCollection(Context, () => RoleDefinitionData);
    }

    public class Web : SecurableObject
    {
        private FieldCollection _fields;
        private ContentTypeCollection _contentTypes;
        private ListCollection _lists;
        private WebCollection _webs;
        [JsonProperty] public Guid Id { get; set; }
        [JsonProperty] public string Title { get; set; }
        [JsonProperty] public string ServerRelativeUrl { get; set; }
        [JsonProperty] public string WebTemplate { get; set; }
        [JsonProperty("Fields")] internal List<Field> FieldData = new List<Field>();
        [JsonProperty("ContentTypes")] internal List<ContentType> ContentTypeData = new List<ContentType>();
        [JsonProperty("Lists")] internal List<List> ListData = new List<List>();
        [JsonProperty("Webs")] internal List<Web> WebData = new List<Web>();
        internal Site Site;
        internal Web ParentWeb;

        public string Url => new Uri(Site.Url).GetLeftPart(UriPartial.Authority) + ServerRelativeUrl;
        public FieldCollection Fields => _fields ?? (_fields = new FieldCollection(Context, () => FieldData, FieldData, null));
        public FieldCollection AvailableFields => new FieldCollection(Context, () => Ancestors().SelectMany(w => w.FieldData), FieldData, null);
        public ContentTypeCollection ContentTypes => _contentTypes ?? (_contentTypes = new ContentTypeCollection(Context, () => ContentTypeData));
        public ListCollection Lists => _lists ?? (_lists = new ListCollection(this));
        public WebCollection Webs => _webs ?? (_webs = new WebCollection(Context, () => WebData));
        public RoleDefinitionCollection RoleDefinitions => Site.RoleDefinitions;
        public UserCollection SiteUsers => Site.SiteUsers;
        public GroupCollection SiteGroups => Site.SiteGroups;
        internal override SecurableObject ParentSecurable => ParentWeb;

        internal IEnumerable<Web> Ancestors()
        {
            for (var web = this; web != null; web = web.ParentWeb) yield return web;
        }

        public User EnsureUser(string logonName) => Site.EnsureUser(logonName, null, null);

        /// <summary>A library file or a list item's attachment anywhere in the site.</summary>
        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            var items = Site.AllWebs().SelectMany(w => w.ListData).SelectMany(l => l.ItemData).ToList();
            var file = items.Select(i => i.File).FirstOrDefault(f => f != null && Same(f.ServerRelativeUrl, serverRelativeUrl))
                ?? items.SelectMany(i => i.AttachmentFiles).Where(a => Same(a.ServerRelativeUrl, serverRelativeUrl))
                    .Select(a => new File(Context, a.ServerRelativeUrl, a.Content, null)).FirstOrDefault();
            if (file == null)
            {
                Context.Fail("File Not Found: " + serverRelativeUrl);
                file = new File(Context, serverRelativeUrl, null, null);
            }
            return file;
        }

        internal static bool Same(string a, string b) => string.Equals(a?.TrimEnd('/'), b?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        internal string Combine(string relative) => ServerRelativeUrl.TrimEnd('/') + "/" + relative.Trim('/');
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientRuntimeContext context, Func<IEnumerable<Web>> source) : base(context, source)
        {
        }
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int TemplateType { get; set; }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web _web;

        internal ListCollection(Web web) : base(web.Context, () => web.ListData, l => l.ParentWeb = web)
        {
            _web = web;
        }

        public List GetByTitle(string title) => FindOrFail(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase),
            "List '" + title + "' does not exist at site with URL '" + _web.Url + "'.", () => new List { Title = title });

        /// <summary>A new list gets what SharePoint gives template 100 (generic list) or 101
        /// (document library): its fields, content types and one default view.</summary>
        public List Add(ListCreationInformation parameters)
        {
            // Only template 101 gets the library setup, and every other template type is built as
            // a generic list. SharePoint creates each template's own fields, content types and
            // views.
            bool library = parameters.TemplateType == 101;
            var url = (parameters.Url ?? parameters.Title).Trim('/');
            var list = Wire(new List
            {
                Id = Guid.NewGuid(),
                Title = parameters.Title,
                Description = parameters.Description,
                BaseTemplate = parameters.TemplateType,
                RootFolderUrl = _web.Combine(library || url.StartsWith("Lists/", StringComparison.OrdinalIgnoreCase) ? url : "Lists/" + url)
            });
            Field F(string name, FieldType type, bool readOnly = false, bool hidden = false)
            {
                var field = Field.Create(type);
                field.Id = Guid.NewGuid();
                field.InternalName = name;
                field.Title = name;
                field.ReadOnlyField = readOnly;
                field.Hidden = hidden;
                return field;
            }
            list.FieldData.AddRange(new[]
            {
                F("ID", FieldType.Counter, true), F("Title", FieldType.Text), F("ContentType", FieldType.Computed),
                F("Created", FieldType.DateTime, true), F("Modified", FieldType.DateTime, true),
                F("Author", FieldType.User, true), F("Editor", FieldType.User, true),
                F("FileRef", FieldType.Lookup, true, true), F("FileDirRef", FieldType.Lookup, true, true),
                library ? F("FileLeafRef", FieldType.File) : F("Attachments", FieldType.Attachments)
            });
            list.ContentTypeData.Add(library ? new ContentType { IdValue = "0x0101", Name = "Document" } : new ContentType { IdValue = "0x01", Name = "Item" });
            list.ContentTypeData.Add(new ContentType { IdValue = "0x0120", Name = "Folder" });
            list.ViewData.Add(new View
            {
                Title = library ? "All Documents" : "All Items", ViewType = "HTML", RowLimit = 30, Paged = true, DefaultView = true,
                ViewFields = library ? new List<string> { "DocIcon", "LinkFilename" } : new List<string> { "LinkTitle" }
            });
            _web.ListData.Add(list);
            return list;
        }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }

        public static CamlQuery CreateAllItemsQuery() => new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" };
    }

    public class ListItemCreationInformation
    {
        public FileSystemObjectType UnderlyingObjectType { get; set; }
        public string LeafName { get; set; }
        public string FolderUrl { get; set; }
    }

    public class List : SecurableObject
    {
        private FieldCollection _fields;
        private ContentTypeCollection _contentTypes;
        private ViewCollection _views;
        [JsonProperty] public Guid Id { get; set; }
        [JsonProperty] public string Title { get; set; }
        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public int BaseTemplate { get; set; }
        [JsonProperty] public bool Hidden { get; set; }
        [JsonProperty("RootFolder")] internal string RootFolderUrl;
        [JsonProperty("Fields")] internal List<Field> FieldData = new List<Field>();
        [JsonProperty("ContentTypes")] internal List<ContentType> ContentTypeData = new List<ContentType>();
        [JsonProperty("Views")] internal List<View> ViewData = new List<View>();
        [JsonProperty("Items")] internal List<ListItem> ItemData = new List<ListItem>();

        public Web ParentWeb { get; internal set; }
        /// <summary>
        /// Only template 101 maps to DocumentLibrary, and every other template maps to GenericList.
        /// SharePoint derives the base type from the template, such as DiscussionBoard for a
        /// discussion board.
        /// </summary>
        public BaseType BaseType => BaseTemplate == 101 ? BaseType.DocumentLibrary : BaseType.GenericList;
        public Folder RootFolder => new Folder(this, RootFolderUrl);
        public string DefaultDisplayFormUrl => RootFolderUrl + (BaseType == BaseType.DocumentLibrary ? "/Forms/DispForm.aspx" : "/DispForm.aspx");
        /// <summary>
        /// Always Guid.Empty here. SharePoint gives the id of the feature that holds the list's
        /// template.
        /// </summary>
        public Guid TemplateFeatureId => Guid.Empty;
        /// <summary>
        /// Holds only the list's ID, Title, BaseType and ServerTemplate. SharePoint's list schema
        /// also carries much more, such as the list's fields.
        /// </summary>
        public string SchemaXml => new XElement("List", new XAttribute("ID", Id.ToString("B")), new XAttribute("Title", Title ?? ""),
            new XAttribute("BaseType", (int)BaseType), new XAttribute("ServerTemplate", BaseTemplate)).ToString();
        public FieldCollection Fields => _fields ?? (_fields = new FieldCollection(Context, () => FieldData, FieldData, this));
        public ContentTypeCollection ContentTypes => _contentTypes ?? (_contentTypes = new ContentTypeCollection(Context, () => ContentTypeData));
        public ViewCollection Views => _views ?? (_views = new ViewCollection(Context, () => ViewData));
        internal override SecurableObject ParentSecurable => ParentWeb;

        public ListItem GetItemById(int id)
        {
            var item = ItemData.FirstOrDefault(i => i.Id == id);
            if (item == null)
            {
                Context.Fail("Item does not exist: " + id);
            }
            return item ?? new ListItem { Context = Context, ParentList = this };
        }

        /// <summary>
        /// The CAML query is ignored, so every item of the list comes back in Id order. SharePoint
        /// applies the query's filters, row limit and scope.
        /// </summary>
        public ListItemCollection GetItems(CamlQuery query) => new ListItemCollection(Context, () => ItemData.OrderBy(i => i.Id));

        public ListItem AddItem(ListItemCreationInformation parameters) =>
            NewItem(parameters.UnderlyingObjectType, string.IsNullOrEmpty(parameters.FolderUrl) ? RootFolderUrl : parameters.FolderUrl, parameters.LeafName);

        internal ListItem NewItem(FileSystemObjectType type, string folderUrl, string leafName)
        {
            var item = new ListItem { Context = Context, ParentList = this, FileSystemObjectType = type };
            item.Id = ItemData.Select(i => i.Id).DefaultIfEmpty(0).Max() + 1;
            var folderType = type == FileSystemObjectType.Folder;
            item.CtId = folderType ? "0x0120" : ContentTypeData.Select(c => c.IdValue).FirstOrDefault(id => !id.StartsWith("0x0120")) ?? "0x01";
            item.FileDirRef = folderUrl.TrimEnd('/');
            item.FileRef = item.FileDirRef + "/" + (leafName ?? item.Id + "_.000");
            item.Values["Created"] = item.Values["Modified"] = DateTime.Now;
            if (folderType)
            {
                item.Values["Title"] = leafName;
            }
            ItemData.Add(item);
            return item;
        }

        internal ListItem FolderItem(string url) => ItemData.FirstOrDefault(i => i.FileSystemObjectType == FileSystemObjectType.Folder && Web.Same(i.FileRef, url));
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        internal ListItemCollection(ClientRuntimeContext context, Func<IEnumerable<ListItem>> source) : base(context, source)
        {
        }
    }

    /// <summary>Values are kept by internal name and read back typed by the field's kind.</summary>
    public class ListItem : SecurableObject
    {
        [JsonProperty] public int Id { get; internal set; }
        [JsonProperty("ContentTypeId")] internal string CtId;
        [JsonProperty] public FileSystemObjectType FileSystemObjectType { get; internal set; }
        [JsonProperty] internal string FileRef;
        [JsonProperty] internal string FileDirRef;
        [JsonProperty] internal Dictionary<string, JToken> Values = new Dictionary<string, JToken>();
        [JsonProperty] internal byte[] Content;
        [JsonProperty("Attachments")] internal List<Attachment> AttachmentData = new List<Attachment>();

        public List ParentList { get; internal set; }
        internal override SecurableObject ParentSecurable => ParentList;

        public File File => Content == null ? null : new File(Context, FileRef, Content, this);

        public AttachmentCollection AttachmentFiles => new AttachmentCollection(this);

        public ContentType ContentType => ParentList.ContentTypeData.Concat(ParentList.ParentWeb.Ancestors().SelectMany(w => w.ContentTypeData))
            .FirstOrDefault(c => c.IdValue == CtId);

        public object this[string fieldName]
        {
            get
            {
                switch (fieldName)
                {
                    case "ID": return Id;
                    case "FileRef": return FileRef;
                    case "FileDirRef": return FileDirRef;
                    case "FileLeafRef": return FileRef?.Split('/').Last();
                    case "ContentTypeId": return new ContentTypeId { StringValue = CtId };
                    case "Attachments": return AttachmentData.Count > 0;
                }
                Values.TryGetValue(fieldName, out var token);
                var field = ParentList.FieldData.FirstOrDefault(f => f.InternalName == fieldName);
                if (token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
                switch (field?.FieldTypeKind)
                {
                    case FieldType.Lookup:
                        var lookup = token.ToObject<FieldLookupValue>();
                        var target = Context.SiteData.AllWebs().SelectMany(w => w.ListData)
                            .FirstOrDefault(l => Guid.TryParse(((FieldLookup)field).LookupList, out var id) && l.Id == id)
                            ?.ItemData.FirstOrDefault(i => i.Id == lookup.LookupId);
                        lookup.LookupValue = target?[((FieldLookup)field).LookupField ?? "Title"]?.ToString();
                        return lookup;
                    case FieldType.User:
                        return token is JArray ? (object)token.ToObject<FieldUserValue[]>().Select(FillUser).ToArray() : FillUser(token.ToObject<FieldUserValue>());
                    case FieldType.URL: return token.ToObject<FieldUrlValue>();
                    case FieldType.MultiChoice: return token.ToObject<string[]>();
                    case FieldType.DateTime: return token.ToObject<DateTime>();
                    case FieldType.Number:
                    case FieldType.Currency: return token.ToObject<double>();
                    case FieldType.Integer:
                    case FieldType.Counter: return token.ToObject<int>();
                    case FieldType.Boolean: return token.ToObject<bool>();
                    default: return token.ToObject<string>();
                }
            }
            set
            {
                if (fieldName == "ContentTypeId")
                {
                    CtId = value.ToString();
                }
                else
                {
                    Values[fieldName] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                }
            }
        }

        private FieldUserValue FillUser(FieldUserValue value)
        {
            var user = Context.SiteData.UserData.FirstOrDefault(u => u.Id == value.LookupId);
            value.LookupValue = user?.Title;
            value.Email = user?.Email;
            return value;
        }

        /// <summary>
        /// Values set through the indexer are stored at once, so Update only stamps Modified. In
        /// SharePoint, Update is what sends the set values to the server with the next
        /// ExecuteQuery.
        /// </summary>
        public void Update()
        {
            Values["Modified"] = DateTime.Now;
        }
    }

    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; set; }
    }

    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; set; }
    }

    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }

    public class Attachment : ClientObject
    {
        internal ListItem Item;
        [JsonProperty] public string FileName { get; set; }
        [JsonProperty] internal byte[] Content;

        public string ServerRelativeUrl => Item.ParentList.RootFolderUrl + "/Attachments/" + Item.Id + "/" + FileName;
    }

    public class AttachmentCreationInformation
    {
        public string FileName { get; set; }
        public Stream ContentStream { get; set; }
    }

    public class AttachmentCollection : ClientObjectCollection<Attachment>
    {
        private readonly ListItem _item;

        internal AttachmentCollection(ListItem item) : base(item.Context, () => item.AttachmentData, a => a.Item = item)
        {
            _item = item;
        }

        public Attachment Add(AttachmentCreationInformation attachmentCreationInfo)
        {
            var data = new MemoryStream();
            attachmentCreationInfo.ContentStream.CopyTo(data);
            var attachment = new Attachment { FileName = attachmentCreationInfo.FileName, Content = data.ToArray() };
            _item.AttachmentData.Add(attachment);
            return Wire(attachment);
        }
    }

    public class File : ClientObject
    {
        private readonly byte[] _content;

        internal File(ClientRuntimeContext context, string serverRelativeUrl, byte[] content, ListItem item)
        {
            Context = context;
            ServerRelativeUrl = serverRelativeUrl;
            _content = content;
            ListItemAllFields = item;
        }

        public string ServerRelativeUrl { get; }
        public string Name => ServerRelativeUrl.Split('/').Last();
        public ListItem ListItemAllFields { get; }

        /// <summary>
        /// Value is filled at once from the stored bytes. In SharePoint it is available only after
        /// ExecuteQuery.
        /// </summary>
        public ClientResult<Stream> OpenBinaryStream() => new ClientResult<Stream> { Value = _content == null ? null : new MemoryStream(_content) };
    }

    public class Folder : ClientObject
    {
        internal readonly List List;

        internal Folder(List list, string serverRelativeUrl)
        {
            Context = list.Context;
            List = list;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public string ServerRelativeUrl { get; }
        public ListItem ListItemAllFields => List.FolderItem(ServerRelativeUrl);
    }

    /// <summary>Stored as its kind, names and properties; SchemaXml is built from them.</summary>
    [JsonConverter(typeof(FieldConverter))]
    public class Field : ClientObject
    {
        [JsonProperty] public Guid Id { get; set; }
        [JsonProperty] public string InternalName { get; set; }
        [JsonProperty] public string Title { get; set; }
        [JsonProperty("Type")] public FieldType FieldTypeKind { get; set; }
        [JsonProperty] public string Description { get; set; }
        [JsonProperty] public string DefaultValue { get; set; }
        [JsonProperty] public bool Required { get; set; }
        [JsonProperty] public bool EnforceUniqueValues { get; set; }
        [JsonProperty] public bool Hidden { get; set; }
        [JsonProperty("ReadOnly")] public bool ReadOnlyField { get; set; }

        public string SchemaXml
        {
            get
            {
                var xml = new XElement("Field", new XAttribute("ID", Id.ToString("B")), new XAttribute("Name", InternalName),
                    new XAttribute("StaticName", InternalName), new XAttribute("DisplayName", Title ?? InternalName), new XAttribute("Type", FieldTypeKind));
                if (this is FieldLookup lookup && FieldTypeKind == FieldType.Lookup && lookup.LookupList != null)
                {
                    xml.Add(new XAttribute("List", lookup.LookupList), new XAttribute("ShowField", lookup.LookupField ?? "Title"));
                }
                if (Required) xml.Add(new XAttribute("Required", "TRUE"));
                if (Hidden) xml.Add(new XAttribute("Hidden", "TRUE"));
                if (ReadOnlyField) xml.Add(new XAttribute("ReadOnly", "TRUE"));
                if (!string.IsNullOrEmpty(Description)) xml.Add(new XAttribute("Description", Description));
                return xml.ToString();
            }
        }

        internal static Field Create(FieldType type)
        {
            var field = type == FieldType.User ? new FieldUser() : type == FieldType.Lookup ? new FieldLookup() : new Field();
            field.FieldTypeKind = type;
            return field;
        }

        internal static Field FromXml(XElement xml)
        {
            string A(string name) => (string)xml.Attribute(name);
            var field = Create((FieldType)Enum.Parse(typeof(FieldType), A("Type"), true));
            field.Id = Guid.TryParse(A("ID"), out var id) ? id : Guid.NewGuid();
            field.InternalName = A("Name") ?? A("StaticName");
            field.Title = A("DisplayName") ?? field.InternalName;
            field.Description = A("Description");
            field.Required = A("Required") == "TRUE";
            field.Hidden = A("Hidden") == "TRUE";
            field.ReadOnlyField = A("ReadOnly") == "TRUE";
            if (field is FieldLookup lookup)
            {
                lookup.LookupList = A("List");
                lookup.LookupField = A("ShowField");
            }
            return field;
        }
    }

    public class FieldLookup : Field
    {
        [JsonProperty] public string LookupList { get; set; }
        [JsonProperty] public string LookupField { get; set; }

        /// <summary>
        /// Empty here because lookup settings changed on this object take effect immediately.
        /// SharePoint queues them for the next ExecuteQuery.
        /// </summary>
        public void Update()
        {
        }
    }

    public class FieldUser : FieldLookup
    {
    }

    /// <summary>Reads each stored field as Field, FieldLookup or FieldUser by its kind.</summary>
    internal class FieldConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(Field);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            var field = Field.Create((FieldType)Enum.Parse(typeof(FieldType), (string)json["Type"] ?? "Text", true));
            serializer.Populate(json.CreateReader(), field);
            return field;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        private readonly List<Field> _data;
        private readonly List _list;

        internal FieldCollection(ClientRuntimeContext context, Func<IEnumerable<Field>> source, List<Field> data, List list) : base(context, source)
        {
            _data = data;
            _list = list;
        }

        /// <summary>
        /// options are ignored, so the field always takes its internal name from Name and joins no
        /// content types. In SharePoint, options such as AddFieldInternalNameHint and
        /// AddToAllContentTypes change both.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options) =>
            Add(Field.FromXml(XElement.Parse(schemaXml)), addToDefaultView);

        internal Field Add(Field field, bool addToDefaultView)
        {
            _data.Add(field);
            if (addToDefaultView)
            {
                _list?.ViewData.Where(v => v.DefaultView).ToList().ForEach(v => v.ViewFields.Add(field.InternalName));
            }
            return Wire(field);
        }
    }

    public class ContentTypeId
    {
        public string StringValue { get; set; }

        public override string ToString() => StringValue;
    }

    public class ContentType : ClientObject
    {
        [JsonProperty("Id")] internal string IdValue;
        [JsonProperty] public string Name { get; set; }
        [JsonProperty] public bool Hidden { get; set; }

        public ContentTypeId Id => new ContentTypeId { StringValue = IdValue };
        /// <summary>
        /// Holds only ID and Name. SharePoint's content type schema also lists the content type's
        /// fields.
        /// </summary>
        public string SchemaXml => new XElement("ContentType", new XAttribute("ID", IdValue), new XAttribute("Name", Name)).ToString();
    }

    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        internal ContentTypeCollection(ClientRuntimeContext context, Func<IEnumerable<ContentType>> source) : base(context, source)
        {
        }
    }

    public class View : ClientObject
    {
        [JsonProperty] public string Title { get; set; }
        [JsonProperty] public string ViewType { get; set; }
        [JsonProperty] public uint RowLimit { get; set; }
        [JsonProperty] public List<string> ViewFields { get; set; } = new List<string>();
        [JsonProperty] public bool PersonalView { get; set; }
        [JsonProperty] public bool Paged { get; set; }
        [JsonProperty] public bool DefaultView { get; set; }
        [JsonProperty] public string ViewQuery { get; set; }
        [JsonProperty] public bool Hidden { get; set; }
        [JsonProperty] public bool ReadOnlyView { get; set; }
        [JsonProperty] public bool RequiresClientIntegration { get; set; }
    }

    public class ViewCollection : ClientObjectCollection<View>
    {
        internal ViewCollection(ClientRuntimeContext context, Func<IEnumerable<View>> source) : base(context, source)
        {
        }
    }
}
