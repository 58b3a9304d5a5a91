/*
 * Holds one sender entry in BuildState's Senders list.
 */
namespace ValidationForm.ModernUi
{
    public sealed class SecureMailboxDto
    {
        public string MailAddress { get; set; }
        public string Name { get; set; }
        public bool OwnMailBox { get; set; }
    }
}
