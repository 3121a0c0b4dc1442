/*
 * End-to-end tests that run the command-line tool in a scratch folder. The first backs the source
 * site up with "-r" and checks the metadata JSON, the per-list CSV data files and the copied file
 * contents. The second backs up, runs a recovery into the target site, then reads the result back
 * through the client object model. ReadStream is shared with RulesTests for comparing stored files
 * as text. Each test owns a Scratch, and disposing it deletes all its files.
 */
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client;
using Prirador.BackupAndRecovery.Core.Data.StorageProviders;
using Prirador.BackupAndRecovery.Core.MetaData;
using Xunit;

namespace Prirador.BackupAndRecovery.Tests
{
    public class BackupRecoveryTests
    {
        /// <summary>
        /// Returns a file's whole content as text. OpenBinaryStream only hands back a result
        /// holder, so ExecuteQuery must run before content.Value can be read. The reader decodes
        /// with StreamReader's default UTF-8, with byte-order-mark detection.
        /// </summary>
        internal static string ReadStream(Microsoft.SharePoint.Client.File file)
        {
            var content = file.OpenBinaryStream();
            file.Context.ExecuteQuery();
            return new StreamReader(content.Value).ReadToEnd();
        }

        [Fact]
        public void BackupWritesMetadataListDataFilesAndAttachments()
        {
            using (var scratch = new Scratch())
            {
                // With "-r" the backup also includes the projects subweb, as the Webs and
                // Milestones checks below expect. The returned path is the single timestamped
                // folder the asserts read from.
                var folder = scratch.Backup(Scratch.Source, "-r");

                var meta = new JavaScriptSerializer().Deserialize<BackupMetadata>(System.IO.File.ReadAllText(Path.Combine(folder, "meta.json")));
                Assert.Equal("Source", meta.WebMeta.Title);
                Assert.Equal("/sites/source/projects", Assert.Single(meta.WebMeta.Webs).ServerRelativeUrl);
                // The comparison is order-sensitive, so the lists must appear in meta.json in
                // exactly this order.
                Assert.Equal(new[] { "Categories", "Tasks", "Documents" }, meta.WebMeta.Lists.Select(l => l.Title));
                var tasks = meta.WebMeta.Lists.Single(l => l.Title == "Tasks");
                Assert.Contains(tasks.FieldsData, f => f.InternalName == "Category" && f.FieldTypeKind == FieldType.Lookup);
                // FileRef is left out of the saved field data for Tasks, even though recovered
                // items still carry a FileRef value.
                Assert.DoesNotContain(tasks.FieldsData, f => f.InternalName == "FileRef");
                Assert.Contains(tasks.ViewsMeta, v => v.Title == "Open Tasks" && v.ViewFields.Contains("Status"));
                Assert.Contains(tasks.RoleAssignmentsData, r => r.LoginName == "Project Team" && r.RoleDefinitionBindings.Single() == "Contribute");
                Assert.Contains(meta.WebMeta.RoleDefinitionData, r => r.Name == "Project Reviewer" && r.Permissions.Contains(PermissionKind.EditListItems));
                // Three site users are expected, and the owner is stored as a full claims login
                // rather than a bare address.
                Assert.Equal(3, meta.UsersData.Count);
                Assert.Contains(meta.GroupsData, g => g.Title == "Project Team" && g.Members.Count == 2);
                Assert.Equal("i:0#.f|membership|admin@contoso.test", meta.Owner);

                var storage = new LocalStorageProvider(folder);
                // CSV paths are server-relative and mirror the site structure under the backup
                // folder. Every cell reads back as a string, hence the casts.
                var rows = storage.ReadCsvFileAsDataTable("/sites/source/Tasks_data.csv").Rows;
                Assert.Equal(new[] { "1", "2", "3" }, rows.Cast<System.Data.DataRow>().Select(r => (string)r["ID"]));
                // Row 0 is the folder row. Lookup values are stored as JSON holding LookupId and
                // LookupValue, and attachment links as a JSON array of server-relative URLs.
                Assert.Equal("Folder", rows[0]["ContentType"]);
                Assert.Equal("{\"LookupId\":1,\"LookupValue\":\"Hardware\"}", rows[1]["Category"]);
                // The Permission column of the third row holds the item's unique role assignments,
                // which include the custom role definition.
                Assert.Contains("Project Reviewer", (string)rows[2]["Permission"]);
                Assert.Equal("[\"/sites/source/Lists/Tasks/Attachments/2/spec.txt\"]", rows[1]["AttachmentsLinks"]);
                // The subweb's list data sits under the subweb's own path.
                Assert.Equal(2, storage.ReadCsvFileAsDataTable("/sites/source/projects/Milestones_data.csv").Rows.Count);
                // Library files and list attachments are stored under their server-relative paths,
                // so reading them locally gives the site content.
                Assert.Equal("Design notes\nVersion 1\n", storage.ReadAllText("/sites/source/Shared Documents/Specs/design.txt"));
                Assert.Equal("Laptop spec: 16 GB RAM\n", storage.ReadAllText("/sites/source/Lists/Tasks/Attachments/2/spec.txt"));
            }
        }

