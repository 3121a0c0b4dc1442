using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Prirador.BackupAndRecovery.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for Web class
    /// </summary>
    public static class WebExtensions
    {
        /// <summary>
        /// Check if Field name exists
        /// </summary>
        /// <param name="web">The web where field searching will be done</param>
        /// <param name="fieldName">The name of the field. [Required]</param>
        /// <param name="searchInSiteHierarchy">Should search in site hierarchy for available fields. By default performs search only within the current web</param>
        /// <returns>True if field with given name exists, False otherwise</returns>
        public static bool FieldExistsByName(this Web web, string fieldName, bool searchInSiteHierarchy = false)
        {
            // Empty names are also reported as ArgumentNullException.
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException("fieldName");
            }

            // AvailableFields also includes fields inherited from parent webs. Fields covers only
            // this web.
            FieldCollection fields = searchInSiteHierarchy ? web.AvailableFields : web.Fields;

            // Matches on InternalName, not the display title, and loads only the matching fields.
            var result = web.Context.LoadQuery(fields.Where(item => item.InternalName == fieldName));
            // ExecuteQueryRetry is the OfficeDevPnP.Core retrying form of ExecuteQuery.
            web.Context.ExecuteQueryRetry();

            return result.FirstOrDefault() != null;
        }
    }
}
