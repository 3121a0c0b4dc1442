namespace Prirador.BackupAndRecovery.Core
{
    using System;
    using System.Data;

	internal class ListItemLink
    {
		public Guid ItemGuid
		{
			get;
			set;
		}
		public Guid ParentGuid
		{
			get;
			set;
		}
		public int ItemId
		{
			get;
			set;
		}
		public int ParentId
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
