/*
 * Declares a source that returns a read-only list of candidate recipients.
 */
using System.Collections.Generic;

namespace Model
{
    public interface IRecipientSuggestionSource
    {
        IReadOnlyList<MailRecipient> GetCandidates();
    }
}