        [Fact]
        public void RecoveryRebuildsTheBackupInTheTargetSite()
        {
            using (var scratch = new Scratch())
            {
                var folder = scratch.Backup(Scratch.Source, "-r");

                // Recovery reads the folder produced above. The process exit code is not checked,
                // so success means the Completed line appears and no [Error] line was written.
                scratch.Run("-o", "Recovery", "-s", folder, "-d", Scratch.Target, "-u", "admin@contoso.test", "-p", "secret");
                Assert.Contains("Completed.", scratch.Out);
                Assert.DoesNotContain("[Error]", scratch.Out);

                var context = new ClientContext(Scratch.Target);
                var web = context.Web;
                var categories = web.Lists.GetByTitle("Categories");
                var tasks = web.Lists.GetByTitle("Tasks");
                context.ExecuteQuery();
                var category = (FieldLookup)tasks.Fields.Single(f => f.InternalName == "Category");
                // The recreated lookup field must point at the Id of the Categories list created
                // in the target, not at the source list's Id.
                Assert.Equal(categories.Id.ToString(), category.LookupList);
                Assert.Contains(tasks.Fields, f => f.InternalName == "DueDate" && f.Title == "Due Date" && f.FieldTypeKind == FieldType.DateTime);
                Assert.Contains(tasks.Views, v => v.Title == "Open Tasks" && v.ViewQuery.Contains("Done"));
                Assert.True(tasks.HasUniqueRoleAssignments);
                Assert.Contains(tasks.RoleAssignments, r => r.Member.LoginName == "Project Team");

                var items = tasks.GetItems(CamlQuery.CreateAllItemsQuery()).ToList();
                // The folder row is recreated as a real folder, with its FileRef moved from the
                // source site path to the target site path.
                Assert.Equal("/sites/target/Lists/Tasks/Phase 1", items.Single(i => i.FileSystemObjectType == FileSystemObjectType.Folder)["FileRef"]);
                var laptops = items.Single(i => (string)i["Title"] == "Order laptops");
                var lookup = (FieldLookupValue)laptops["Category"];
                Assert.Equal("Hardware", lookup.LookupValue);
                // The lookup id is resolved again in the target list, so following it leads back
                // to the same category title.
                Assert.Equal(categories.GetItemById(lookup.LookupId)["Title"], "Hardware");
                var assignedTo = (FieldUserValue)laptops["AssignedTo"];
                // The user field comes back as the target's user id, 3, with the email kept.
                Assert.Equal(3, assignedTo.LookupId);
                Assert.Equal("alice@contoso.test", assignedTo.Email);
                Assert.Equal(4.5, laptops["Effort"]);
                Assert.Equal(new[] { "urgent", "hardware" }, laptops["Tags"]);
                Assert.Equal("https://example.test/spec", ((FieldUrlValue)laptops["Link"]).Url);
                // Notes holds a comma, a newline and quotes, which checks that the CSV round trip
                // restores them exactly.
                Assert.Equal("Line one, with a comma\nand \"quotes\"", laptops["Notes"]);
                Assert.Equal("Laptop spec: 16 GB RAM\n", ReadStream(web.GetFileByServerRelativeUrl(laptops.AttachmentFiles.Single().ServerRelativeUrl)));
                var tools = items.Single(i => (string)i["Title"] == "Install tools");
                // The item was restored inside the folder, not at the list root.
                Assert.Equal("/sites/target/Lists/Tasks/Phase 1", tools["FileDirRef"]);
                Assert.True((bool)tools["Done"]);
                Assert.True(tools.HasUniqueRoleAssignments);
                // Item-level unique permissions survive with the custom role. The login is matched
                // by suffix because it carries a claims prefix.
                Assert.Contains(tools.RoleAssignments, r => r.Member.LoginName.EndsWith("bob@contoso.test") && r.RoleDefinitionBindings.Single().Name == "Project Reviewer");

                Assert.Equal("Design notes\nVersion 1\n", ReadStream(web.GetFileByServerRelativeUrl("/sites/target/Shared Documents/Specs/design.txt")));
                // Group members are sorted before comparing, so the order the site returns them in
                // does not matter.
                Assert.Equal(new[] { "i:0#.f|membership|alice@contoso.test", "i:0#.f|membership|bob@contoso.test" },
                    web.SiteGroups.GetByName("Project Team").Users.Select(u => u.LoginName).OrderBy(l => l));
                Assert.True(web.RoleDefinitions.GetByName("Project Reviewer").BasePermissions.Has(PermissionKind.EditListItems));
                // The subweb list is reached through GetWeb and needs its own ExecuteQuery. Item
                // titles are checked in order.
                var milestones = web.GetWeb("projects").Lists.GetByTitle("Milestones");
                context.ExecuteQuery();
                Assert.Equal(new[] { "Kickoff", "Go live" }, milestones.GetItems(CamlQuery.CreateAllItemsQuery()).Select(i => (string)i["Title"]));
            }
        }
    }
}
