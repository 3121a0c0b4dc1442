/*
 * Holds a list view's settings as plain values, with no logic or validation of its own.
 */
namespace Prirador.BackupAndRecovery.Core.MetaData
{    
    public class ViewMeta
    {
        public string Title { get; set; }

        public string ViewTypeKind { get; set; }

        /// <summary>
        /// Unsigned, so a negative row limit cannot be stored.
        /// </summary>
        public uint RowLimit { get; set; }

        public string[] ViewFields { get; set; }

        public bool PersonalView { get; set; }

        public bool Paged { get; set; }

        public string Query { get; set; }

        public bool Default { get; set; }
    }
}
