using Microsoft.SharePoint.Client;

namespace Prirador.BackupAndRecovery.Core.MetaData
{
    /// <summary>
    /// Site-level column, captured only by internal name and schema XML so it can be recreated from
    /// the schema on restore.
    /// </summary>
    public class ColumnMetaData
    {
        /// <summary>
        /// Gets or sets the name that was used to reference this field in the field schema.
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets the schema of a field associated with the list.
        /// </summary>
        public string SchemaXml { get; set; }

        public ColumnMetaData() { }

        /// <summary>
        /// The client object must have InternalName and SchemaXml loaded before this runs.
        /// </summary>
        public ColumnMetaData(Field field)
        {
            this.InternalName = field.InternalName;
            this.SchemaXml = field.SchemaXml;
        }
    }
}
