namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Should be used as container for Web Meta Data
    /// </summary>
    public class WebMetadata
    {
        /// <summary>
        /// Gets Unique Identifier
        /// </summary>
        public Guid MetaId { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Gets the ID of the web.
        /// </summary>
        /// <value>
        /// The ID of the web.
        /// </value>
        public Guid WebId { get; set; }

        /// <summary>
        /// Gets the tilte of the web.
        /// </summary>
        /// <value>
        /// The tilte of the web.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets the absolute URL for the  Web.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get; set; }

        /// <summary>
        /// Gets the The server-relative URL of the web.
        /// </summary>
        /// <value>
        /// The server relative URL.
        /// </value>
        public string ServerRelativeUrl { get; set; }

        /// <summary>
        /// Gets the name of the website definition that was used to create the web site.
        /// </summary>
        /// <value>
        /// The name of the Web Template.
        /// </value>
        public string WebTemplate { get; set; }

        /// <summary>
        /// Gets a value that specifies whether the web has unique role assignments.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has unique role assignments]; otherwise, <c>false</c>.
        /// </value>
        public bool HasUniqueRoleAssignments { get; set; }

        /// <summary>
        /// Gets or sets Storage Identifier for the Backup.
        /// </summary>
        /// <value>
        /// The storage identifier.
        /// </value>
        public string StorageIdentifier { get; set; }

        /// <summary>
        /// Gets the collection of all child <see cref="WebMetadata"/> sites of the web.
        /// </summary>
        /// <value>
        /// The web collection.
        /// </value>
        public List<WebMetadata> Webs { get; set; } = new List<WebMetadata>();

        
        /// <summary>
        /// Gets the collection of all content types in the web.
        /// </summary>
        /// <value>
        /// Collection<ContentTypes /> of <see cref="ContentTypeMetaData"/>.
        /// </value>
        public List<ContentTypeMetaData> ContentTypesData { get; set; } = new List<ContentTypeMetaData>();

        /// <summary>
        /// Gets the collection of all lists and document libraries that are contained in the web.
        /// </summary>
        /// <value>
        /// The lists.
        /// </value>
        public List<ListMetaData> Lists { get; set; } = new List<ListMetaData>();

        /// <summary>
        /// Gets or sets the role definition data.<see cref="RoleDefinitionData"/>
        /// </summary>
        /// <value>
        /// The role definition data.
        /// </value>
        public List<RoleDefinitionData> RoleDefinitionData { get; set; } = new List<RoleDefinitionData>();

        /// <summary>
        /// Gets or sets the role assignments.<see cref="RoleAssignmentsData"/>
        /// </summary>
        /// <value>
        /// The role assignments.
        /// </value>
        public List<RoleAssignmentsData> RoleAssignmentsData { get; set; } = new List<RoleAssignmentsData>();

        /// <summary>
        /// Gets or sets the Site Fields <see cref="ColumnMetaData"/> collection.
        /// </summary>
        /// <value>
        /// The fields data.
        /// </value>
        public List<ColumnMetaData> FieldsData { get; set; } = new List<ColumnMetaData>();

        /// <summary>
        /// Searches this web and every descendant, depth first, starting with this node. Returns
        /// null if no WebId matches. If two nodes share an id, the first one in pre-order wins.
        /// </summary>
        public WebMetadata FindByID(Guid webId)
        {
            return GetTreeNodes().FirstOrDefault(n => n.WebId == webId);
        }

        

        /// <summary>
        /// Lazy pre-order walk of the tree. For a root with children A (whose child is A1) and B,
        /// it yields root, A, A1, B. Each nested yield adds an iterator level, so very deep trees
        /// cost more per item.
        /// </summary>
        public IEnumerable<WebMetadata> GetTreeNodes()
        {
            // Yielding the node itself first is what lets FindByID match the root.
            yield return this; // returns itself to make searching recursive.
            foreach (WebMetadata web in this.Webs)
                foreach (WebMetadata node in web.GetTreeNodes())
                    yield return node;
        }
    }
}
