namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using Microsoft.SharePoint.Client;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// List field snapshot with the common properties copied out, plus room for type-specific
    /// attributes.
    /// </summary>
    public class FieldMetadata
    {
        /// <summary>
        /// unique identifier of the field
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// is the field title. example  ID  CreatedDate  
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Internal name of the field, example _x0049_D
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// Type of the Field
        /// </summary>
        public FieldType FieldTypeKind { get; set; }

        /// <summary>
        /// Description of the field
        /// </summary>
        public string Desciption { get; set; }

        /// <summary>
        /// Indicates the is field required
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// Dictionary of type specific props.
        /// For Date Fields particular props are given here
        /// http://msdn.microsoft.com/en-us/library/office/microsoft.sharepoint.client.fielddatetime_attributes.aspx
        /// <br/>
        ///  For Lookup fields specific types are given here
        /// http://msdn.microsoft.com/en-us/library/office/microsoft.sharepoint.client.fieldlookup_attributes.aspx
        /// </summary>
        public Dictionary<string, object> TypeSpecificProps 
        { 
            // Starts as an empty dictionary, but a setter can replace it with null, so readers
            // should still check.
            get
            {
                return this.typeSpecificProps;
            }
            set
            {
                this.typeSpecificProps = value;
            }
        }
        /// <summary>
        /// Intermediary store for Type specific props
        /// </summary>
        private Dictionary<string, object> typeSpecificProps = new Dictionary<string, object>();

        /// <summary>
        /// Copied from the field so uniqueness can be reapplied on restore.
        /// </summary>
        public bool EnforceUniqueValues { get; set; }
        
        /// <summary>
        /// Gets or Sets the Default value in case of direct XML Deployment this is the thing that will matter to set default value if needed.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the Field schema XML
        /// </summary>
        public string SchemaXml { get; set; }

        /// <summary>
        /// Copies only the common field properties. TypeSpecificProps stays empty here and has to
        /// be filled by the caller for date or lookup fields.
        /// </summary>
        public FieldMetadata(Field spField)
        {
            this.Id = spField.Id;
            this.DisplayName = spField.Title;
            this.InternalName = spField.InternalName;
            this.FieldTypeKind = spField.FieldTypeKind;
            this.Desciption = spField.Description;
            this.Required = spField.Required;
            this.DefaultValue = spField.DefaultValue;
            this.EnforceUniqueValues = spField.EnforceUniqueValues;
            this.SchemaXml = spField.SchemaXml;
        }

        public FieldMetadata()
        {
        }

        /// <summary>
        /// Please extend the list for custom Supported Types
        /// </summary>
        /// <param name="field">a importFields of Type <see cref="Microsoft.SharePoint.Client.Field"/></param>
        /// <returns>Returns value indicating true if <see cref="Microsoft.SharePoint.Client.Field"/> is supported otherwise false.</returns>
        public static bool IsFieldTypeSupported(Field field)
        {
            // Any kind not named below, for example a managed metadata or computed field, falls
            // through and returns false.
            bool result = false;
            switch (field.FieldTypeKind)
            {
                case FieldType.Text:
                case FieldType.Choice:
                case FieldType.User:
                case FieldType.URL:
                case FieldType.Lookup:
                case FieldType.Integer:
                case FieldType.Note:
                case FieldType.Boolean:
                case FieldType.Number:
                case FieldType.Currency:
                case FieldType.DateTime:
                case FieldType.MultiChoice:
                case FieldType.Attachments:
                case FieldType.Calculated:
                case FieldType.ContentTypeId:
                    // These fifteen kinds are the only ones reported as supported. Adding a kind
                    // here means the rest of the program must be able to handle it.
                    result = true;
                    break; 
            }
            return result;
        }
    }
}
