namespace Prirador.BackupAndRecovery.Core.MetaData
{
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// One site user as backed up; restore matches users by login.
    /// </summary>
    public class UsersData
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }

        public UsersData()
        {
        }

        public UsersData(User user)
        {
            this.Id = user.Id;
            this.LoginName = user.LoginName;
            this.Title = user.Title;
            this.Email = user.Email;
        }
    }
}
