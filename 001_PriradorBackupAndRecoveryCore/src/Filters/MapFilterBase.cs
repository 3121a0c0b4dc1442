namespace Prirador.BackupAndRecovery.Core.Filters
{
    using System;

    /// <summary>
    /// Common selector fields used to pick a site or list by id, title or server-relative URL.
    /// </summary>
    public class MapFilterBase
    {
        /// <summary>
        /// Gets or sets Id
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid ID { get; set; }
        /// <summary>
        /// Gets or sets Title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets Server Relative URL
        /// </summary>
        /// <value>
        /// The server relative URL.
        /// </value>
        public virtual string ServerRelativeUrl { get; set; }
    }
}
