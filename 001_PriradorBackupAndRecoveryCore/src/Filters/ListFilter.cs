/*
 * Extends the inherited ID, title and URL filter with a parent web Guid.
 */
namespace Prirador.BackupAndRecovery.Core.Filters
{
    using System;
    
    public class ListFilter : MapFilterBase
    {
        public Guid ParentWebID { get; set; }
    }
}
