/*
 * Declares the single data-access surface the model works against. It covers the connection check,
 * safe senders, mail info, the address book and CPR/CVR checks, contact and organisation lookups
 * for both NgDp and Mitdk, and a large set of configuration flags. Lookups come in matching
 * synchronous and Task-returning pairs. Get-only flags are fixed for consumers of this interface,
 * while settable members let callers change state that other members may read.
 */
using System.Collections.Generic;
using Model.NgDP;
using System.Threading.Tasks;
using System;
using System.Threading;
using Model.Mitdk;

namespace Model
{
    public interface IDataAccess
    {
        /// <summary>
        /// Nothing in the interface makes callers invoke this before other members;
        /// IntializationDone is a separate flag.
        /// </summary>
        void Initialize();
        Task<IEnumerable<SecureMailBox>> GetSafeSenders();
        Task<MailInfo> GetMailInfo(string mailaddress, string senderMailAddress);
        /// <summary>
        /// Same shape as IRecipientSearchProvider.DoSearch: a key in, a sequence of MailRecipient
        /// out.
        /// </summary>
        Task<IEnumerable<MailRecipient>> DoAddressbookSearch(string key);
        Task<DateTime> CheckConnection();

        /// <summary>
        /// Each NgDp lookup has a Mitdk twin with the same parameters, differing only in the
        /// Model.NgDP or Model.Mitdk result type; orgCvr is passed alongside the number being
        /// looked up.
        /// </summary>
        Task<Contact> LookupContactAsync(string cvrOrCpr, string orgCvr);
        Task<MitdkContact> MitdkLookupContactAsync(string cvrOrCpr, string orgCvr);

        /// <summary>
        /// Blocking counterparts of the async lookups above, with identical parameters.
        /// </summary>
        Contact LookupContact(string cvrOrCpr, string orgCvr);
        MitdkContact MitdkLookupContact(string cvrOrCpr, string orgCvr);

        Task<LookupOrganisation> LookupOrganisationAsync(string cvr, string orgCvr);
        Task<MitdkLookupOrganisation> MitdkLookupOrganisationAsync(string cvr, string orgCvr);

        LookupOrganisation LookupOrganisation(string cvr, string orgCvr);
        MitdkLookupOrganisation MitdkLookupOrganisation(string cvr, string orgCvr);

        List<NgDpOrganisation> NgDpOrganisations { get; set; }
        List<MitdkOrganisation> MitdkOrganisations { get; set; }

        bool SensitivityLabelContentBitsEncryptionIsApplied { get;set; }
        bool? NgDpPrivateCompany { get; set; }

        bool WarnSendingNgDpToInternalRecipients { get; set; }
        bool WarnSendingMitdkToInternalRecipients { get; set; }

        string ExtraHeader { get; set; }
        string MailInProgress { get; set; }

        string OwnConfiguredMailbox { get; set; }
        string AcceptedMailboxNotConfigured { get; set; }
        string SendAsMailBox { get; }
        bool AlwaysSelectSender { get; }
        bool DefaultSelectedMailboxIsOwnMailbox { get; }
        string DefaultSelectedMailbox { get; }
        bool VerboseLogging { get; }
        bool EboksVisible { get; }
        bool AddressbookVisible { get; }
        bool CprCvrListCheckButtonVisible { get; }

        bool IncludeOwnMailboxAsSender { get; }
        bool OwnMailboxOnlyAsSender { get; }
        bool ItemSendEventActive { get; }
        string ItemSendDiagnosticStage { get; }

        bool UpdateSenderWhenReturnToMailIsClicked { get; }
        bool MinimalGui { get; }
        /// <summary>
        /// Typed as TimeSpan despite the InMillisec suffix, so callers read the delay through
        /// TimeSpan members rather than as a raw count.
        /// </summary>
        TimeSpan MinimalGuiSuccessIndicationDelayInMillisec { get; }
        bool RequestEboksSignatureVisible { get; }

        bool ToggleButtonFeatureEnabled { get; }
        bool ToggleButtonFeatureSecureActiveIsDefaultValue { get; }
        bool ToggleButtonFeatureLockButtonToDefaultValue { get; }
        bool ToggleButtonFeatureChangeToDefaultValueAfterMailProcess { get; }
        /// <summary>
        /// The only settable toggle-button member; the surrounding get-only members are the fixed
        /// rules and defaults around it.
        /// </summary>
        bool ToggleButtonSecureIsActive { get; set; }
        bool ToggleButtonFeatureWarnIfSecureIsNotActive { get; }

        bool ExtraOpenButtonVisible { get; }

        bool NgDpVisible { get; }
        bool MitdkVisible { get; }

        bool NgDpLegalNotificationVisible { get; }
        bool NgDpMoveSubjectToCaseIdButtonVisible { get; }

        bool NgDpReplyAllowedSet { get; }

        bool MitdkReplyAllowedSet { get; set; }
        bool MitdkMoveSubjectToCaseIdButtonVisible { get; set; }

        bool ExternalRecipientsTlsDisplayInYellow { get; set; }
        bool ExternalRecipientsTlsRemoveAll { get; set; }

        bool NgdpHideReplyToOwnMailbox { get; set; }
        bool NgdpHideCaseId { get; set; }
        bool NgdpHideSmsNotification { get; set; }

        bool MitdkHideReplyToOwnMailbox { get; set; }
        bool MitdkHideCaseId { get; set; }

        /// <summary>
        /// Same signature as IRecipientSearchProvider.CheckCprCvrList, taking the CPR/CVR list
        /// together with the sender's mail address.
        /// </summary>
        Task<List<string>> CheckCprCvrList(List<string> cprCvrList, string senderMailAddress);

        Task<string> SendMailDetails(MailDetailsDto details);

        List<string> InternalDomains { get; set; }

        /// <summary>
        /// Nullable, so it can hold a third state besides true and false.
        /// </summary>
        bool? IntializationDone { get; set; }

        CvrSearchResult LookupOrganisations(string searchString, string orgCvr);

        MitdkCvrSearchResult MitdkLookupOrganisations(string searchString, string orgCvr);

        /// <summary>
        /// Async searches take a CancellationTokenSource rather than a token, so an implementation
        /// holding it can both observe and trigger cancellation.
        /// </summary>
        Task<CvrSearchResult> LookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationTokenSource);

        Task<MitdkCvrSearchResult> MitdkLookupOrganisationsAsync(string searchString, string orgCvr, CancellationTokenSource cancellationTokenSource);

        bool CvrSearchAvailable { get;set; }
        bool ExternalRecipientsRequireApproval { get; }
        bool ExternalRecipientsAllowApprovalOfAll { get; }

        bool NgDpMitDkAndEboksMainDocumentSupported { get; }

        string ExtraInfoAsAttachmentFileName { get; }

        string IxnebexVersion { get; }

        /// <summary>
        /// Two integer defaults for the Mitdk signature due date; the boolean two lines down can
        /// switch the hours-of-day part off in favour of end of day.
        /// </summary>
        int MitdkSignatureDueDateDefaultAddDays { get; }
        int MitdkSignatureDueDateDefaultHoursOfDay { get; }
        bool MitDkSignatureEnabled { get; }

        bool MitdkSignatureDisableDueDateHoursOfDayAndUseEndOfDay { get; }

        bool NgDpAllowedViaAllMailboxes { get; }

        bool SenderSelectionIsDisabledInAddIn { get; }

        string AddInUiTheme { get; }
        bool RecipientTypeaheadEnabled { get; }
    }
}
