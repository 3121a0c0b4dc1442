using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client;

namespace Prirador.BackupAndRecovery.Core.Extensions
{
    /// <summary>
    /// Provides a set of static (Shared in Visual Basic) methods for querying objects that  implement <see cref="ListItem"/>. 
    /// </summary>
    public static class ListItemExtensions
    {
        /// <summary>
        /// Regex character class. A file name containing any of these characters, including tab, CR
        /// or LF, is rejected.
        /// </summary>
        private const string InvalidFileNameChars = @"[<>:;*?/\\|""&%\t\r\n]";

        /// <summary>
        /// Add an attachment to a list item.
        /// </summary>
        /// <param name="item">The ListItem.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="localFilePath">Path to the file to uplaod.</param>
        /// <returns>The attachment.</returns>
        public static Attachment AddAttachment(this ListItem item, string fileName, string localFilePath)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (localFilePath == null)
            {
                throw new ArgumentNullException("localFilePath");
            }

            // Checked up front so a missing file gives a FileNotFoundException naming the path,
            // not an error from the open call.
            if (!System.IO.File.Exists(localFilePath))
            {
                throw new FileNotFoundException("Local file was not found.", localFilePath);
            }

            // The upload happens inside ExecuteQuery in the call below, so the stream has to stay
            // open until that call returns.
            using (var fs = System.IO.File.OpenRead(localFilePath))
            {
                return AddAttachment(item, fileName, fs);
            }
        }

        /// <summary>
        /// Add an attachment to a list item.
        /// </summary>
        /// <param name="item">The ListItem.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="stream">stream of the file to uplaod.</param>
        /// <returns>The attachment.</returns>
        public static Attachment AddAttachment(this ListItem item, string fileName, Stream stream)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Null is rejected above; this also rejects empty and whitespace-only names.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("fileName");
            }

            if (Regex.IsMatch(fileName, InvalidFileNameChars))
            {
                throw new ArgumentException("fileName");
            }

            var attInfo = new AttachmentCreationInformation();
            attInfo.FileName = fileName;
            attInfo.ContentStream = stream;
            var attachment = item.AttachmentFiles.Add(attInfo);

            // Loading the attachment and executing the query sends the upload right away and fills
            // in the returned attachment.
            item.Context.Load(attachment);
            item.Context.ExecuteQuery();
            return attachment;
        }
    }
}
