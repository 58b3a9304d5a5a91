/*
 * Carries one recipient row from MapRecipients to the page. Enum values are sent as names, and Id
 * is the "channel-index" form that ResolveRecipient reads back.
 */
namespace ValidationForm.ModernUi
{
    public sealed class RecipientDto
    {
        public string Id { get; set; }
        public string Channel { get; set; }
        public string Address { get; set; }
        public string AddressType { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public bool ExternalApprovedChecked { get; set; }
        public bool ExternalApprovedCheckedVisible { get; set; }
        public bool ShowWarningOnTls { get; set; }
    }
}
