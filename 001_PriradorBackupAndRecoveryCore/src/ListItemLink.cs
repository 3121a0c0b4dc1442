/*
 * Pairs a list item's source list and ID with its target list and ID, keeping the source DataRow
 * alongside.
 */
namespace Prirador.BackupAndRecovery.Core
{
    using System;
    using System.Data;

	internal class ListItemLink
    {
		public Guid SourceListId
		{
			get;
			set;
		}
		public Guid TargetListId
		{
			get;
			set;
		}
		public int SourceItemId
		{
			get;
			set;
		}
		public int TargetItemId
		{
			get;
			set;
		}
		public DataRow SourceRow
		{
			get;
			set;
		}
	}
}
