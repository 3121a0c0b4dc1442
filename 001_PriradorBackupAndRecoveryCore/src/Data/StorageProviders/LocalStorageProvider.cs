/*
 * Keeps a backup as ordinary files under one root folder. Every path, whether a server-relative
 * URL or a file name, goes through GetLocalPath, so a write and a later read of the same path meet
 * the same file. The root gains a subfolder named from TimeStamp only while TimeStamp is not its
 * default value. Writers create missing folders first and readers do not. Tables round-trip
 * through a small CSV writer and a matching character-by-character reader, with every value kept
 * as a string.
 */
namespace Prirador.BackupAndRecovery.Core.Data.StorageProviders
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Keeps a backup in a local folder: with TimeStamp set it writes under
    /// folder/yyyyMMddHHmm, without it reads from the folder itself. A server-relative path maps
    /// onto sub-folders.
    /// </summary>
    public class LocalStorageProvider : IStorageProvider
    {
        private readonly string _folder;

        public LocalStorageProvider(string folder)
        {
            _folder = folder;
        }

        public DateTime TimeStamp { get; set; }

        private string GetLocalPath(string path)
        {
            // A backup that sets TimeStamp and a read that leaves it unset resolve the same path
            // to different files. Unstamped, folder C:\bk with "/sites/a/Docs/x.docx" gives
            // C:\bk\sites\a\Docs\x.docx.
            string root = TimeStamp == default(DateTime) ? _folder : Path.Combine(_folder, TimeStamp.ToString(Constants.TimeStampFormat));
            // Both slash kinds separate pieces, and empty pieces from a leading or doubled slash
            // are dropped, so "/a//b" and "a\b" map alike.
            var parts = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return Path.Combine(new[] { root }.Concat(parts).ToArray());
        }

        private string PrepareLocalPath(string path)
        {
            string localPath = GetLocalPath(path);
            // CreateDirectory makes every missing parent and does nothing when the folder already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            return localPath;
        }

        public void SaveFromStream(Stream stream, string path)
        {
            using (var file = File.Create(PrepareLocalPath(path)))
            {
                // The copy starts at the stream's current position, and File.Create truncates a
                // file already at that path.
                stream.CopyTo(file);
            }
        }

        public void SaveFromText(string text, string path)
        {
            File.WriteAllText(PrepareLocalPath(path), text);
        }

        /// <summary>
        /// RFC 4180: a header row, then one line per row; a value holding a comma, a quote or a
        /// line break is quoted, its quotes doubled.
        /// </summary>
        public void SaveDataTableAsCSV(string path, DataTable table)
        {
            string Quote(object value)
            {
                // Null and DBNull both become an empty field, so after a read they cannot be told
                // apart from an empty string.
                var text = value == null || value == DBNull.Value ? "" : value.ToString();
                // For example, say "hi" becomes "say ""hi""" in quotes, and a,b becomes "a,b",
                // while plain text stays unquoted.
                return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
            }

            var csv = new StringBuilder();
            csv.Append(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName)))).Append("\r\n");
            foreach (DataRow row in table.Rows)
            {
                // ItemArray follows the column order, so each line lines up with the header.
                csv.Append(string.Join(",", row.ItemArray.Select(Quote))).Append("\r\n");
            }
            SaveFromText(csv.ToString(), path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(GetLocalPath(path));
        }

        public DataTable ReadCsvFileAsDataTable(string path)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var value = new StringBuilder();
            // The whole file is held in memory and parsed in one pass, so a quoted value may span
            // line breaks.
            string text = ReadAllText(path);
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    // Inside quotes, a doubled quote yields one quote and skips its partner.
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        // A lone quote only ends quoting, so any characters after it up to the
                        // next comma still join the value.
                        quoted = false;
                    }
                    else
                    {
                        value.Append(c);
                    }
                }
                else if (c == '"')
                {
                    // A quote outside quoting starts quoting wherever it appears, even in the
                    // middle of a value.
                    quoted = true;
                }
                else if (c == ',')
                {
                    record.Add(value.ToString());
                    value.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    // CRLF counts as one break, and a lone CR or LF also ends a record.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    record.Add(value.ToString());
                    value.Clear();
                    records.Add(record);
                    record = new List<string>();
                }
                else
                {
                    value.Append(c);
                }
            }
            // A last line without a trailing break is still kept, while a file that ends with a
            // break adds no empty record.
            if (value.Length > 0 || record.Count > 0)
            {
                record.Add(value.ToString());
                records.Add(record);
            }

            var table = new DataTable();
            // The first record names the columns, and an empty file gives a table with no columns
            // and no rows.
            foreach (string column in records.FirstOrDefault() ?? new List<string>())
            {
                table.Columns.Add(column, typeof(string));
            }
            foreach (var row in records.Skip(1))
            {
                // A record with more values than columns makes Rows.Add throw, and one with fewer
                // leaves the rest DBNull.
                table.Rows.Add(row.Cast<object>().ToArray());
            }
            return table;
        }

        public Stream GetFileStream(string fileRef)
        {
            // This uses the same path mapping as the writers, so TimeStamp must match the one the
            // backup used.
            return File.OpenRead(GetLocalPath(fileRef));
        }

        /// <summary>
        /// The link is the attachment's server-relative URL, where the backup saved it.
        /// </summary>
        public Stream GetListAttachmentStream(string storageIdentifier, string webTitle, string link)
        {
            // Only link is used; storageIdentifier and webTitle play no part in finding the file.
            return GetFileStream(link);
        }
    }
}
