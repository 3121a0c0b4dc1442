/*
 * Shared constants for backup and restore: CSV column and data-file naming, metadata file names
 * and timestamp formats, and composite format strings for progress log messages. Each message
 * string carries placeholders filled by string.Format-style calls, so the number of placeholders a
 * caller supplies must match.
 */
namespace Prirador.BackupAndRecovery.Core
{
    public static class Constants
    {        
        public static readonly string CSV_COLUMN_AttachmentUrls = "AttachmentsLinks";
        public static readonly string CSV_DATAFILE_POSTFIX = "_data.csv";
        public static readonly string GlobalMetaFileName = "meta.json";
        /// <summary>
        /// Composite format: {0} is a name, {1} a DateTime. Because hh is a 12-hour clock, the tt
        /// AM/PM designator is what keeps morning and evening runs from producing the same file
        /// name.
        /// </summary>
        public const string MetaDataFileNameFormat = "{0}-{1:yyyy-MM-dd_hh-mm-ss-tt}.json";
        /// <summary>
        /// HH is a 24-hour clock and the output is digits only, so stamps of equal length sort
        /// chronologically as plain strings; precision stops at minutes.
        /// </summary>
        public const string TimeStampFormat = "yyyyMMddHHmm";
        /// <summary>
        /// These internal messages each take the item name or URL as {0}.
        /// </summary>
        internal static readonly string FolderExistsMessage = "{0} - folder already exist";
        internal static readonly string WebExistsMessage = "{0} - web already exist";
        internal static readonly string FileExistsMessage = "{0} - file already exist";
        internal static readonly string CreateWebMessage = "Create new web: {0}";
        internal static readonly string FileCreatedMessage = "{0} - file successfully created";
        internal static readonly string FolderCreatedMessage = "{0} - folder successfully created";
        /// <summary>
        /// {0} is the list, {1} the new item's integer ID.
        /// </summary>
        internal static readonly string ListItemCreatedMessage = "List - {0}. New item with ID {1} successfully created";

        public static readonly string MSG_RestoreSiteUsers = "Restore Site Users";
        public static readonly string MSG_RestoreSiteGroups = "Restore Site Groups";
        public static readonly string MSG_BEGIN = "Begin: {0}";
        public static readonly string MSG_END = "End: {0}";
    }
}
