/*
 * Declares the validation form's shared enums and service contracts: dialog outcomes, recipient
 * kinds, progress and retrieval states, and interfaces for address suggestions, live view
 * adjustment and pushing recipients to Outlook.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ValidationForm
{
    public enum DialogResult
    {
        OK = 0,
        Cancel = 1,
        SaveAndReturn = 2,
    }

    public interface IAddressSuggestionProvider
    {
        bool SuggestionsEnabled { get; }
        Task<IReadOnlyList<AddressSuggestion>> GetSuggestionsAsync(string query, CancellationToken ct);
    }

    public interface ILiveViewInfo
    {
        ViewInfo GetLiveViewInfo();
        void AdjustView();
        void AdjustTabs();
    }

    public interface IOutlookRecipientSync
    {
        /// <summary>
        /// Each tuple carries an address string, its To/Cc/Bcc kind and its MailInfo.
        /// </summary>
        void SyncRecipients(IReadOnlyList<Tuple<string, MailAddressType, MailInfo>> recipients);
    }

    public enum MailAddressType
    {
        /// <summary>
        /// Numbering starts at 1, so default(MailAddressType) is 0 and matches no named member.
        /// </summary>
        To = 1,
        Cc = 2,
        Bcc = 3,
    }

    public enum ProgressStatus
    {
        InProgress = 0,
        DoneSucessfully = 1,
        None = 2,
    }

    public enum RetrievalStatus
    {
        NotStarted = 0,
        Loading = 1,
        Error = 2,
        DoneValid = 3,
        DoneNotValid = 4,
    }
}
