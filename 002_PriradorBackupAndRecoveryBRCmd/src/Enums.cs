/*
 * Choices of which operation runs and how to authenticate.
 */
namespace Prirador.BackupAndRecovery.BRCmd
{
    public enum OperationType
    {
        Backup,
        Recovery
    }

    public enum AuthMode
    {
        NTLM,
        OFFICE365
    }
}
