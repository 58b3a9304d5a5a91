/*
 * Backs a WPF form that builds the header of a Digital Post message: sender contact point,
 * recipients, reply routing, case ID, SMS notification text and main document. Selecting a sender
 * mailbox rebuilds the sender and reply contact point lists from the data access organisations.
 * Recipients are checked through the lookup service and collected in an accepted list. Reading
 * NgDpMessageHeaderInfo writes the current choices into the shared header object and returns it.
 * Most setters raise PropertyChanged for the values derived from them, some through the
 * dispatcher, and the last chosen sender contact point id is kept in a cache file between
 * sessions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Dk.Digst.Digital.Post.Memolib.Model;
using Model;
using Model.NgDP;
using Model.NgDP.Dto;
using Newtonsoft.Json;
using Serilog;

namespace ValidationForm
{
    /// <summary>
    /// Many computed properties here have no backing field, so each setter that affects them raises
    /// their names explicitly; renaming such a property means renaming it in those string literals
    /// as well.
    /// </summary>
    public class NgDpViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies organisations, feature flags and configured values; assigned only in the
        /// constructor and read throughout.
        /// </summary>
        private IDataAccess _dataAccess;
        /// <summary>
        /// Mail subject, copied into the case ID by NgDpSetSubjectAsCaseId.
        /// </summary>
        private readonly string _subject;
        private readonly ILiveViewInfo _viewInfo;
        private readonly IUiStringProvider _uiStringProvider;
        private readonly IRecipientSearchProvider _searchProvider;
        /// <summary>
        /// Reply flag the form started with, taken from the incoming header or, for a new header,
        /// from the data access default; it is reapplied to NgDpAllowReply each time the sender
        /// mailbox changes.
        /// </summary>
        private bool initializedWithReplyAllowed = false;

        #region NgDpVariables

        private bool _ngDpAllowReply;
        private string _ngDpCvrOrCprNumber, _ngDpContactResult;
        private bool _ngDpDeliverToOwnMailbox;
        private string _ngDpCaseId;
        private bool _ngDpLegalNotification, _ngDpCanChangeRecipient;
        private ContactPointWrapperDto _ngDpSelectedContactPoint;
        private ObservableCollection<ContactPointWrapperDto> _ngDpContactPoints;
        /// <summary>
        /// Header edited in place. It is created with a "#MESSAGEUUID#" placeholder id when none is
        /// passed in, and the same instance is returned by NgDpMessageHeaderInfo.
        /// </summary>
        private NgDpMessageHeaderInfo _messageHeaderInfo;
        private INgDpLookup _ngDpLookup;
        private string _ngDpFilterContactPoint;
        private ObservableCollection<ContactPointWrapperDto> _ngDpAcceptedContactPoints;
        private ContactPointWrapperDto _ngDpSelectedAcceptedContactPoint;
        private ObservableCollection<NgDpContactPointDto> _ngDpSenderContactPoints;
        private string _ngDpFilterSenderContactPoint;
        private NgDpContactPointDto _ngDpSelectedSenderContactPoint;
        private ObservableCollection<NgDpContactPointDto> _ngDpReplyContactPoints;
        private string _ngDpFilterReplyContactPoint;
        private NgDpContactPointDto _ngDpSelectedReplyContactPoint;
        private string _ngDpNotification;
        private ObservableCollection<string> _ngDpGroupCategoryItems;
        private string _ngDpSelectedGroupCategory;
        private string _ngDpSelectedSenderGroupCategory;
        private ObservableCollection<string> _ngDpSenderGroupCategoryItems;
        private string _ngDpSelectedReplyGroupCategory;
        private ObservableCollection<string> _ngDpReplyGroupCategoryItems;
        /// <summary>
        /// Created lazily on the first read of StartNgDpCprCvrListCheckCommand.
        /// </summary>
        private ICommand _startNgDpCprCvrListCheckCommand;
        private SecureMailBox _selectedSender;
        private string _ngDpSelectedMainDocument;

        #endregion

        #region Ctor and Init 

        /// <summary>
        /// The main document list is stored before InitializeNgDp runs, because
        /// NgDpSupportMainDocument and the header restore there both read it.
        /// </summary>
        public NgDpViewModel(IDataAccess dataAccess, string subject, ILiveViewInfo viewInfo,
            INgDpLookup ngDpLookup, NgDpMessageHeaderInfo ngDpMessageHeaderInfo,
            IUiStringProvider uiStringProvider, IRecipientSearchProvider searchProvider, SecureMailBox secureMailBox,
            List<string> mainDocumentList)
        {
            _dataAccess = dataAccess;
            _subject = subject;
            _viewInfo = viewInfo;
            _uiStringProvider = uiStringProvider;
            _searchProvider = searchProvider;
            _ngDpLookup = ngDpLookup;
            _messageHeaderInfo = ngDpMessageHeaderInfo;
            NgDpMainDocumentList = mainDocumentList;
            // Preselects "body.pdf" in any letter case when present, otherwise the first document;
            // a null or empty list leaves no selection. Example: ["Mail body", "BODY.PDF"] selects
            // "BODY.PDF".
            if (NgDpMainDocumentList?.Any() == true)
                NgDpSelectedMainDocument = NgDpMainDocumentList
                                               .FirstOrDefault(d => d.Equals("body.pdf", StringComparison.InvariantCultureIgnoreCase)) ??
                                           NgDpMainDocumentList.First();

            InitializeNgDp(secureMailBox);
        }

        /// <summary>
        /// Takes one of two paths. With no incoming header, a fresh one is made and recipients stay
        /// editable. With a header, its sender, recipients, reply routing, case ID and main
        /// document are restored. Setting SelectedSender runs NgDpMailBoxSelected, which reads
        /// _messageHeaderInfo, so on both paths the header exists before that assignment.
        /// </summary>
        private void InitializeNgDp(SecureMailBox secureMailBox)
        {
            // Starts with empty collections so NgDpAddContact and the command can add to the
            // accepted list before any lookup has run.
            NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
            NgDpAcceptedContactPoints = new ObservableCollection<ContactPointWrapperDto>();

            if (_messageHeaderInfo == null)
            {
                NgDpCanChangeRecipient = true;
                _messageHeaderInfo = new NgDpMessageHeaderInfo
                {
                    MessageHeader = new MessageHeader
                    {
                        messageUUID = "#MESSAGEUUID#",
                        Sender = new Sender(),
                        Recipient = new Recipient()
                    }
                };
                // Set before SelectedSender, because the SelectedSender setter copies this flag
                // into NgDpAllowReply.
                initializedWithReplyAllowed = _dataAccess.NgDpReplyAllowedSet;
                SelectedSender = secureMailBox;
                return;
            }

            // Has the same ordering need as the new-header path: the SelectedSender setter below
            // applies this value.
            initializedWithReplyAllowed = _messageHeaderInfo.MessageHeader.reply;

            // NgDpAllowReply's setter resets this flag to false, so it is derived again from the
            // last reply data entry further down when reply is on.
            NgDpDeliverToOwnMailbox = NgDpCheckDeliverToOwnMailbox(_messageHeaderInfo.MessageHeader);
            NgDpCaseID = NgDpGetCaseID(_messageHeaderInfo.MessageHeader);
            SelectedSender = secureMailBox;

            // Assigned after SelectedSender, because selecting the mailbox and its default sender
            // contact point can replace the accepted list; assigning here keeps the header's
            // recipients. Each recipient is wrapped with its SMS support, looked up against the
            // header's sender ID.
            NgDpAcceptedContactPoints = new ObservableCollection<ContactPointWrapperDto>
                (_messageHeaderInfo.Recipients.Select(r => new ContactPointWrapperDto(
                    r.Recipient.ContactPoint, r.Recipient.ContactPoint?.contactGroup, r.Recipient.recipientID, null,
                    SupportSmsNotification(r.Recipient.recipientID, _messageHeaderInfo.MessageHeader.Sender?.senderID),
                    null)));
            // Restores the header's sender. The entry must have the sender ID as its Cvr and
            // either the header's contact point ID or, when the header has none, be the
            // organisation-level entry whose ContactPointId equals its Cvr. NgDpCanChangeRecipient
            // is still false here, so if the Cvr changes, the setter keeps the restored
            // recipients.
            NgDpSelectedSenderContactPoint = NgDpSenderContactPoints
                ?.FirstOrDefault(n => n.Cvr == _messageHeaderInfo.MessageHeader.Sender?.senderID &&
                                      (n.Item?.ContactPointId == _messageHeaderInfo.MessageHeader.Sender?.ContactPoint?.contactPointID ||
                                       (n.Item?.ContactPointId == n.Cvr &&
                                        _messageHeaderInfo.MessageHeader.Sender?.ContactPoint?.contactPointID == null &&
                                        n.Cvr == _messageHeaderInfo.MessageHeader.Sender?.senderID)));

            // Legal notification is restored only when that option is shown.
            if (NgDpLegalNotificationVisible)
                NgDpLegalNotification = _messageHeaderInfo.MessageHeader.legalNotification;

            // Recipients stay fixed when the header carries two or more reply data entries and can
            // be edited with none or one. Example: a ReplyData array of length 2 leaves
            // NgDpCanChangeRecipient false.
            if (_messageHeaderInfo?.MessageHeader?.ReplyData == null ||
                _messageHeaderInfo.MessageHeader.ReplyData.Length <= 1)
            {
                NgDpCanChangeRecipient = true;
            }

            // The setter also picks a reply contact point matching the sender contact point; the
            // lookup below replaces it with the one recorded in the header when one is found.
            NgDpAllowReply = _messageHeaderInfo.MessageHeader.reply;
            if (NgDpAllowReply)
            {
                // The last reply data entry holds the routing to restore.
                var ng = _messageHeaderInfo?.MessageHeader?.ReplyData?.LastOrDefault();

                if (ng != null)
                {
                    // Delivery to own mailbox counts as on when that entry carries any additional
                    // reply data item.
                    NgDpDeliverToOwnMailbox = ng.AdditionalReplyData != null && ng.AdditionalReplyData.Any();

                    // A null contactPointID in the entry selects the organisation-level reply
                    // contact point, whose ContactPointId equals its Cvr.
                    var ngReplyContactPoint = NgDpReplyContactPoints.FirstOrDefault(c =>
                        c.Cvr == ng.senderID &&
                        ((ng.contactPointID == null && c.Item.ContactPointId == c.Cvr) ||
                         c.Item.ContactPointId == ng.contactPointID));

                    if (ngReplyContactPoint != null)
                        NgDpSelectedReplyContactPoint = ngReplyContactPoint;
                }
            }

            // Chooses in this order: the header's recorded main document (matched ignoring case,
            // with a null name compared as ""), then "body.pdf", then the first document.
            // NgDpSupportMainDocument requires a non-empty list, so First has an element here.
            if (NgDpSupportMainDocument)
            {
                NgDpSelectedMainDocument = NgDpMainDocumentList
                                               .FirstOrDefault(d => d.Equals(_messageHeaderInfo.MainDocumentFile ?? "",
                                                   StringComparison.InvariantCultureIgnoreCase)) ??
                                           NgDpMainDocumentList.FirstOrDefault(d =>
                                               d.Equals("body.pdf", StringComparison.InvariantCultureIgnoreCase)) ??
                                           NgDpMainDocumentList.First();
            }

        }

        /// <summary>
        /// Returns true only when both values are non-blank, the recipient contains ten consecutive
        /// digits, and the lookup returns a contact without InfoOnError that has a
        /// NemSmsSubscription. Each call with such a recipient performs a lookup.
        /// </summary>
        public bool SupportSmsNotification(string recipient, string cvr)
        {
            if (string.IsNullOrWhiteSpace(recipient) || string.IsNullOrWhiteSpace(cvr))
                return false;

            // The pattern is unanchored, so "abc1234567890" matches too. A nine-digit value such
            // as "123456789" does not match and returns false without a lookup.
            var isCpr = Regex.IsMatch(recipient, "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]");
            if (!isCpr)
                return false;

            var lookup = _ngDpLookup.LookupContact(recipient, cvr);

            if (lookup == null || !string.IsNullOrWhiteSpace(lookup.InfoOnError))
                return false;

            return lookup.NemSmsSubscription != null;
        }

        #endregion

        #region Ng Dp General

        /// <summary>
        /// Opens the list check window for the selected mailbox and sender Cvr, and appends the
        /// entries it reports as valid to the accepted recipients. CanExecute always returns true,
        /// so the preconditions are checked inside the action.
        /// </summary>
        public ICommand StartNgDpCprCvrListCheckCommand
        {
            get
            {
                if (_startNgDpCprCvrListCheckCommand == null)
                {
                    _startNgDpCprCvrListCheckCommand = new RelayCommand(
                    (p) =>
                    {
                        // A mailbox and a sender contact point with a Cvr are both required,
                        // because the window is created with the mailbox address and that Cvr. If
                        // either is missing, an info box is shown and nothing changes.
                        if (SelectedSender==null)
                        {
                            // Result waits synchronously for the text from the string provider.
                            MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        if (NgDpSelectedSenderContactPoint?.Cvr == null)
                        {
                            MessageBox.Show(_uiStringProvider.GetString("msg_info_ngdp_sender_contactpoint").Result, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        var window = CprCvrListCheckWindow.CreateInstance(_searchProvider, _ngDpLookup, SelectedSender.MailAddress, NgDpSelectedSenderContactPoint.Cvr);
                        var dialogResult = window.ShowForResult();

                        // A false or null dialog result adds nothing.
                        if (dialogResult.GetValueOrDefault() == true)
                        {
                            // Entries are added to the existing collection, so recipients already
                            // accepted are kept. Display names are not compared here, unlike
                            // NgDpAddContact.
                            foreach (var validAddNgDpUserData in window.ValidNgDpData())
                            {
                                NgDpAcceptedContactPoints.Add(validAddNgDpUserData);
                            }
                        }
                   
                        // Raised even when nothing was added; these values depend on the accepted
                        // list but have no setter of their own.
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpNotificationEnabled"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpContactPointEnabled"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAcceptedContactPointsEnabled"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveAndReturnVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCvrorCprNumberLabel"));
                    }

                    , (p) =>
                    {
                        return true;
                    });
                }
                return _startNgDpCprCvrListCheckCommand;
            }

        }
        /// <summary>
        /// Prefers the contact point id saved by NgDpRememberLatestSenderContactPointId. If that id
        /// is missing or no entry carries it, the first sender contact point is used, or null when
        /// the list is null or empty.
        /// </summary>
        private void NgDpSetDefaultSenderContactPointId()
        {
            var lastSenderContactPoint = NgDpGetLatestSenderContactPointId();
            if (!string.IsNullOrWhiteSpace(lastSenderContactPoint))
            {
                NgDpSelectedSenderContactPoint = NgDpSenderContactPoints
                                                     ?.FirstOrDefault(n => n.Item?.ContactPointId ==
                                                                           lastSenderContactPoint)
                                                 ?? NgDpSenderContactPoints?.FirstOrDefault();
            }
            else
                NgDpSelectedSenderContactPoint = NgDpSenderContactPoints?.FirstOrDefault();
        }

        /// <summary>
        /// Shown only when the feature flag is on and the current mailbox produced at least one
        /// sender contact point.
        /// </summary>
        public bool NgDpVisible
        {
            get
            {
                return _dataAccess.NgDpVisible && NgDpSenderContactPoints?.Any() == true;
            }
        }

        public SecureMailBox SelectedSender
        {
            get { return _selectedSender; }
            set
            {
                // Re-assigning the current mailbox returns early, so the lists and selections are
                // not rebuilt.
                if (_selectedSender == value)
                    return;
                _selectedSender = value;

                // Rebuilds the lists first, so the default sender contact point is chosen from the
                // new mailbox's entries.
                NgDpMailBoxSelected();
                NgDpSetDefaultSenderContactPointId();

                // Restores the initial reply flag; its setter also clears delivery to own mailbox
                // and picks a reply contact point for the new sender.
                NgDpAllowReply = initializedWithReplyAllowed;

                // With a dispatcher, the notifications are queued at Background priority and bound
                // controls update after the current work; when Application.Current is null, they
                // are raised synchronously.
                if (Application.Current?.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedSender"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpVisible"));
                    }));
                    return;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedSender"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpVisible"));
            }
        }

        /// <summary>
        /// Rebuilds the reply and sender contact point lists and their group category lists for the
        /// selected mailbox, then restores or clears the reply selection and resets filters and
        /// selections. When NgDpOrganisations is null it does nothing, and the earlier lists
        /// remain.
        /// </summary>
        private void NgDpMailBoxSelected()
        {
            if (_dataAccess.NgDpOrganisations == null)
                return;

            // Reply contact points come from every organisation, whatever the mailbox. They
            // include group-related entries and are sorted by display name within each
            // organisation, with organisations kept in source order.
            NgDpReplyContactPoints = new ObservableCollection<NgDpContactPointDto>(
                _dataAccess.NgDpOrganisations
                    .SelectMany(o => o.ContactPoints
                        .SelectMany(g => g.ExtractGroupRelatedContactPoints())

                        .Select(c => new NgDpContactPointDto(o.Name, o.Cvr, c))
                        .OrderBy(c => c.DisplayName)));
            // A single blank " " item is put first; because it is whitespace, the filtered getters
            // treat it as no group filter. The names after it are sorted and de-duplicated.
            NgDpReplyGroupCategoryItems = new ObservableCollection<string>(new List<string> { " " }.Concat(
                _dataAccess.NgDpOrganisations.SelectMany(o => o.ContactPoints.SelectMany(g => g.GetAllGroupNames()))
                    .OrderBy(o => o)
                    .Distinct()));

            // Sender contact points are limited to those whose mailbox address equals the selected
            // mailbox's address, ignoring case. With no mailbox selected, the null address matches
            // only contact points that have none.
            NgDpSenderContactPoints = new ObservableCollection<NgDpContactPointDto>
            (_dataAccess.NgDpOrganisations
                .SelectMany(o => o.ContactPoints
                .Where(c => c.SecureMailBoxMailAddress?.ToLower() == SelectedSender?.MailAddress?.ToLower())
                .SelectMany(g => g.ExtractGroupRelatedContactPoints())
                    .Select(c => new NgDpContactPointDto(o.Name, o.Cvr, c))
                    .OrderBy(c => c.DisplayName)));

            // If the mailbox has none and NgDpAllowedViaAllMailboxes is set, the contact points of
            // every organisation are offered instead.
            if (!NgDpSenderContactPoints.Any() && _dataAccess.NgDpAllowedViaAllMailboxes)
            {
                NgDpSenderContactPoints = new ObservableCollection<NgDpContactPointDto>(
                    _dataAccess.NgDpOrganisations
                        .SelectMany(o => o.ContactPoints
                            .SelectMany(g => g.ExtractGroupRelatedContactPoints()).Select(c =>
                                new NgDpContactPointDto(o.Name, o.Cvr, c))
                            .OrderBy(c => c.DisplayName)));
            }

            NgDpSenderGroupCategoryItems = new ObservableCollection<string>(new List<string> { " " }.Concat(
                _dataAccess.NgDpOrganisations.SelectMany(o => o.ContactPoints
                    .Where(c => c.SecureMailBoxMailAddress?.ToLower() == SelectedSender?.MailAddress?.ToLower())
                    .SelectMany(g => g.GetAllGroupNames()))
                    .OrderBy(o => o)
                    .Distinct()));

            // A count of 1 means only the blank item is present, so the mailbox had no group
            // names.
            if (NgDpSenderGroupCategoryItems.Count == 1 && _dataAccess.NgDpAllowedViaAllMailboxes)
            {
                NgDpSenderGroupCategoryItems = new ObservableCollection<string>(new List<string> { " " }.Concat(
                    _dataAccess.NgDpOrganisations.SelectMany(o => o.ContactPoints
                            .SelectMany(g => g.GetAllGroupNames()))
                            .OrderBy(o => o)
                            .Distinct()));
            }

            // An entry tagged with the "#MESSAGEUUID#" placeholder restores the reply contact
            // point, using the same match rule as the sender restore in InitializeNgDp; without
            // such an entry, the reply selection is cleared.
            var replyData = _messageHeaderInfo.MessageHeader.ReplyData
                ?.FirstOrDefault(r => r.messageUUID == "#MESSAGEUUID#");
            if (replyData != null)
            {
                NgDpSelectedReplyContactPoint = NgDpReplyContactPoints
                    ?.FirstOrDefault(n => n.Cvr == replyData.senderID &&
                                          (n.Item?.ContactPointId == replyData.contactPointID ||
                                           (n.Item?.ContactPointId == n.Cvr && replyData.contactPointID == null &&
                                            n.Cvr == replyData.senderID)));
            }
            else
                NgDpSelectedReplyContactPoint = null;

            NgDpSelectedAcceptedContactPoint = null;

            // Recipients are reset only when they may be edited, so a header's fixed recipients
            // survive a mailbox change.
            if (NgDpCanChangeRecipient)
                NgDpAcceptedContactPoints = new ObservableCollection<ContactPointWrapperDto>();

            NgDpFilterSenderContactPoint = null;
            // Selects the blank first item, so no group filter carries over from the previous
            // mailbox.
            NgDpSelectedSenderGroupCategory = NgDpSenderGroupCategoryItems.FirstOrDefault();
            NgDpSelectedReplyGroupCategory = NgDpReplyGroupCategoryItems.FirstOrDefault();

            // Picks the default sender contact point; a Cvr different from the previous one clears
            // the lookup results through the setter.
            NgDpSetDefaultSenderContactPointId();
        }

        /// <summary>
        /// True while no recipient has been accepted.
        /// </summary>
        public bool SaveAndReturnVisible
        {
            get
            {
                return NgDpAcceptedContactPoints == null || !NgDpAcceptedContactPoints.Any();
            }
        }

        #endregion

        #region Specific To MitDK .NG DP ONLY
        public List<string> NgDpMainDocumentList { get; set; }

        /// <summary>
        /// Changing the document also changes the text and visibility of the mail-body info, so
        /// both are notified.
        /// </summary>
        public string NgDpSelectedMainDocument
        {
            get => _ngDpSelectedMainDocument;
            set
            {
                _ngDpSelectedMainDocument = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedMainDocument"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpMailBodyNotUsedInfo"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpMailBodyInfoVisible"));
            }
        }

        public bool NgdpReplyToOwnMailboxVisible => !_dataAccess.NgdpHideReplyToOwnMailbox;
        public bool NgdpCaseIdVisible => !_dataAccess.NgdpHideCaseId;
        public bool NgdpSmsNotificationVisible => !_dataAccess.NgdpHideSmsNotification;
        /// <summary>
        /// Requires both the data access flag and a non-empty document list.
        /// </summary>
        public bool NgDpSupportMainDocument =>
            (_dataAccess.NgDpMitDkAndEboksMainDocumentSupported && ((NgDpMainDocumentList?.Any()) == true));

        /// <summary>
        /// The text quotes the selected document name, for example 'body.pdf'.
        /// </summary>
        public string NgDpMailBodyNotUsedInfo => $"'Mail body' bortfalder da '{NgDpSelectedMainDocument}' er valgt.";
        /// <summary>
        /// The literal "Mail body" entry counts as using the mail body, so the info is hidden for
        /// it.
        /// </summary>
        public bool NgDpMailBodyInfoVisible => NgDpSupportMainDocument && NgDpSelectedMainDocument != "Mail body";
        #endregion

        #region PublicVisibilityCheck 
        public ObservableCollection<string> NgDpGroupCategoryItems
        {
            get { return _ngDpGroupCategoryItems; }
            set
            {
                _ngDpGroupCategoryItems = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpGroupCategoryItems"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpGroupCategoryVisible"));
            }
        }

        public string NgDpSelectedGroupCategory
        {
            get { return _ngDpSelectedGroupCategory; }
            set
            {
                _ngDpSelectedGroupCategory = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedGroupCategory"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredContactPoints"));
            }
        }

        /// <summary>
        /// More than one item is needed, because a lookup that finds groups always puts the blank
        /// entry first.
        /// </summary>
        public bool NgDpGroupCategoryVisible
        {
            get { return NgDpGroupCategoryItems != null && NgDpGroupCategoryItems.Count > 1; }
        }

        public ObservableCollection<ContactPointWrapperDto> NgDpContactPoints
        {
            get
            {
                return _ngDpContactPoints;
            }
            private set
            {
                _ngDpContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpContactPointEnabled"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAcceptedContactPointsEnabled"));
            }
        }

        public string NgDpFilterContactPoint
        {
            get { return _ngDpFilterContactPoint; }
            set
            {
                _ngDpFilterContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilterContactPoint"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredContactPoints"));
            }
        }
        /// <summary>
        /// With no text filter and no group, the underlying collection itself is returned;
        /// otherwise a new collection is built, so changes to a filtered result do not reach
        /// NgDpContactPoints. Matching is a case-insensitive substring test on DisplayName and on
        /// ContactGroup, with null treated as "". Example: filter "roll" keeps "Payroll" but not
        /// "Pension".
        /// </summary>
        public ObservableCollection<ContactPointWrapperDto> NgDpFilteredContactPoints
        {
            get
            {
                if (string.IsNullOrWhiteSpace(NgDpFilterContactPoint) && string.IsNullOrWhiteSpace(NgDpSelectedGroupCategory))
                    return NgDpContactPoints;

                return new ObservableCollection<ContactPointWrapperDto>(
                    NgDpContactPoints.Where(
                        c => (string.IsNullOrWhiteSpace(NgDpFilterContactPoint) ||
                             c.DisplayName.ToLower().Contains(NgDpFilterContactPoint.ToLower()))
                             &&
                             (string.IsNullOrWhiteSpace(NgDpSelectedGroupCategory) ||
                              (c.ContactGroup ?? "").ToLower().Contains(NgDpSelectedGroupCategory.ToLower()))
                           ));
            }
        }

        /// <summary>
        /// Notification is deferred in the same way as SelectedSender, but the field is updated at
        /// once, so code reading it immediately sees the new value.
        /// </summary>
        public ContactPointWrapperDto NgDpSelectedContactPoint
        {
            get
            {
                return _ngDpSelectedContactPoint;
            }
            set
            {
                _ngDpSelectedContactPoint = value;

                if (Application.Current?.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() => { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedContactPoint")); }));
                    return;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedContactPoint"));
            }
        }

        public ObservableCollection<NgDpContactPointDto> NgDpSenderContactPoints
        {
            get
            {
                return _ngDpSenderContactPoints;
            }
            private set
            {
                _ngDpSenderContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSenderContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredSenderContactPoints"));
            }
        }

        /// <summary>
        /// Also notifies NgDpSenderContactPoints, so bindings to the unfiltered list refresh as
        /// well.
        /// </summary>
        public string NgDpFilterSenderContactPoint
        {
            get { return _ngDpFilterSenderContactPoint; }
            set
            {
                _ngDpFilterSenderContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilterSenderContactPoint"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSenderContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredSenderContactPoints"));
            }
        }

        /// <summary>
        /// Filters like NgDpFilteredContactPoints, but the group test uses Item.GroupConcatName and
        /// drops entries without one whenever a group is chosen.
        /// </summary>
        public ObservableCollection<NgDpContactPointDto> NgDpFilteredSenderContactPoints
        {
            get
            {
                if (string.IsNullOrWhiteSpace(NgDpFilterSenderContactPoint) && string.IsNullOrWhiteSpace(NgDpSelectedSenderGroupCategory))
                    return NgDpSenderContactPoints;

                return new ObservableCollection<NgDpContactPointDto>(
                    NgDpSenderContactPoints.Where(
                        c => (string.IsNullOrWhiteSpace(NgDpFilterSenderContactPoint) ||
                             c.DisplayName.ToLower().Contains(NgDpFilterSenderContactPoint.ToLower())) 
                             &&
                             (string.IsNullOrWhiteSpace(NgDpSelectedSenderGroupCategory) ||
                              (c.Item?.GroupConcatName != null && c.Item.GroupConcatName.ToLower().Contains(NgDpSelectedSenderGroupCategory.ToLower())))));
            }
        }

        public ObservableCollection<string> NgDpSenderGroupCategoryItems
        {
            get { return _ngDpSenderGroupCategoryItems; }
            set
            {
                _ngDpSenderGroupCategoryItems = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSenderGroupCategoryItems"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSenderGroupCategoryVisible"));
            }
        }

        public string NgDpSelectedSenderGroupCategory
        {
            get { return _ngDpSelectedSenderGroupCategory; }
            set
            {
                _ngDpSelectedSenderGroupCategory = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedSenderGroupCategory"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredSenderContactPoints"));
            }
        }

        public bool NgDpSenderGroupCategoryVisible
        {
            get { return NgDpSenderGroupCategoryItems != null && NgDpSenderGroupCategoryItems.Count > 1; }
        }

        /// <summary>
        /// Choosing an entry with a different Cvr, meaning another organisation, discards lookup
        /// results and the contact selection. Accepted recipients are cleared only when editable or
        /// when the list is null. Moving between entries with the same Cvr keeps all of this.
        /// </summary>
        public NgDpContactPointDto NgDpSelectedSenderContactPoint
        {
            get
            {
                return _ngDpSelectedSenderContactPoint;
            }
            set
            {
                if (_ngDpSelectedSenderContactPoint?.Cvr != value?.Cvr)
                {
                    if (NgDpCanChangeRecipient || NgDpAcceptedContactPoints == null)
                        NgDpAcceptedContactPoints = new ObservableCollection<ContactPointWrapperDto>();

                    NgDpSelectedAcceptedContactPoint = null;
                    NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
                    NgDpContactResult = "";
                    NgDpSelectedContactPoint = null;
                }
                _ngDpSelectedSenderContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedSenderContactPoint"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedSenderContactPointLabel"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpPublicElementsVisible"));
                // The label text depends on whether the sending organisation is public, which can
                // change with the sender.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCvrorCprNumberLabel"));
            }
        }

        public string NgDpSelectedSenderContactPointLabel
        {
            get { return NgDpSelectedSenderContactPoint?.DisplayName; }
        }

        public ObservableCollection<NgDpContactPointDto> NgDpReplyContactPoints
        {
            get
            {
                return _ngDpReplyContactPoints;
            }
            private set
            {
                _ngDpReplyContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpReplyContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredReplyContactPoints"));
            }
        }

        public string NgDpFilterReplyContactPoint
        {
            get { return _ngDpFilterReplyContactPoint; }
            set
            {
                _ngDpFilterReplyContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpReplyContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredReplyContactPoints"));
            }
        }
        /// <summary>
        /// Uses the same filter rules as the sender list.
        /// </summary>
        public ObservableCollection<NgDpContactPointDto> NgDpFilteredReplyContactPoints
        {
            get
            {
                if (string.IsNullOrWhiteSpace(NgDpFilterReplyContactPoint) && string.IsNullOrWhiteSpace(NgDpSelectedReplyGroupCategory))
                    return NgDpReplyContactPoints;

                return new ObservableCollection<NgDpContactPointDto>(
                    NgDpReplyContactPoints.Where(c => (string.IsNullOrWhiteSpace(NgDpFilterReplyContactPoint) ||
                                                       c.DisplayName.ToLower()
                                                           .Contains(NgDpFilterReplyContactPoint.ToLower()))
                                                      &&
                                                      (string.IsNullOrWhiteSpace(NgDpSelectedReplyGroupCategory) ||
                              (c.Item?.GroupConcatName != null && c.Item.GroupConcatName.ToLower().Contains(NgDpSelectedReplyGroupCategory.ToLower())))));
            }
        }

        public NgDpContactPointDto NgDpSelectedReplyContactPoint
        {
            get
            {
                return _ngDpSelectedReplyContactPoint;
            }
            set
            {
                _ngDpSelectedReplyContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedReplyContactPoint"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedReplyContactPointLabel"));
            }
        }

        public ObservableCollection<string> NgDpReplyGroupCategoryItems
        {
            get { return _ngDpReplyGroupCategoryItems; }
            set
            {
                _ngDpReplyGroupCategoryItems = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpReplyGroupCategoryItems"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpReplyGroupCategoryVisible"));
            }
        }

        public string NgDpSelectedReplyGroupCategory
        {
            get { return _ngDpSelectedReplyGroupCategory; }
            set
            {
                _ngDpSelectedReplyGroupCategory = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedReplyGroupCategory"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpFilteredReplyContactPoints"));
            }
        }

        public bool NgDpReplyGroupCategoryVisible
        {
            get { return NgDpReplyGroupCategoryItems != null && NgDpReplyGroupCategoryItems.Count > 1; }
        }

        public string NgDpSelectedReplyContactPointLabel
        {
            get { return NgDpSelectedReplyContactPoint?.DisplayName; }
        }

        /// <summary>
        /// Shows the character count of the notification text against 160; for example, a
        /// 42-character text gives "(42/160)". The length is only displayed, not limited here.
        /// </summary>
        public string NgDpSmsNotificationLabel => string.IsNullOrEmpty(_ngDpNotification) ? "SMS Notifikation (0/160)" : "SMS Notifikation (" + _ngDpNotification.Length + "/160)";

        public string NgDpNotification
        {
            get { return _ngDpNotification; }
            set
            {
                _ngDpNotification = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpNotification"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSmsNotificationLabel"));
            }
        }

        /// <summary>
        /// True when the organisation's IsPrivate is false, or when it is null and the data access
        /// does not mark the company as private; no selected sender gives false. Example: IsPrivate
        /// null and NgDpPrivateCompany null gives true.
        /// </summary>
        public bool NgDpPublicElementsVisible
        {
            get
            {
                var org = NgDpOrganisationBasedOnSelectedContactPoint();

                if (org == null)
                    return false;

                return org.IsPrivate == false || (org.IsPrivate == null && _dataAccess.NgDpPrivateCompany != true);
            }
        }

        /// <summary>
        /// Finds the organisation that owns a contact point with the selected entry's
        /// ContactPointId; returns null when no sender is selected.
        /// </summary>
        private NgDpOrganisation NgDpOrganisationBasedOnSelectedContactPoint()
        {
            var selected = NgDpSelectedSenderContactPoint;
            if (selected == null)
                return null;

            return _dataAccess.NgDpOrganisations.First(o => o.ContactPoints.Any(c => c.ContactPointId == selected.Item.ContactPointId));
        }

        /// <summary>
        /// True when the company is not marked private and at least one accepted recipient supports
        /// notification.
        /// </summary>
        public bool NgDpNotificationEnabled
        {
            get
            {
                if (_dataAccess.NgDpPrivateCompany != true && NgDpAcceptedContactPoints != null)
                    return NgDpAcceptedContactPoints.Any(c => c.SupportsNotificateion);
                return false;
            }
        }


        /// <summary>
        /// Outside code changes this list through Add and Remove on the instance, which does not
        /// raise the derived values, so those callers notify them by hand.
        /// </summary>
        public ObservableCollection<ContactPointWrapperDto> NgDpAcceptedContactPoints
        {
            get
            {
                return _ngDpAcceptedContactPoints;
            }
            private set
            {
                _ngDpAcceptedContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAcceptedContactPoints"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveAndReturnVisible"));
            }
        }

        public ContactPointWrapperDto NgDpSelectedAcceptedContactPoint
        {
            get
            {
                return _ngDpSelectedAcceptedContactPoint;
            }
            set
            {
                _ngDpSelectedAcceptedContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpSelectedAcceptedContactPoint"));
            }
        }

        public bool NgDpCanChangeRecipient
        {
            get
            {
                return _ngDpCanChangeRecipient;
            }
            set
            {
                _ngDpCanChangeRecipient = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCanChangeRecipient"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpContactPointEnabled"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAcceptedContactPointsEnabled"));
            }
        }

        /// <summary>
        /// Enabled only when recipients are editable and a lookup has produced contact points.
        /// </summary>
        public bool NgDpContactPointEnabled
        {
            get
            {
                if (NgDpCanChangeRecipient)
                    if (NgDpContactPoints != null)
                        return NgDpContactPoints.Any();

                return false;
            }
        }

        /// <summary>
        /// Enabled only when recipients are editable and at least one has been accepted.
        /// </summary>
        public bool NgDpAcceptedContactPointsEnabled
        {
            get
            {
                if (NgDpCanChangeRecipient)
                    if (NgDpAcceptedContactPoints != null)
                        return NgDpAcceptedContactPoints.Any();

                return false;
            }
        }

        public bool NgDpLegalNotificationVisible
        {
            get { return _dataAccess.NgDpLegalNotificationVisible; }
        }

        public bool NgDpMoveSubjectToCaseIdButtonVisible
        {
            get { return _dataAccess.NgDpMoveSubjectToCaseIdButtonVisible; }
        }

        public string NgDpContactResult
        {
            get
            {
                return _ngDpContactResult;
            }
            set
            {
                _ngDpContactResult = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpContactResult"));
            }
        }

        public string NgDpCaseID
        {
            get
            {
                return _ngDpCaseId;
            }
            set
            {
                _ngDpCaseId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCaseID"));
            }
        }

        /// <summary>
        /// A private organisation, or no selected sender, gives "CVR eller navn"; a public one
        /// gives the label that also includes CPR.
        /// </summary>
        public string NgDpCvrorCprNumberLabel
        {
            get
            {
                var isPublic = SendingOrganisationSelectedIsPublic();

                return isPublic == false ? "CVR eller navn" : "CVR, CPR eller navn";
            }
        }

        /// <summary>
        /// Uses the same rule as NgDpPublicElementsVisible.
        /// </summary>
        private bool SendingOrganisationSelectedIsPublic()
        {
            var org = NgDpOrganisationBasedOnSelectedContactPoint();
            if (org == null)
                return false;

            return org.IsPrivate == false || (org.IsPrivate == null && _dataAccess.NgDpPrivateCompany != true);
        }

        /// <summary>
        /// Normalised on set: " 123456-7890 " becomes "1234567890".
        /// </summary>
        public string NgDpCvrOrCprNumber
        {
            get
            {
                return _ngDpCvrOrCprNumber;
            }
            set
            {
                _ngDpCvrOrCprNumber = value?.Trim().Replace("-", "");

                // Any length other than ten turns legal notification off; a ten-character value
                // leaves it as it was.
                if (_ngDpCvrOrCprNumber == null || _ngDpCvrOrCprNumber.Length != 10)
                    NgDpLegalNotification = false;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCvrOrCprNumber"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpLegalNotificationEnabled"));
            }
        }

        /// <summary>
        /// Every assignment resets delivery to own mailbox, even when reply stays on.
        /// </summary>
        public bool NgDpAllowReply
        {
            get
            {
                return _ngDpAllowReply;
            }
            set
            {
                _ngDpAllowReply = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAllowReply"));

                NgDpDeliverToOwnMailbox = false;

                if (NgDpAllowReply)
                {
                    // The default reply contact point is the reply entry with the same
                    // ContactPointId as the sender contact point, or null when none matches.
                    NgDpSelectedReplyContactPoint =
                        NgDpReplyContactPoints?.FirstOrDefault(c =>
                            c.Item.ContactPointId == NgDpSelectedSenderContactPoint?.Item?.ContactPointId);
                }
                else
                    NgDpSelectedReplyContactPoint = null;
            }
        }

        public bool NgDpDeliverToOwnMailbox
        {
            get
            {
                return _ngDpDeliverToOwnMailbox;
            }
            set
            {
                _ngDpDeliverToOwnMailbox = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpDeliverToOwnMailbox"));
            }
        }

        public bool NgDpLegalNotification
        {
            get
            {
                return _ngDpLegalNotification;
            }
            set
            {
                _ngDpLegalNotification = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpLegalNotification"));
            }
        }

        /// <summary>
        /// Returns null until a sender contact point is selected, at least one recipient is
        /// accepted and, when reply is on, a reply contact point is chosen. Otherwise it writes the
        /// form state into the shared header and returns that same object, so each read changes the
        /// header.
        /// </summary>
        public NgDpMessageHeaderInfo NgDpMessageHeaderInfo
        {
            get
            {
                if (NgDpSelectedSenderContactPoint == null ||
                    (NgDpAllowReply && NgDpSelectedReplyContactPoint == null) ||
                    NgDpAcceptedContactPoints.Count == 0)
                {
                    return null;
                }

                _messageHeaderInfo.MessageHeader.legalNotification = NgDpLegalNotification;

                _messageHeaderInfo.MessageHeader.Sender.senderID = NgDpSelectedSenderContactPoint.Cvr;
                // A contact point is written only when ContactPointId is non-blank and differs
                // from the Cvr, ignoring case; the organisation-level entry, whose id is the Cvr,
                // is sent without one.
                _messageHeaderInfo.MessageHeader.Sender.ContactPoint =
                    (!string.IsNullOrWhiteSpace(NgDpSelectedSenderContactPoint.Item.ContactPointId) &&
                     NgDpSelectedSenderContactPoint.Cvr.ToLower() !=
                     NgDpSelectedSenderContactPoint.Item.ContactPointId?.ToLower())
                        ? new ContactPoint
                        {
                            contactPointID = NgDpSelectedSenderContactPoint.Item.ContactPointId,
                            label = NgDpSelectedSenderContactPoint.Item.Name,
                            contactGroup = NgDpSelectedSenderContactPoint.Item.GroupConcatName
                        } : null;
                _messageHeaderInfo.MessageHeader.Sender.idType = "CVR";
                // Falls back to the organisation name when the contact point has no name.
                _messageHeaderInfo.MessageHeader.Sender.label = NgDpSelectedSenderContactPoint.Item.Name ?? NgDpSelectedSenderContactPoint.OrgName;

                // Recipients are rebuilt only when editable; fixed recipients from an incoming
                // header stay as loaded.
                if (NgDpCanChangeRecipient)
                {
                    // Each read gives every recipient a new GUID as MessageUuid. A ten-character
                    // Id is sent as CPR with no label; any other length is sent as CVR, labelled
                    // with the contact point label or the Id. Notification text goes only to
                    // recipients that support it, and only when non-blank.
                    _messageHeaderInfo.Recipients = NgDpAcceptedContactPoints.Select(n => new NgDpRecipient
                    {
                        MessageUuid = Guid.NewGuid().ToString(),
                        Recipient = new Recipient
                        {
                            ContactPoint = n.Item,
                            idType = n.Id.Length == 10 ? "CPR" : "CVR",
                            label = n.Id.Length == 10 ? null : n.Item?.label ?? n.Id,
                            recipientID = n.Id
                        },
                        Notification = (n.SupportsNotificateion && !string.IsNullOrWhiteSpace(NgDpNotification))
                            ? NgDpNotification
                            : null
                    }).ToList();
                }

                // For a new header the message id is the placeholder itself, so later reads find the
                // entry tagged below and do not add another.
                var replyData = _messageHeaderInfo.MessageHeader.ReplyData
                    ?.FirstOrDefault(r => r.messageUUID == _messageHeaderInfo.MessageHeader.messageUUID);
                // With no matching entry, a new one is appended by copying into a new array, since
                // arrays cannot grow.
                if (replyData == null)
                {
                    replyData = new ReplyData();
                    if (_messageHeaderInfo.MessageHeader.ReplyData == null)
                    {
                        _messageHeaderInfo.MessageHeader.ReplyData = new[]
                        {
                            replyData
                        };
                    }
                    else
                    {
                        var replyDataList = new List<ReplyData>();
                        replyDataList.AddRange(_messageHeaderInfo.MessageHeader.ReplyData);
                        replyDataList.Add(replyData);
                        _messageHeaderInfo.MessageHeader.ReplyData = replyDataList.ToArray();
                    }
                }

                // The entry is tagged with the placeholder that NgDpMailBoxSelected searches for
                // when restoring the reply contact point.
                replyData.messageUUID = "#MESSAGEUUID#";
                _messageHeaderInfo.MessageHeader.reply = NgDpAllowReply;
                if (NgDpAllowReply)
                {
                    // The routing mirrors the sender rule: contactPointID is null for the
                    // organisation-level reply entry.
                    replyData.senderID = NgDpSelectedSenderContactPoint.Cvr;
                    replyData.caseID = NgDpCaseID;
                    replyData.contactPointID = (!string.IsNullOrWhiteSpace(NgDpSelectedReplyContactPoint.Item?.ContactPointId) &&
                         NgDpSelectedReplyContactPoint.Cvr.ToLower() != NgDpSelectedReplyContactPoint.Item?.ContactPointId?.ToLower())
                            ? NgDpSelectedReplyContactPoint.Item.ContactPointId
                            : null;

                    // Own-mailbox delivery is written as one additional reply data item labelled
                    // "DPGLINKID" carrying the configured own mailbox value;
                    // NgDpCheckDeliverToOwnMailbox looks for that label.
                    if (NgDpDeliverToOwnMailbox)
                    {
                        replyData.AdditionalReplyData = new[]
                        {
                                        new AdditionalReplyData
                                        {
                                            label = "DPGLINKID",
                                            value = _dataAccess.OwnConfiguredMailbox
                                        }
                                    };
                    }
                    else
                    {
                        replyData.AdditionalReplyData = null;
                    }
                }
                else
                {
                    // With reply off, the routing fields are cleared, but the case ID is still
                    // written.
                    replyData.contactPointID = null;
                    replyData.comment = null;
                    replyData.senderID = null;
                    replyData.AdditionalReplyData = null;
                    replyData.caseID = NgDpCaseID;
                    replyData.generatingSystemID = null;
                }

                // Uses the data access flag alone, not NgDpSupportMainDocument; a blank selection
                // is stored as null.
                _messageHeaderInfo.MainDocumentFile = _dataAccess.NgDpMitDkAndEboksMainDocumentSupported
                    ? (string.IsNullOrWhiteSpace(NgDpSelectedMainDocument) ? null : NgDpSelectedMainDocument)
                    : null;

                return _messageHeaderInfo;
            }
        }

        /// <summary>
        /// Checks the entered number with the lookup service and fills NgDpContactPoints with what
        /// can be accepted: one entry for a CPR, or the organisation plus its active contact points
        /// for a CVR. Results and errors are reported through NgDpContactResult; a blank number
        /// only resets the state.
        /// </summary>
        public void NgDpCheckContact()
        {
            var isPublic = SendingOrganisationSelectedIsPublic();

            var title = isPublic ? "CPR/CVR" : "CVR";

            try
            {
                NgDpContactResult = "";
                // The group filter from a previous CVR lookup is cleared before the new check.
                NgDpGroupCategoryItems = new ObservableCollection<string>();
                NgDpSelectedGroupCategory = null;

                var selectedOrganisation = NgDpOrganisationBasedOnSelectedContactPoint();

                if (selectedOrganisation == null)
                {
                    NgDpContactResult = $"Der først vælges en afsender!";
                    return;
                }

                // The sender Cvr is passed to the lookups only when the organisation's IsPrivate
                // has a value; otherwise null is sent.
                var senderCvr = selectedOrganisation.IsPrivate.HasValue ? selectedOrganisation.Cvr : null;

                if (!string.IsNullOrWhiteSpace(NgDpCvrOrCprNumber))
                {
                    var orgName = string.Empty;

                    // Both patterns are unanchored, and the CPR test wins. "1234567890" matches
                    // both and is treated as CPR, while "12345678" matches only the eight-digit
                    // pattern and is treated as CVR.
                    var isCpr = Regex.IsMatch(NgDpCvrOrCprNumber, "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]");
                    var isCvr = Regex.IsMatch(NgDpCvrOrCprNumber, "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]");

                    // Text without either digit run is treated as a name to search for when CVR
                    // search is available; otherwise the user is asked for a valid number.
                    if (!isCpr && !isCvr)
                    {
                        if (_dataAccess.CvrSearchAvailable)
                        {
                            var searchCvrWindow =
                                CvrSearchWindow.CreateInstance(_ngDpLookup, NgDpCvrOrCprNumber, senderCvr, _viewInfo);

                            var searchResult = searchCvrWindow.ShowForResult();

                            // A cancelled or failed search ends the check with a message.
                            if (searchResult != true)
                            {
                                NgDpContactResult = "Det blev ikke valgt/fundet en organisation";
                                return;
                            }

                            // The chosen organisation's CvrNumber replaces the input through the
                            // normalising setter and forces the CVR branch.
                            NgDpCvrOrCprNumber = searchCvrWindow.GetSelectedItem().CvrNumber;
                            isCvr = true;
                        }
                        else
                        {
                            NgDpContactResult = $"Indtast et gyldigt {title} nummer";
                            return;
                        }
                    }

                    if (isCpr)
                    {
                        var lookupCprInDigitalPost =
                            _ngDpLookup
                                .LookupContact(NgDpCvrOrCprNumber, senderCvr);

                        // A missing or failed lookup empties the contact point list, so no entry
                        // from an earlier check can be accepted.
                        if (lookupCprInDigitalPost == null)
                        {
                            NgDpContactResult = $"{NgDpCvrOrCprNumber} kunne ikke findes i Digital Post";
                            NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(lookupCprInDigitalPost.InfoOnError))
                        {
                            Log.Warning("NgDP - LookupContact resulted in error: " + lookupCprInDigitalPost.InfoOnError);
                            NgDpContactResult = $"{NgDpCvrOrCprNumber} kunne ikke håndteres i Digital Post";
                            NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
                            return;
                        }

                        // Only a registration status of "REGISTERED", ignoring case, is accepted.
                        // A missing subscription or any other status logs the whole lookup as JSON
                        // and shows a translated reason.
                        if (lookupCprInDigitalPost.MailboxSubscription == null ||
                            !"REGISTERED".Equals(lookupCprInDigitalPost.MailboxSubscription.PublicRegistrationStatus,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            Log.Error($"Failed to lookup {NgDpCvrOrCprNumber}: " +
                                      JsonConvert.SerializeObject(lookupCprInDigitalPost, Formatting.Indented));
                            NgDpContactResult = TranslateNgDpContactResult(lookupCprInDigitalPost);
                            NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
                            return;
                        }

                        // The single entry carries SMS support and, when the lookup returns a
                        // different non-blank CprNumber, that number as well.
                        NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>(new[]
                        {
                            new ContactPointWrapperDto(null, null, NgDpCvrOrCprNumber, null,
                                lookupCprInDigitalPost.NemSmsSubscription!=null,
                                (!string.IsNullOrWhiteSpace(lookupCprInDigitalPost.CprNumber) && lookupCprInDigitalPost.CprNumber != NgDpCvrOrCprNumber) ? lookupCprInDigitalPost.CprNumber : null)
                        });

                        NgDpContactResult = ("Check af " + NgDpCvrOrCprNumber + " OK");
                    }
                    else if (isCvr)
                    {
                        var lookupOrganisationinDigitalPost = _ngDpLookup.LookupOrganisation(NgDpCvrOrCprNumber, senderCvr);

                        if (lookupOrganisationinDigitalPost == null)
                        {
                            NgDpContactResult = $"{NgDpCvrOrCprNumber} kunne ikke findes i Digital Post";
                            NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
                            return;
                        }

                        if (!string.IsNullOrWhiteSpace(lookupOrganisationinDigitalPost.InfoOnError))
                        {
                            Log.Warning("NgDP Cvr lookup failed " + lookupOrganisationinDigitalPost.InfoOnError);
                            NgDpContactResult = $"{NgDpCvrOrCprNumber} kunne ikke håndteres af Digital Post";
                            NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>();
                            return;
                        }

                        // Groups start with the blank item, like the sender and reply group lists.
                        var groups = new List<string> { " " };
                        groups.AddRange(lookupOrganisationinDigitalPost.OrganisationContactPoints
                            .SelectMany(c => c.VisibleGroups()).OrderBy(k => k).Distinct());

                        orgName = lookupOrganisationinDigitalPost.Name;

                        var contactPoints = new List<ContactPointWrapperDto>();
                        // No ContactPoint to return Message to sender organisation
                        contactPoints.Add(new ContactPointWrapperDto(null, null, NgDpCvrOrCprNumber, orgName, false, null));

                        // Contact points with a null Active flag count as active; only an explicit
                        // false skips them. Each one is stored with its id as text, its name and
                        // its group path.
                        foreach (var csp in lookupOrganisationinDigitalPost.OrganisationContactPoints
                            .SelectMany(c => c.ExtractGroupRelatedContactPoints()))
                        {
                            if (csp.Active != false)
                                contactPoints.Add(new ContactPointWrapperDto(
                                    new ContactPoint
                                    {
                                        contactPointID = csp.Id.ToString(),
                                        label = csp.Name,
                                        contactGroup = csp.GroupConcatName
                                    }, csp.GroupConcatName, NgDpCvrOrCprNumber, orgName, false, null));
                        }

                        NgDpGroupCategoryItems = new ObservableCollection<string>(groups);

                        // Sorted by display name, so the organisation entry is not necessarily
                        // first.
                        NgDpContactPoints = new ObservableCollection<ContactPointWrapperDto>(contactPoints
                            .OrderBy(c => c.DisplayName));

                        NgDpContactResult = ("Check af " + NgDpCvrOrCprNumber + " OK - " + orgName);
                    }

                    // Selects the first sorted entry so it can be accepted directly; this is
                    // reached only after a successful CPR or CVR lookup.
                    NgDpSelectedContactPoint = NgDpContactPoints.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the search window or the lookups, is logged
                // and reported; lists changed before the failure are left as they are.
                Log.Error(e, "Failed to check Contact");
                NgDpContactResult = $"Check af {title} nummer fejlede!";
            }
        }

        /// <summary>
        /// "EXEMPT", ignoring case, gets its own message; any other status is shown in parentheses;
        /// no status gives a generic failure text.
        /// </summary>
        private string TranslateNgDpContactResult(Contact contact)
        {
            if (!string.IsNullOrWhiteSpace(contact?.MailboxSubscription?.PublicRegistrationStatus))
            {
                if (contact.MailboxSubscription.PublicRegistrationStatus.Equals("EXEMPT",
                        StringComparison.InvariantCultureIgnoreCase))
                    return $"{NgDpCvrOrCprNumber} er undtaget fra Digital Post";
                return
                    $"Check af {NgDpCvrOrCprNumber} fejlede ({contact.MailboxSubscription.PublicRegistrationStatus})";
            }

            return $"Check af {NgDpCvrOrCprNumber} fejlede";
        }

        /// <summary>
        /// Reads the case ID from the reply data entry whose messageUUID equals the header's;
        /// returns null when there is no header, no reply data or no match.
        /// </summary>
        private string NgDpGetCaseID(MessageHeader header)
        {
            if (header == null) return null;
            if (header.ReplyData == null) return null;

            var replyData = header.ReplyData.FirstOrDefault(r => r.messageUUID == header.messageUUID);
            return replyData?.caseID;
        }
        /// <summary>
        /// True when that same entry has an additional item labelled "DPGLINKID", as written by
        /// NgDpMessageHeaderInfo.
        /// </summary>
        private bool NgDpCheckDeliverToOwnMailbox(MessageHeader header)
        {
            if (header == null) return false;
            if (header.ReplyData == null) return false;

            var replyData = header.ReplyData.FirstOrDefault(r => r.messageUUID == header.messageUUID);

            var deliverToOwnMailbox = replyData?.AdditionalReplyData?.FirstOrDefault(d => d.label == "DPGLINKID");

            return (deliverToOwnMailbox != null);
        }

        /// <summary>
        /// Accepts the selected lookup entry unless one with the same DisplayName is already
        /// accepted, in which case nothing happens. The added entry becomes the selected accepted
        /// one, and the text filter is cleared.
        /// </summary>
        public void NgDpAddContact()
        {
            if (NgDpAcceptedContactPoints.All(c => c.DisplayName != NgDpSelectedContactPoint.DisplayName))
            {
                NgDpAcceptedContactPoints.Add(NgDpSelectedContactPoint);
                NgDpSelectedAcceptedContactPoint = NgDpSelectedContactPoint;
                NgDpFilterContactPoint = null;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveAndReturnVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpPublicElementsVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpNotificationEnabled"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAcceptedContactPointsEnabled"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCvrorCprNumberLabel"));
            }

        }

        /// <summary>
        /// After removal, the last remaining entry is selected, or null when none is left; the SMS
        /// text is cleared once the list is empty.
        /// </summary>
        public void NgDpRemoveContact()
        {
            NgDpAcceptedContactPoints.Remove(NgDpSelectedAcceptedContactPoint);
            NgDpSelectedAcceptedContactPoint = NgDpAcceptedContactPoints.LastOrDefault();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveAndReturnVisible"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpPublicElementsVisible"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpNotificationEnabled"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpAcceptedContactPointsEnabled"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpCvrorCprNumberLabel"));

            if (NgDpAcceptedContactPoints.Count == 0)
                NgDpNotification = "";
        }

        /// <summary>
        /// Saves the selected sender contact point id as UTF-8 text in the cache folder, where
        /// NgDpSetDefaultSenderContactPointId reads it back when a mailbox is selected. Failures
        /// are only logged.
        /// </summary>
        public void NgDpRememberLatestSenderContactPointId()
        {
            try
            {
                if (NgDpSelectedSenderContactPoint?.Item?.ContactPointId != null)
                    File.WriteAllText(Path.Combine(GetCachePath(), "LastNgDpContactPoint.txt"),
                        NgDpSelectedSenderContactPoint?.Item?.ContactPointId, Encoding.UTF8);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to persist Last NgDp contact point");
            }
        }

        /// <summary>
        /// Returns the file's whole content, or null when the file is absent or reading fails.
        /// </summary>
        public string NgDpGetLatestSenderContactPointId()
        {
            try
            {
                var lastNgDpContactPointFile = Path.Combine(GetCachePath(), "LastNgDpContactPoint.txt");

                if (File.Exists(lastNgDpContactPointFile))
                {
                    return File.ReadAllText(lastNgDpContactPointFile, Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to restore Last NgDp contact point");
            }
            return null;
        }

        /// <summary>
        /// Copies the mail subject into the case ID, which its setter then notifies.
        /// </summary>
        public void NgDpSetSubjectAsCaseId()
        {
            NgDpCaseID = _subject;
        }
        #endregion

        /// <summary>
        /// Raised from setters, the command and the add and remove methods; some notifications are
        /// posted through the dispatcher.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region PrivateMethods

        /// <summary>
        /// Returns a folder under the user's local application data, creating it if needed. A
        /// creation error is logged and the path is still returned, so the callers' own try blocks
        /// handle any later file errors.
        /// </summary>
        private string GetCachePath()
        {
            var cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Calvevel\\IxnebexAddIn\\Cache");

            if (!Directory.Exists(cachePath))
            {
                try
                {
                    Directory.CreateDirectory(cachePath);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to create cache folder: " + cachePath);
                }

            }

            return cachePath;
        }
        #endregion
    }

}
