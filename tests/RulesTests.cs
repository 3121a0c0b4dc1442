/*
 * Exercises the core library directly rather than through the command line. It covers backup
 * filtering, restore with user mapping, XML option files, local CSV storage, context setup,
 * web-tree filters and some list and web extension methods. Each test still creates a Scratch, so
 * ClientContext calls reach fresh copies of the sample sites. OnlyTasks returns a new include
 * filter that keeps only the Tasks list of the root web.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core.Entities;
using Prirador.BackupAndRecovery.Core;
using Prirador.BackupAndRecovery.Core.Config;
using Prirador.BackupAndRecovery.Core.Data.StorageProviders;
using Prirador.BackupAndRecovery.Core.Extensions;
using Prirador.BackupAndRecovery.Core.Filters;
using Prirador.BackupAndRecovery.Core.MetaData;
using Xunit;

namespace Prirador.BackupAndRecovery.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Names the root web by server-relative URL. A recursive backup still includes the subweb,
        /// which is not named here, with all its lists, as the Milestones check shows.
        /// </summary>
        private static IncludeFilter OnlyTasks() => new IncludeFilter
        {
            Webs = { new WebBackupConfig { ServerRelativeUrl = "/sites/source", Lists = { new ListBackupConfig { Title = "Tasks" } } } }
        };

        [Fact]
        public void BackupConfigNarrowsListsAndSections()
        {
            using (var scratch = new Scratch())
            {
                // The section switches act independently of the list filter. GroupsData and web
                // FieldsData come back empty while users are still collected.
                var options = new BackupOptions { Recursive = true, SiteGroups = false, WebFields = false, IncludeFilter = OnlyTasks() };
                var backup = new Backup(new ClientContext(Scratch.Source), new LocalStorageProvider(scratch.Dir), options);
                backup.DoBackup();

                Assert.Equal(new[] { "Tasks" }, backup.BackupMeta.WebMeta.Lists.Select(l => l.Title));
                Assert.Equal(new[] { "Milestones" }, backup.BackupMeta.WebMeta.Webs.Single().Lists.Select(l => l.Title));
                Assert.Empty(backup.BackupMeta.GroupsData);
                Assert.Empty(backup.BackupMeta.WebMeta.FieldsData);
                Assert.NotEmpty(backup.BackupMeta.UsersData);
                // The backup folder is picked out by the length of its timestamp name; this length
                // test skips the sites folder that Scratch created.
                var folder = Directory.GetDirectories(scratch.Dir).Single(d => Path.GetFileName(d).Length == Constants.TimeStampFormat.Length);
                // Only the Tasks data file and the subweb folder sit at the site root. Lists is
                // dropped from the comparison, and ordinal sorting keeps the expected order fixed.
                Assert.Equal(new[] { "Tasks_data.csv", "projects" }, Directory.GetFileSystemEntries(Path.Combine(folder, "sites", "source"))
                    .Select(Path.GetFileName).Where(n => n != "Lists").OrderBy(n => n, StringComparer.Ordinal));
                Assert.True(OnlyTasks().HasWeb(new ClientContext(Scratch.Source).Web));

                // A filter built from the live web starts with every list. Dropping all but
                // Categories from the root still leaves the subweb and its Milestones list in the
                // backup.
                var filter = WebFilter.CreateFromWeb(new ClientContext(Scratch.Source).Web);
                filter.Lists.RemoveAll(l => l.Title != "Categories");
                var filtered = new Backup(new ClientContext(Scratch.Source), new LocalStorageProvider(scratch.Dir), filter);
                filtered.DoBackup();
                Assert.Equal(new[] { "Categories" }, filtered.BackupMeta.WebMeta.Lists.Select(l => l.Title));
                Assert.Equal("Milestones", filtered.BackupMeta.WebMeta.Webs.Single().Lists.Single().Title);
            }
        }

        [Fact]
        public void RestoreMapsUsersByConfigAndFillsAListAtTheBackupUrl()
        {
            using (var scratch = new Scratch())
            {
                var folder = scratch.Backup(Scratch.Source);
                var target = new ClientContext(Scratch.Target);
                // The target gets a document library at the backup's Shared Documents URL under a
                // different title, and the library file must be restored into it.
                target.Web.Lists.Add(new ListCreationInformation { Title = "Files", Url = "Shared Documents", TemplateType = 101 });
                target.ExecuteQuery();
                var meta = new JavaScriptSerializer().Deserialize<BackupMetadata>(System.IO.File.ReadAllText(Path.Combine(folder, "meta.json")));
                var alice = meta.UsersData.Single(u => u.LoginName.EndsWith("alice@contoso.test"));
                // The backed-up user id is mapped to id 1 in the target. The unmapped user on the
                // second item is still restored with its display name.
                var restoreOptions = new RestoreOptions { UsersMapping = { new UserMap { OldID = alice.Id, NewID = 1 } } };

                // Restore runs from the deserialized metadata and a storage provider opened on the
                // backup folder, with no command-line run involved.
                new Restore(new ClientContext(Scratch.Target), meta, new LocalStorageProvider(folder), restoreOptions, null).DoRestore();

                var items = new ClientContext(Scratch.Target).Web.Lists.GetByTitle("Tasks").GetItems(CamlQuery.CreateAllItemsQuery()).ToList();
                Assert.Equal(1, ((FieldUserValue)items.Single(i => (string)i["Title"] == "Order laptops")["AssignedTo"]).LookupId);
                Assert.Equal("Bob Jones", ((FieldUserValue)items.Single(i => (string)i["Title"] == "Install tools")["AssignedTo"]).LookupValue);
                var file = new ClientContext(Scratch.Target).Web.GetFileByServerRelativeUrl("/sites/target/Shared Documents/Specs/design.txt");
                Assert.Equal("Design notes\nVersion 1\n", BackupRecoveryTests.ReadStream(file));
            }
        }

        [Fact]
        public void GlobalOptionsRoundTripThroughXml()
        {
            using (var scratch = new Scratch())
            {
                var path = Path.Combine(scratch.Dir, "options.xml");
                var options = new GlobalOptions();
                options.BackupConfig.IncludeFilter = OnlyTasks();
                options.BackupConfig.SiteUsers = false;
                options.RestoreConfig.UsersMapping.Add(new UserMap { OldID = 2, NewID = 3, OldLogin = "old", NewLogin = "new" });

                // Save and load round-trip the whole options object. The saved XML has no bare ID
                // element, yet the user map ids still come back.
                GlobalOptions.SaveAsXml(options, path);
                var loaded = GlobalOptions.LoadFromXml(path);

                Assert.Equal("Tasks", loaded.BackupConfig.IncludeFilter.Webs.Single().Lists.Single().Title);
                Assert.DoesNotContain("<ID>", System.IO.File.ReadAllText(path));
                Assert.False(loaded.BackupConfig.SiteUsers);
                // SiteGroups was never set, so true here is the value a reload gives it when
                // untouched.
                Assert.True(loaded.BackupConfig.SiteGroups);
                var map = loaded.RestoreConfig.UsersMapping.Single();
                Assert.Equal(new object[] { 2, 3, "old", "new" }, new object[] { map.OldID, map.NewID, map.OldLogin, map.NewLogin });
                // Loading a missing file throws instead of returning defaults.
                Assert.Throws<FileNotFoundException>(() => GlobalOptions.LoadFromXml(Path.Combine(scratch.Dir, "none.xml")));

                // BackupOptions and RestoreOptions have their own save and load, and each call
                // overwrites the same file.
                BackupOptions.SaveAsXml(options.BackupConfig, path);
                Assert.Equal("Tasks", BackupOptions.LoadFromXml(path).IncludeFilter.Webs.Single().Lists.Single().Title);
                RestoreOptions.SaveAsXml(options.RestoreConfig, path);
                Assert.Equal("new", RestoreOptions.LoadFromXml(path).UsersMapping.Single().NewLogin);
            }
        }

        [Fact]
        public void StorageMapsPathsAndKeepsCsvValues()
        {
            using (var scratch = new Scratch())
            {
                var table = new DataTable();
                table.Columns.Add("ID");
                // The column name and the first value both contain commas and quotes, and the
                // value also contains a CRLF; the second row is empty. Together they check that
                // the writer quotes cells and the reader restores them exactly.
                table.Columns.Add("Notes, \"quoted\"");
                table.Rows.Add("1", "a, \"b\"\r\nc");
                table.Rows.Add("2", "");
                // The writer stores files in a subfolder named from TimeStamp down to the minute,
                // without seconds, so the reader below is opened directly on that folder.
                var writer = new LocalStorageProvider(scratch.Dir) { TimeStamp = new DateTime(2026, 1, 2, 3, 4, 5) };

                // The write path starts with a double slash, and the read path with a single one,
                // yet the same file is found.
                writer.SaveDataTableAsCSV("/" + "/" + "Tasks" + Constants.CSV_DATAFILE_POSTFIX, table);
                var read = new LocalStorageProvider(Path.Combine(scratch.Dir, "202601020304"))
                    .ReadCsvFileAsDataTable(OfficeDevPnP.Core.Utilities.UrlUtility.Combine("/", "Tasks" + Constants.CSV_DATAFILE_POSTFIX));

                Assert.Equal(new[] { "ID", "Notes, \"quoted\"" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal("a, \"b\"\r\nc", read.Rows[0][1]);
                Assert.Equal("", read.Rows[1][1]);
                Assert.Equal(2, read.Rows.Count);
            }
        }

        [Fact]
        public void InitContextChecksArgumentsAndLoadsTheWeb()
        {
            using (new Scratch())
            {
                // An empty URL or password throws ArgumentNullException, and an unreachable site
                // surfaces as WebException. A subweb URL loads that web's own title.
                Assert.Throws<ArgumentNullException>(() => ContextUtility.InitContext("", "user", "secret"));
                Assert.Throws<ArgumentNullException>(() => ContextUtility.InitContext(Scratch.Source, "user", ""));
                Assert.Throws<WebException>(() => ContextUtility.InitContext("http://localhost/sites/missing", "user", "secret"));
                Assert.Equal("Projects", ContextUtility.InitContext(Scratch.Source + "/projects", "user", "secret").Web.Title);
            }
        }

        [Fact]
        public void WebFilterFollowsDepthAndMetadata()
        {
            using (new Scratch())
            {
                var context = new ClientContext(Scratch.Source);
                // Adds a child under projects and a new archive web with its own child, giving
                // five webs in all.
                context.Web.GetWeb("projects").CreateWeb(new SiteEntity { Url = "phase2", Title = "Phase 2", Template = "STS#0" });
                context.Web.CreateWeb(new SiteEntity { Url = "archive", Title = "Archive", Template = "STS#0" })
                    .CreateWeb(new SiteEntity { Url = "old", Title = "Old", Template = "STS#0" });
                context.ExecuteQuery();

                // Depth 1 stops at direct children in creation order. At depth 2, each web's
                // children follow right after it, depth-first.
                Assert.Equal(new[] { "/sites/source", "/sites/source/projects", "/sites/source/archive" },
                    WebFilter.CreateFromWeb(context.Web, 1).GetNodeAndDescendants().Select(w => w.ServerRelativeUrl));
                Assert.Equal(new[] { "/sites/source", "/sites/source/projects", "/sites/source/projects/phase2", "/sites/source/archive", "/sites/source/archive/old" },
                    WebFilter.CreateFromWeb(context.Web, 2).GetNodeAndDescendants().Select(w => w.ServerRelativeUrl));
                // Without a depth, all five webs are included. Passing false leaves the root with
                // no child webs.
                Assert.Equal(5, WebFilter.CreateFromWeb(context.Web).GetNodeAndDescendants().Count());
                Assert.Empty(WebFilter.CreateFromWeb(context.Web, false).Webs);

                var child = new WebMetadata { WebId = Guid.NewGuid(), Lists = { new ListMetaData { Id = Guid.NewGuid(), Title = "Milestones" } } };
                var root = new WebMetadata { WebId = Guid.NewGuid(), Webs = { child } };
                // Building a filter from metadata stamps each list with its parent web's id.
                // FindByID searches nested webs and returns null for an unknown id.
                Assert.Equal(child.WebId, WebFilter.CreateFromWebMetadata(root).Webs.Single().Lists.Single().ParentWebID);
                Assert.Same(child, root.FindByID(child.WebId));
                Assert.Null(root.FindByID(Guid.NewGuid()));
            }
        }

        [Fact]
        public void AddAttachmentRejectsBadNamesAndStoresGoodOnes()
        {
            using (var scratch = new Scratch())
            {
                var item = new ClientContext(Scratch.Source).Web.Lists.GetByTitle("Categories").GetItemById(1);
                // A colon in the name throws ArgumentException, and a missing local file throws
                // FileNotFoundException.
                Assert.Throws<ArgumentException>(() => item.AddAttachment("bad:name.txt", new MemoryStream(new byte[] { 1 })));
                Assert.Throws<FileNotFoundException>(() => item.AddAttachment("notes.txt", Path.Combine(scratch.Dir, "none.txt")));
                var local = Path.Combine(scratch.Dir, "notes.txt");
                System.IO.File.WriteAllText(local, "hello");

                // The returned attachment URL follows the list's Attachments/item id/file name
                // layout.
                Assert.Equal("/sites/source/Lists/Categories/Attachments/1/notes.txt", item.AddAttachment("notes.txt", local).ServerRelativeUrl);

                var web = new ClientContext(Scratch.Source).Web;
                Assert.Equal("hello", BackupRecoveryTests.ReadStream(web.GetFileByServerRelativeUrl("/sites/source/Lists/Categories/Attachments/1/notes.txt")));
            }
        }

        [Fact]
        public void FieldExistsByNameSearchesTheHierarchyOnRequest()
        {
            using (new Scratch())
            {
                var web = new ClientContext(Scratch.Source + "/projects").Web;
                // Without the second argument, only the web itself is searched. Passing true also
                // searches the parent webs, where this field is found. An empty name throws.
                Assert.False(web.FieldExistsByName("ProjectCode"));
                Assert.True(web.FieldExistsByName("ProjectCode", true));
                Assert.Throws<ArgumentNullException>(() => web.FieldExistsByName(""));
            }
        }
    }
}
