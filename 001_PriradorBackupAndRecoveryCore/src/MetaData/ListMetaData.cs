namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using System;
    using System.Collections.Generic;

    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Snapshot of one list or library: its identity, schema, permissions, fields, content types
    /// and views.
    /// </summary>
    public class ListMetaData
    {

        /// <summary>
        /// Parameterless so serializers can build it. All collection properties start empty, never
        /// null, unless a setter assigns null.
        /// </summary>
        public ListMetaData()
        {

        }


        /// <summary>
        /// List Identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Title of the List
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Url of the List
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets Schema Xml
        /// </summary>
        /// <value>
        /// The schema XML.
        /// </value>
        public string SchemaXml { get; set; }

        /// <summary>
        /// Gets or Sets Description
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or Sets BaseTemplate of the list.
        /// </summary>
        /// <value>
        /// The base template.
        /// </value>
        public int BaseTemplate { get; set; }

        /// <summary>
        /// Gets or Sets Value indicating whether [has unique role assignments].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has unique role assignments]; otherwise, <c>false</c>.
        /// </value>
        public bool HasUniqueRoleAssignments { get; set; }


        /// <summary>
        /// Gets or Sets the role assignments data.
        /// </summary>
        /// <value>
        /// The role assignments data.
        /// </value>
        public List<RoleAssignmentsData> RoleAssignmentsData { get; set; } = new List<RoleAssignmentsData>();

        /// <summary>
        /// Gets or Sets the base <see cref="Microsoft.SharePoint.Client.BaseType"/>.
        /// </summary>
        /// <value>
        /// The base <see cref="Microsoft.SharePoint.Client.BaseType"/>.
        /// </value>
        public BaseType BaseType { get; set; }

        /// <summary>
        /// Gets or Sets the Fields Data.
        /// </summary>
        /// <value>
        /// The fields data.
        /// </value>
        public List<FieldMetadata> FieldsData { get; set; } = new List<FieldMetadata>();
        /// <summary>
        /// Gets or Sets the Content Types Data.
        /// </summary>
        public List<ContentTypeMetaData> ContentTypesData { get; set; } = new List<ContentTypeMetaData>();

        /// <summary>
        /// Gets or Sets ViewsMeta data.
        /// </summary>
        public List<ViewMeta> ViewsMeta { get; set; } = new List<ViewMeta>();
    }
}
