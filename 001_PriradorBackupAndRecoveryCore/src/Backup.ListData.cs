/*
 * Turns one SharePoint list into a table of strings for a backup. It loads every item in a single
 * request and builds six fixed columns followed by the requested field names. It then fills one
 * row per item in ascending ID. Permissions are stored only for items with unique role
 * assignments, and attachments and field values are stored as JSON. For a document library, each
 * item's file is handed to ProcessItemFile while the rows are built.
 */
using System.Data;
using System.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Prirador.BackupAndRecovery.Core.MetaData;

namespace Prirador.BackupAndRecovery.Core
{
    public partial class Backup
    {
        /// <summary>
        /// One row per item and folder of the list, in ID order, with the columns Restore reads
        /// and each field's value as JSON. Library files are saved on the way.
        /// </summary>
        private DataTable GetListData(List list, string[] internalNames)
        {
            var web = list.EnsureProperty(l => l.ParentWeb);
            var items = list.GetItems(CamlQuery.CreateAllItemsQuery());
            Context.Load(items);
            Context.ExecuteQuery();

            var dt = new DataTable();
            // A name in internalNames that repeats a fixed column, or repeats itself, makes
            // Columns.Add throw DuplicateNameException.
            foreach (string column in new[] { "ID", "FileRef", "FileDirRef", "ContentType", "Permission", Constants.CSV_COLUMN_AttachmentUrls }.Concat(internalNames))
            {
                dt.Columns.Add(column, typeof(string));
            }

            // Sorting happens in memory after the load, so IDs 7, 2, 5 come out as rows 2, 5, 7.
            foreach (ListItem item in items.OrderBy(i => i.Id))
            {
                item.EnsureProperties(i => i.ContentType, i => i.HasUniqueRoleAssignments, i => i.RoleAssignments, i => i.AttachmentFiles);
                var row = dt.NewRow();
                row["ID"] = item.Id.ToString();
                row["FileRef"] = (string)item["FileRef"];
                row["FileDirRef"] = (string)item["FileDirRef"];
                row["ContentType"] = item.ContentType.Name;
                // An empty string marks an item that inherits its permissions; a JSON list marks
                // one with its own.
                row["Permission"] = item.HasUniqueRoleAssignments
                    ? JsonConvert.SerializeObject(item.RoleAssignments.Select(r => new RoleAssignmentsData(r)).ToList())
                    : "";
                row[Constants.CSV_COLUMN_AttachmentUrls] = JsonConvert.SerializeObject(GetAttachmentsForListItem(item));
                foreach (string name in internalNames)
                {
                    // Every value goes through the JSON serializer, so a null field is stored as
                    // the text null and a text value "A" is stored with its quotes as "A" in
                    // quotes.
                    row[name] = JsonConvert.SerializeObject(item[name]);
                }
                if (list.BaseType == BaseType.DocumentLibrary)
                {
                    ProcessItemFile(web, item);
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
