/*
 * Lists the outcomes of resolving a sender, covering not found, three accepted cases and two
 * rejected ones.
 */
namespace Model.Logic
{
    public enum SenderResolutionReason
    {
        NotFound,
        OwnConfiguredMailbox,
        MatchedConfiguredSecureMailbox,
        AcceptedInternalDomain,
        RejectedOwnMailboxDomainNotInternal,
        Rejected
    }
}
