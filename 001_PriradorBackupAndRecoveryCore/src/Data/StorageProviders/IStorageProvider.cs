namespace Prirador.BackupAndRecovery.Core.Data.StorageProviders
{
    using System;
    using System.Data;
    using System.IO;

    /// <summary>
    /// Where a backup is written and a recovery reads from. Paths are server-relative URLs or
    /// plain file names.
    /// </summary>
    public interface IStorageProvider
    {
        /// <summary>
        /// Once set, everything is written under a folder named by this stamp.
        /// </summary>
        DateTime TimeStamp { get; set; }

        void SaveFromStream(Stream stream, string path);

        void SaveFromText(string text, string path);

        void SaveDataTableAsCSV(string path, DataTable table);

        string ReadAllText(string path);

        DataTable ReadCsvFileAsDataTable(string path);

        Stream GetFileStream(string fileRef);

        Stream GetListAttachmentStream(string storageIdentifier, string webTitle, string link);
    }
}
