/*
 * Holds the state behind a form that sets up a digital-post message: who sends it, which
 * recipients get it, whether a reply is allowed and where replies go, a case ID, an SMS notice,
 * and an optional signature flow with a due date. The constructor sets the document and due-date
 * defaults, then InitializeMitdk either starts a new header or loads an existing one. Changing the
 * sender mailbox rebuilds the sender and reply contact-point lists and resets the recipients that
 * depend on them. Reading MitdkMessageHeaderInfo writes every choice back into the one shared
 * header object. Every setter raises PropertyChanged for its own name and for the computed
 * properties that depend on it.
 */
using Dk.Digst.Digital.Post.Memolib.Model;
using Model;
using Model.Mitdk;
using Model.Mitdk.Dto;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace ValidationForm
{
    /// <summary>
    /// Every computed property here, such as the Visible and Enabled flags, depends on other
    /// properties, so each setter names those dependents in its own PropertyChanged calls. Any new
    /// dependency must be added to the setters it reads, or the view will show stale values.
    /// </summary>
    public class MitdkViewModel : INotifyPropertyChanged
    {
        private IDataAccess _dataAccess;
        private readonly string _subject;
        private readonly ILiveViewInfo _viewInfo;
        private readonly IUiStringProvider _uiStringProvider;
        private readonly IRecipientSearchProvider _searchProvider;
        /// <summary>
        /// The reply flag that the SelectedSender setter copies into MitdkAllowReply each time the
        /// sender changes. For a new header it comes from settings; for a loaded header it comes
        /// from that header's reply value.
        /// </summary>
        private bool initializedWithReplyAllowed;
        private bool _mitdkAllowReply;
        private string _mitdkCvrOrCprNumber;
        private string _mitdkContactResult;
        private bool _mitdkDeliverToOwnMailbox;
        private string _mitdkCaseId;
        private ObservableCollection<MitdkContactPointWrapperDto> _mitdkContactPoints;
        /// <summary>
        /// One header object is shared across the whole lifetime of the view model.
        /// MitdkMailBoxSelected reads its ReplyData, and the MitdkMessageHeaderInfo getter rewrites
        /// it in place and returns this same instance.
        /// </summary>
        private MitdkMessageHeaderInfo _messageHeaderInfo;
        private IMitdkLookup _mitdkLookup;
        private string _mitdkFilterContactPoint;
        private ICommand _startMitdkCprCvrListCheckCommand;
        private ObservableCollection<MitdkContactPointWrapperDto> _mitdkAcceptedContactPoints;
        private MitdkContactPointWrapperDto _mitdkSelectedAcceptedContactPoint;
        private ObservableCollection<MitdkContactPointDto> _mitdkSenderContactPoints;
        private ObservableCollection<MitdkContactPointDto> _mitdkReplyContactPoints;
        private string _mitdkFilterSenderContactPoint;
        private string _mitdkFilterReplyContactPoint;
        private MitdkContactPointDto _mitdkSelectedSenderContactPoint;
        private MitdkContactPointDto _mitdkSelectedReplyContactPoint;
        private string _mitdkNotification;
        private ObservableCollection<string> _mitdkGroupCategoryItems;
        private string _mitdkSelectedGroupCategory;
        private SecureMailBox _selectedSender;
        private bool _mitdkSignatureFlow;
        private bool _mitdkRequireSignOrder;
        private string _mitdkSelectedDocument;
        private DateTime _mitdkSignatureDueDate;
        private string _mitdkSelectedHourOfDay;
        /// <summary>
        /// mainDocumentList is enumerated by ToList, so it must not be null. Its order decides the
        /// fallback document.
        /// </summary>
        public MitdkViewModel(IDataAccess dataAccess, string subject, ILiveViewInfo viewInfo, IMitdkLookup mitdkLookup, MitdkMessageHeaderInfo mitdkMessageHeaderInfo, IUiStringProvider uiStringProvider, IRecipientSearchProvider searchProvider, SecureMailBox secureMailBox, List<string> mainDocumentList)
        {
            this._dataAccess = dataAccess;
            this._subject = subject;
            this._viewInfo = viewInfo;
            _uiStringProvider = uiStringProvider;
            _searchProvider = searchProvider;
            _mitdkLookup = mitdkLookup;
            _messageHeaderInfo = mitdkMessageHeaderInfo;
            // A copy is taken here, so later changes to the caller's list are not seen.
            MitdkDocumentList = mainDocumentList.ToList();
            // At this point MitdkSignatureFlow is still false, so only the data-access flag and a
            // non-empty list can enable this. Because that property needs at least one entry,
            // First below always has an element to return.
            if (MitdkSupportSelectedDocument)
            {
                // Document preference order: a file named body.pdf, then the entry "Mail body",
                // then the first entry. All matches ignore case.
                MitdkSelectedDocument = MitdkDocumentList.FirstOrDefault(d => d.Equals("body.pdf", StringComparison.InvariantCultureIgnoreCase))
                    ?? MitdkDocumentList.FirstOrDefault(d => d.Equals("Mail body", StringComparison.InvariantCultureIgnoreCase))
                    ?? MitdkDocumentList.First();
            }

            // The due-date defaults are set before InitializeMitdk runs, so a loaded header's
            // signature info overwrites them. The hour is stored as the plain number text, for
            // example "8", which matches an entry of MitdkHourOfDay on a normal day.
            MitdkSignatureDueDate = DateTime.Today.AddDays(dataAccess.MitdkSignatureDueDateDefaultAddDays);
            MitdkSelectedHourOfDay = dataAccess.MitdkSignatureDueDateDefaultHoursOfDay.ToString();

            InitializeMitdk(secureMailBox);
        }

        /// <summary>
        /// Resets both recipient collections first so that later code never sees them null. What
        /// follows depends on whether a header was passed in. The order of steps matters because
        /// several setters reset other state as they run.
        /// </summary>
        private void InitializeMitdk(SecureMailBox secureMailBox)
        {
            MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
            MitdkAcceptedContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
            // New-message path. The fresh header gets the tag as its messageUUID, so the getter's
            // reply-data lookup later finds the entry it creates. initializedWithReplyAllowed and
            // _messageHeaderInfo must both be set before SelectedSender: that setter copies the
            // flag into MitdkAllowReply, and MitdkMailBoxSelected reads MessageHeader.ReplyData.
            if (_messageHeaderInfo == null)
            {
                MitdkCanChangeRecipient = true;
                _messageHeaderInfo = new MitdkMessageHeaderInfo
                {
                    MessageHeader = new MessageHeader
                    {
                        messageUUID = MitdkUtility.MessageUuidTag, Sender = new Sender(), Recipient = new Recipient()
                    }
                };
                initializedWithReplyAllowed = _dataAccess.MitdkReplyAllowedSet;
                SelectedSender = secureMailBox;
                return;
            }

            // Case ID and own-mailbox delivery are read from the reply-data entry whose
            // messageUUID matches the header. The SelectedSender and MitdkAllowReply setters below
            // clear MitdkDeliverToOwnMailbox again, which is why it is restored further down.
            MitdkDeliverToOwnMailbox = MitdkCheckDeliverToOwnMailbox(_messageHeaderInfo.MessageHeader);
            MitdkCaseID = MitdkGetCaseID(_messageHeaderInfo.MessageHeader);

            // Setting the sender builds the sender and reply lists that the selection below
            // searches. It also picks a default sender contact point, which the next statement
            // replaces.
            SelectedSender = secureMailBox;
            // Matches on the header's sender CVR and on its contact point ID. When the header has
            // no contact point ID, it takes the organisation-level entry, whose ContactPointId
            // equals its CVR. If nothing matches, the selection becomes null.
            MitdkSelectedSenderContactPoint = MitdkSenderContactPoints?.FirstOrDefault(n =>
                n.Cvr == _messageHeaderInfo.MessageHeader.Sender?.senderID
                && (n.Item?.ContactPointId == _messageHeaderInfo.MessageHeader.Sender?.ContactPoint?.contactPointID || (
                                                                                                                          n.Item?.ContactPointId ==
                                                                                                                          n.Cvr
                                                                                                                          && _messageHeaderInfo
                                                                                                                              .MessageHeader
                                                                                                                              .Sender?.ContactPoint
                                                                                                                              ?.contactPointID == null &&
                                                                                                                          n.Cvr == _messageHeaderInfo
                                                                                                                              .MessageHeader.Sender?.senderID)));

            // Recipients are loaded only after the sender is selected. The sender setter can
            // replace MitdkAcceptedContactPoints, and doing this first would throw the loaded list
            // away. Each entry runs an SMS lookup through SupportSmsNotification.
            MitdkAcceptedContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>(_messageHeaderInfo.Recipients.Select(r =>
                new MitdkContactPointWrapperDto(r.Recipient.ContactPoint, r.Recipient.ContactPoint?.contactGroup, r.Recipient.recipientID, null,
                    SupportSmsNotification(
                        r.Recipient.recipientID,
                        _messageHeaderInfo.MessageHeader.Sender?.senderID), null)));
            initializedWithReplyAllowed = _messageHeaderInfo.MessageHeader.reply;

            if (_messageHeaderInfo.SignatureInfo != null)
            {
                // Setting the flag first makes MitdkSupportSelectedDocument true. The document
                // choice then prefers the stored follow-document file, then "Mail body", then the
                // first entry. It becomes null when the list is empty.
                MitdkSignatureFlow = true;
                MitdkSelectedDocument = MitdkDocumentList.FirstOrDefault(d => d.Equals(_messageHeaderInfo.SignatureInfo.SignaturFollowDocumentFile ?? "", StringComparison.InvariantCultureIgnoreCase))
                    ?? MitdkDocumentList.FirstOrDefault(d => d.Equals("Mail body", StringComparison.InvariantCultureIgnoreCase)) ?? MitdkDocumentList.FirstOrDefault();
                MitdkRequireSignOrder = _messageHeaderInfo.SignatureInfo.RequireSignOrder;

                if (_messageHeaderInfo.SignatureInfo.DueDateTime.HasValue)
                {
                    // Loading takes the local date, minus one day in end-of-day mode. This mirrors
                    // the end-of-day save, which stores the day after the chosen date, so that
                    // value shows the chosen date again.
                    var mitdkSignatureDueDateTime = _messageHeaderInfo.SignatureInfo.DueDateTime.Value.ToLocalTime().Date.AddDays(MitdkShowHourOfDay ? 0 : -1);
                    // The date must be set before the hour lookup below, because MitdkHourOfDay
                    // builds its list from this field.
                    MitdkSignatureDueDate = mitdkSignatureDueDateTime;
                    if (MitdkShowHourOfDay)
                    {
                        // The UTC due time minus the UTC instant of that day's local midnight
                        // gives the hour index. Example: a due time of 14:00 local on a 24-hour
                        // day gives 14, and entry 14 is "14". This is the inverse of the save
                        // step, which adds the index as hours to local midnight in UTC.
                        var hoursOfDay = _messageHeaderInfo.SignatureInfo.DueDateTime.Value.Subtract(_messageHeaderInfo.SignatureInfo.DueDateTime.Value.ToLocalTime().Date.ToUniversalTime()).Hours;
                        MitdkSelectedHourOfDay = MitdkHourOfDay[hoursOfDay];
                    }
                }
            }
            else if (MitdkSupportSelectedDocument)
            {
                // Without a signature flow, the stored main document is preferred, then body.pdf,
                // then the first entry. The enclosing check makes sure the list is not empty.
                MitdkSelectedDocument = MitdkDocumentList.FirstOrDefault(d => d.Equals(_messageHeaderInfo.MainDocumentFile ?? "", StringComparison.InvariantCultureIgnoreCase))
                    ?? MitdkDocumentList.FirstOrDefault(d => d.Equals("body.pdf", StringComparison.InvariantCultureIgnoreCase)) ?? MitdkDocumentList.First();
            }

            // Recipients stay editable when the header has at most one reply-data entry, or when
            // it carries signature info. Otherwise the loaded recipient list is locked and the
            // getter does not rebuild it.
            if (_messageHeaderInfo?.MessageHeader?.ReplyData == null || _messageHeaderInfo.MessageHeader.ReplyData.Length <= 1 ||
                _messageHeaderInfo.SignatureInfo != null)
            {
                MitdkCanChangeRecipient = true;
            }

            MitdkAllowReply = _messageHeaderInfo.MessageHeader.reply;
            if (MitdkAllowReply)
            {
                // For a loaded reply, the last reply-data entry supplies the reply contact point
                // and the own-mailbox flag.
                var replyData = _messageHeaderInfo?.MessageHeader?.ReplyData?.LastOrDefault();
                if (replyData != null)
                {
                    // Set after MitdkAllowReply because that setter always clears
                    // MitdkDeliverToOwnMailbox. Any non-empty AdditionalReplyData counts as
                    // own-mailbox delivery here.
                    MitdkDeliverToOwnMailbox = replyData.AdditionalReplyData != null && replyData.AdditionalReplyData.Any();

                    // Uses the same matching rule as the sender: the exact contact point ID, or
                    // the organisation-level entry when the stored ID is null. When nothing
                    // matches, the reply contact point keeps whatever the MitdkAllowReply setter
                    // chose.
                    var mitdkSelectedReplyContactPoint = MitdkReplyContactPoints.FirstOrDefault(c =>
                        c.Cvr == replyData.senderID && (
                            (replyData.contactPointID == null && c.Item.ContactPointId == c.Cvr) || c.Item.ContactPointId == replyData.contactPointID));
                    if (mitdkSelectedReplyContactPoint != null)
                    {
                        MitdkSelectedReplyContactPoint = mitdkSelectedReplyContactPoint;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without a lookup unless both values are present and the recipient contains
        /// a run of ten digits. Example: an eight-digit recipient returns false at once. Otherwise
        /// it returns true only when the lookup returns a contact that has no error text and has an
        /// SMS subscription object.
        /// </summary>
        public bool SupportSmsNotification(string recipient, string cvr)
        {
            if (string.IsNullOrWhiteSpace(recipient) || string.IsNullOrWhiteSpace(cvr))
                return false;

            if (!Regex.IsMatch(recipient, "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]"))
                return false;

            var contact = _mitdkLookup.LookupContact(recipient, cvr);
            if (contact == null || !string.IsNullOrWhiteSpace(contact.InfoOnError))
                return false;

            return contact.NemSmsSubscription != null;
        }

        /// <summary>
        /// The command is created on first read and cached, so every binding shares one instance.
        /// It can always execute; the checks happen inside the action instead.
        /// </summary>
        public ICommand StartMitdkCprCvrListCheckCommand
        {
            get
            {
                if (_startMitdkCprCvrListCheckCommand == null)
                {
                    Action<object> action = p =>
                    {
                        // A sender mailbox and a sender contact point with a CVR are both
                        // required, because the list-check window is opened with the sender's mail
                        // address and CVR.
                        if (SelectedSender == null)
                        {
                            MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        if (MitdkSelectedSenderContactPoint?.Cvr == null)
                        {
                            MessageBox.Show(_uiStringProvider.GetString("msg_info_ngdp_sender_contactpoint").Result, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        var mitdkCprCvrListCheckWindow = MitdkCprCvrListCheckWindow.CreateInstance(_searchProvider, _mitdkLookup,
                            SelectedSender.MailAddress,
                            MitdkSelectedSenderContactPoint.Cvr);
                        if (mitdkCprCvrListCheckWindow.ShowForResult() == true)
                        {
                            // Items are added to the existing collection, so the collection setter
                            // does not run. The dependent properties below have to be raised by
                            // hand.
                            foreach (var mitdkData in mitdkCprCvrListCheckWindow.ValidMitdkData())
                            {
                                MitdkAcceptedContactPoints.Add(mitdkData);
                            }
                        }

                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkNotificationEnabled"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkContactPointEnabled"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkAcceptedContactPointsEnabled"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkMoveUpButtonVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkMoveDownButtonVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveAndReturnVisible)));
                    };

                    _startMitdkCprCvrListCheckCommand = new RelayCommand(action, p => true);
                }

                return _startMitdkCprCvrListCheckCommand;
            }
        }
        /// <summary>
        /// Restores the sender contact point saved to the cache file, or uses the first entry when
        /// that ID is missing or unknown. The selection becomes null when the list is null or
        /// empty.
        /// </summary>
        private void MitdkSetDefaultSenderContactPointId()
        {
            var lastSenderContactPoint = MitdkGetLatestSenderContactPointId();
            if (!string.IsNullOrWhiteSpace(lastSenderContactPoint))
            {
                MitdkSelectedSenderContactPoint = MitdkSenderContactPoints?.FirstOrDefault(n =>
                                                      n.Item?.ContactPointId == lastSenderContactPoint)
                                                  ?? MitdkSenderContactPoints?.FirstOrDefault();
            }
            else
            {
                MitdkSelectedSenderContactPoint = MitdkSenderContactPoints?.FirstOrDefault();
            }
        }

        /// <summary>
        /// The section is shown only when settings enable it and the chosen mailbox has at least
        /// one sender contact point.
        /// </summary>
        public bool MitdkVisible => _dataAccess.MitdkVisible && MitdkSenderContactPoints?.Any() == true;

        /// <summary>
        /// Assigning the same reference does nothing, so the lists are not rebuilt and reply
        /// choices are not reset.
        /// </summary>
        public SecureMailBox SelectedSender
        {
            get => _selectedSender;
            set
            {
                if (_selectedSender == value)
                    return;
                _selectedSender = value;
                // Order matters here. The lists are rebuilt first, then a default sender is chosen
                // from them, and then MitdkAllowReply is reset, which picks a reply contact point
                // matching that sender.
                MitdkMailBoxSelected();
                MitdkSetDefaultSenderContactPointId();
                MitdkAllowReply = initializedWithReplyAllowed;
                // When a WPF Application with a dispatcher exists, the notifications are queued at
                // Background priority instead of being raised at once. Otherwise they are raised
                // synchronously.
                if (Application.Current?.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSender)));
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkVisible)));
                        }));
                }
                else
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSender)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkVisible)));
                }
            }
        }

        /// <summary>
        /// When the organisation list is null, nothing is rebuilt and the earlier lists and
        /// selections stay as they were.
        /// </summary>
        private void MitdkMailBoxSelected()
        {
            if (_dataAccess.MitdkOrganisations == null) return;

            // Reply contact points cover every organisation, with each contact point expanded into
            // its group-related entries. Sender contact points keep only the contact points whose
            // secure mailbox address equals the selected sender's address, compared in lower case.
            MitdkReplyContactPoints = new ObservableCollection<MitdkContactPointDto>(_dataAccess.MitdkOrganisations.OrderBy(o => o.Name)
                .SelectMany(o =>
                    o.ContactPoints.SelectMany(c => c.ExtractGroupRelatedContactPoints()).Select(c => new MitdkContactPointDto(o.Name, o.Cvr, c)))
                .OrderBy(o => o.DisplayName));
            MitdkSenderContactPoints = new ObservableCollection<MitdkContactPointDto>(_dataAccess.MitdkOrganisations
                .SelectMany(o =>
                    o.ContactPoints.Where(c => c.SecureMailBoxMailAddress?.ToLower() == SelectedSender?.MailAddress?.ToLower()).SelectMany(g => g.ExtractGroupRelatedContactPoints()).Select(c => new MitdkContactPointDto(o.Name, o.Cvr, c)))
                .OrderBy(c => c.DisplayName));
            // The reply contact point is restored only from the reply-data entry stamped with the
            // tag, which is the one the getter writes. Otherwise it is cleared.
            var replyData = _messageHeaderInfo.MessageHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == MitdkUtility.MessageUuidTag);
            if (replyData != null)
            {
                MitdkSelectedReplyContactPoint = MitdkReplyContactPoints?.FirstOrDefault(n =>
                    n.Cvr == replyData.senderID && (
                        n.Item?.ContactPointId == replyData.contactPointID || (
                            n.Item?.ContactPointId == n.Cvr && replyData.contactPointID == null &&
                            n.Cvr == replyData.senderID)));
            }
            else
            {
                MitdkSelectedReplyContactPoint = null;
            }

            // Recipients are cleared only while they are editable, so a locked loaded recipient
            // list survives a change of mailbox.
            MitdkSelectedAcceptedContactPoint = null;
            if (MitdkCanChangeRecipient)
            {
                MitdkAcceptedContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
            }

            MitdkSetDefaultSenderContactPointId();
        }

        /// <summary>
        /// True while no recipient has been accepted yet. A null collection counts as empty.
        /// </summary>
        public bool SaveAndReturnVisible => MitdkAcceptedContactPoints == null || !MitdkAcceptedContactPoints.Any();

        public bool MitdkReplyToOwnMailboxVisible => !_dataAccess.MitdkHideReplyToOwnMailbox;

        public bool MitdkCaseIdVisible => !_dataAccess.MitdkHideCaseId;

        public List<string> MitdkDocumentList { get; set; }

        public bool MitdkSignatureFlow
        {
            get => _mitdkSignatureFlow;
            set
            {
                _mitdkSignatureFlow = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSignatureFlow)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSupportSelectedDocument)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveUpButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveDownButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMailBodyInfoVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMailBodyNotUsedInfo)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFollowDocumentNotSignedInfo)));
            }
        }

        public bool MitdkMailBodyInfoVisible => MitdkSelectedDocument != "Mail body";

        public bool MitdkRequireSignOrder
        {
            get => _mitdkRequireSignOrder;
            set
            {
                _mitdkRequireSignOrder = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkRequireSignOrder)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveUpButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveDownButtonVisible)));
            }
        }

        /// <summary>
        /// Document selection is offered in a signature flow, or when main-document support is on
        /// in settings, and in either case only if the document list has at least one entry.
        /// </summary>
        public bool MitdkSupportSelectedDocument =>
            (MitdkSignatureFlow == true || _dataAccess.NgDpMitDkAndEboksMainDocumentSupported) &&
            MitdkDocumentList?.Any() == true;

        public bool MitdkSignatureEnabled => _dataAccess.MitDkSignatureEnabled;

        /// <summary>
        /// In end-of-day mode no hour is chosen. The due moment becomes the start of the day after
        /// the chosen date.
        /// </summary>
        public bool MitdkShowHourOfDay => !_dataAccess.MitdkSignatureDisableDueDateHoursOfDayAndUseEndOfDay;

        public string MitdkSelectedDocument
        {
            get => _mitdkSelectedDocument;
            set
            {
                _mitdkSelectedDocument = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedDocument)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMailBodyInfoVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMailBodyNotUsedInfo)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFollowDocumentNotSignedInfo)));
            }
        }

        /// <summary>
        /// The text embeds the selected document name and is raised again whenever the selection or
        /// the signature flow changes.
        /// </summary>
        public string MitdkMailBodyNotUsedInfo => $"'Mail body' bortfalder da '{MitdkSelectedDocument}' er valgt.";

        public string MitdkFollowDocumentNotSignedInfo => $"'{MitdkSelectedDocument}' underskrives ikke.";

        /// <summary>
        /// Both move buttons need an ordered signature flow and a selected recipient. Up needs the
        /// recipient to be below the first place; down, in the next property, needs it to be above
        /// the last.
        /// </summary>
        public bool MitdkMoveUpButtonVisible =>
            MitdkSignatureFlow &&
            MitdkRequireSignOrder &&
            MitdkSelectedAcceptedContactPoint != null &&
            MitdkAcceptedContactPoints.IndexOf(MitdkSelectedAcceptedContactPoint) > 0;

        public bool MitdkMoveDownButtonVisible =>
            MitdkSignatureFlow &&
            MitdkRequireSignOrder &&
            MitdkSelectedAcceptedContactPoint != null &&
            MitdkAcceptedContactPoints.IndexOf(MitdkSelectedAcceptedContactPoint) < (MitdkAcceptedContactPoints.Count - 1);

        /// <summary>
        /// Changing the date also raises MitdkHourOfDay, because the hour list depends on how many
        /// hours that local day has.
        /// </summary>
        public DateTime MitdkSignatureDueDate
        {
            get => _mitdkSignatureDueDate;
            set
            {
                _mitdkSignatureDueDate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSignatureDueDate)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkHourOfDay)));
            }
        }

        /// <summary>
        /// Builds one entry per real hour of the local day by stepping through UTC from local
        /// midnight. On a 23-hour day one local hour is skipped, for example 0, 1, 3. On a 25-hour
        /// day an hour repeats, and the repeat gets a suffix so that both entries stay distinct for
        /// IndexOf.
        /// </summary>
        public List<string> MitdkHourOfDay
        {
            get
            {
                DateTime mitdkSignatureDueDateAtStartOfDay = DateTime.SpecifyKind(_mitdkSignatureDueDate, DateTimeKind.Local).Date;
                List<string> hours = new List<string>();

                int prev = -1;
                for (int i = 0; i < HoursInDay(_mitdkSignatureDueDate); i++)
                {
                    DateTime hour = mitdkSignatureDueDateAtStartOfDay.ToUniversalTime().AddHours(i).ToLocalTime();
                    int hourOfDay = hour.Hour;
                    hours.Add(hourOfDay == prev ? $"{hourOfDay} - 2. gang" : $"{hourOfDay}");

                    prev = hourOfDay;
                }

                return hours;
            }
        }

        /// <summary>
        /// Counts the hours between this local midnight and the next one, both taken in UTC. This
        /// is 24 on most days, and 23 or 25 on days when the local offset changes.
        /// </summary>
        private int HoursInDay(DateTime day) => (int) DateTime.SpecifyKind(day, DateTimeKind.Local).Date
            .AddDays(1).ToUniversalTime()
            .Subtract(DateTime.SpecifyKind(day, DateTimeKind.Local).Date.ToUniversalTime()).TotalHours;

        public string MitdkSelectedHourOfDay
        {
            get => _mitdkSelectedHourOfDay;
            set
            {
                _mitdkSelectedHourOfDay = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedHourOfDay)));
            }
        }

        public ObservableCollection<string> MitdkGroupCategoryItems
        {
            get => _mitdkGroupCategoryItems;
            set
            {
                _mitdkGroupCategoryItems = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkGroupCategoryItems)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkGroupCategoryVisible)));
            }
        }

        /// <summary>
        /// Raising MitdkFilteredContactPoints makes the view re-filter by the new group.
        /// </summary>
        public string MitdkSelectedGroupCategory
        {
            get => _mitdkSelectedGroupCategory;
            set
            {
                _mitdkSelectedGroupCategory = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedGroupCategory)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredContactPoints)));
            }
        }

        /// <summary>
        /// The first item is always the blank entry added in MitdkCheckContact, so a count above
        /// one means at least one real group exists.
        /// </summary>
        public bool MitdkGroupCategoryVisible => MitdkGroupCategoryItems != null && MitdkGroupCategoryItems.Count > 1;

        public ObservableCollection<MitdkContactPointWrapperDto> MitdkContactPoints
        {
            get => _mitdkContactPoints;
            private set
            {
                _mitdkContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkContactPointEnabled)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkAcceptedContactPointsEnabled)));
            }
        }

        public string MitdkFilterContactPoint
        {
            get => _mitdkFilterContactPoint;
            set
            {
                _mitdkFilterContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilterContactPoint)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredContactPoints)));
            }
        }

        /// <summary>
        /// With no text filter and no group, this returns the same collection instance. Otherwise
        /// it returns a new filtered copy. Both filters are case-insensitive substring matches. The
        /// blank group entry counts as whitespace, so choosing it turns the group filter off.
        /// </summary>
        public ObservableCollection<MitdkContactPointWrapperDto> MitdkFilteredContactPoints
        {
            get
            {
                return string.IsNullOrWhiteSpace(MitdkFilterContactPoint) && string.IsNullOrWhiteSpace(MitdkSelectedGroupCategory)
                    ? MitdkContactPoints
                    : new ObservableCollection<MitdkContactPointWrapperDto>(MitdkContactPoints.Where(c =>
                        (string.IsNullOrWhiteSpace(MitdkFilterContactPoint) || c.DisplayName.ToLower().Contains(MitdkFilterContactPoint.ToLower())) &&
                        (string.IsNullOrWhiteSpace(MitdkSelectedGroupCategory) || (c.ContactGroup ?? "").ToLower().Contains(MitdkSelectedGroupCategory.ToLower()))));
            }
        }

        /// <summary>
        /// Moves the selected recipient one place within the live collection, which changes the
        /// signing order. The first place is left alone.
        /// </summary>
        public void MitdkSelectedAcceptedContactPointMoveUp()
        {
            if (MitdkSelectedAcceptedContactPoint != null)
            {
                var index = MitdkAcceptedContactPoints.IndexOf(MitdkSelectedAcceptedContactPoint);
                if (index == 0) return;

                MitdkAcceptedContactPoints.Move(index, index - 1);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveUpButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveDownButtonVisible)));
            }
        }

        /// <summary>
        /// The mirror of the move-up method. The last place is left alone.
        /// </summary>
        public void MitdkSelectedAcceptedContactPointMoveDown()
        {
            if (MitdkSelectedAcceptedContactPoint != null)
            {
                var index = MitdkAcceptedContactPoints.IndexOf(MitdkSelectedAcceptedContactPoint);
                if (index == (MitdkAcceptedContactPoints.Count - 1)) return;

                MitdkAcceptedContactPoints.Move(index, index + 1);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveUpButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveDownButtonVisible)));
            }
        }

        private MitdkContactPointWrapperDto _mitdkSelectedContactPoint;

        /// <summary>
        /// The notification is queued on the dispatcher when one exists, the same pattern as
        /// SelectedSender.
        /// </summary>
        public MitdkContactPointWrapperDto MitdkSelectedContactPoint
        {
            get => _mitdkSelectedContactPoint;
            set
            {
                _mitdkSelectedContactPoint = value;
                if (Application.Current?.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() => { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedContactPoint))); }));
                }
                else
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedContactPoint)));
                }

            }
        }

        public ObservableCollection<MitdkContactPointDto> MitdkSenderContactPoints
        {
            get => _mitdkSenderContactPoints;
            private set
            {
                _mitdkSenderContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSenderContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredSenderContactPoints)));
            }
        }

        /// <summary>
        /// Raises the unfiltered list as well as the filtered one, so both bindings refresh.
        /// </summary>
        public string MitdkFilterSenderContactPoint
        {
            get => _mitdkFilterSenderContactPoint;
            set
            {
                _mitdkFilterSenderContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSenderContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredSenderContactPoints)));
            }
        }

        /// <summary>
        /// Returns the same collection when the filter is blank; otherwise a new list filtered by a
        /// case-insensitive substring of the display name.
        /// </summary>
        public ObservableCollection<MitdkContactPointDto> MitdkFilteredSenderContactPoints
        {
            get
            {
                return string.IsNullOrWhiteSpace(MitdkFilterSenderContactPoint)
                    ? MitdkSenderContactPoints
                    : new ObservableCollection<MitdkContactPointDto>(MitdkSenderContactPoints.Where(c =>
                        c.DisplayName.ToLower().Contains(MitdkFilterSenderContactPoint.ToLower())));
            }
        }

        public MitdkContactPointDto MitdkSelectedSenderContactPoint
        {
            get => _mitdkSelectedSenderContactPoint;
            set
            {
                // Results are reset only when the organisation CVR changes. Switching between two
                // contact points of the same CVR keeps the recipients and the lookup results.
                // Accepted recipients are replaced only while they are editable or still null.
                if (_mitdkSelectedSenderContactPoint?.Cvr != value?.Cvr)
                {
                    if (MitdkCanChangeRecipient || MitdkAcceptedContactPoints == null)
                    {
                        MitdkAcceptedContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
                    }

                    MitdkSelectedAcceptedContactPoint = null;
                    MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
                    MitdkContactResult = "";
                    MitdkSelectedContactPoint = null;
                }

                _mitdkSelectedSenderContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedSenderContactPoint)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedSenderContactPointLabel)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkPublicElementsVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkCvrorCprNumberLabel)));
            }
        }

        public string MitdkSelectedSenderContactPointLabel => MitdkSelectedSenderContactPoint?.DisplayName;

        public ObservableCollection<MitdkContactPointDto> MitdkReplyContactPoints
        {
            get => _mitdkReplyContactPoints;
            private set
            {
                _mitdkReplyContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkReplyContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredReplyContactPoints)));
            }
        }

        /// <summary>
        /// Raises the unfiltered reply list as well as the filtered one.
        /// </summary>
        public string MitdkFilterReplyContactPoint
        {
            get => _mitdkFilterReplyContactPoint;
            set
            {
                _mitdkFilterReplyContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkReplyContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkFilteredReplyContactPoints)));
            }
        }

        public ObservableCollection<MitdkContactPointDto> MitdkFilteredReplyContactPoints
        {
            get
            {
                return string.IsNullOrWhiteSpace(MitdkFilterReplyContactPoint)
                    ? MitdkReplyContactPoints
                    : new ObservableCollection<MitdkContactPointDto>(MitdkReplyContactPoints.Where(c =>
                        c.DisplayName.ToLower().Contains(MitdkFilterReplyContactPoint.ToLower())));
            }
        }

        public MitdkContactPointDto MitdkSelectedReplyContactPoint
        {
            get => _mitdkSelectedReplyContactPoint;
            set
            {
                _mitdkSelectedReplyContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedReplyContactPoint)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedReplyContactPointLabel)));
            }
        }

        public string MitdkSelectedReplyContactPointLabel => MitdkSelectedReplyContactPoint?.DisplayName;

        /// <summary>
        /// Shows the current length against 160. Example: a 12-character text gives "(12/160)", and
        /// null or empty gives 0.
        /// </summary>
        public string MitdkSmsNotificationLabel => !string.IsNullOrEmpty(_mitdkNotification) ? $"SMS Notifikation ({_mitdkNotification.Length}/160)" : "SMS Notifikation (0/160)";

        public string MitdkNotification
        {
            get => _mitdkNotification;
            set
            {
                _mitdkNotification = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkNotification)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSmsNotificationLabel)));
            }
        }

        /// <summary>
        /// First throws when no organisation holds the selected contact point ID. MitdkCheckContact
        /// calls this inside its try block and shows a failure message. Returns null only when no
        /// sender contact point is selected.
        /// </summary>
        private MitdkOrganisation MitdkOrganisationBasedOnSelectedContactPoint()
        {
            var selected = MitdkSelectedSenderContactPoint;
            if (selected == null) return null;

            return _dataAccess.MitdkOrganisations.First(o => o.ContactPoints.Any(c => c.ContactPointId == selected.Item.ContactPointId));
        }

        /// <summary>
        /// Notification input is enabled when at least one accepted recipient supports SMS.
        /// </summary>
        public bool MitdkNotificationEnabled => MitdkAcceptedContactPoints != null && MitdkAcceptedContactPoints.Any(c => c.SupportsNotificateion);

        public ObservableCollection<MitdkContactPointWrapperDto> MitdkAcceptedContactPoints
        {
            get => _mitdkAcceptedContactPoints;
            private set
            {
                _mitdkAcceptedContactPoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkAcceptedContactPoints)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveAndReturnVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveUpButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveDownButtonVisible)));
            }
        }

        public MitdkContactPointWrapperDto MitdkSelectedAcceptedContactPoint
        {
            get => _mitdkSelectedAcceptedContactPoint;
            set
            {
                _mitdkSelectedAcceptedContactPoint = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkSelectedAcceptedContactPoint)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveUpButtonVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkMoveDownButtonVisible)));
            }
        }

        private bool _mitdkCanChangeRecipient;

        /// <summary>
        /// Raises the two Enabled flags because both depend on this value.
        /// </summary>
        public bool MitdkCanChangeRecipient
        {
            get => _mitdkCanChangeRecipient;
            set
            {
                _mitdkCanChangeRecipient = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkCanChangeRecipient)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkContactPointEnabled)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkAcceptedContactPointsEnabled)));
            }
        }

        public bool MitdkContactPointEnabled => MitdkCanChangeRecipient && MitdkContactPoints?.Any() == true;

        public bool MitdkAcceptedContactPointsEnabled => MitdkCanChangeRecipient && MitdkAcceptedContactPoints?.Any() == true;

        public bool MitdkMoveSubjectToCaseIdButtonVisible => _dataAccess.MitdkMoveSubjectToCaseIdButtonVisible;

        public string MitdkContactResult
        {
            get => _mitdkContactResult;
            set
            {
                _mitdkContactResult = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkContactResult)));
            }
        }

        public string MitdkCaseID
        {
            get => _mitdkCaseId;
            set
            {
                _mitdkCaseId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkCaseID)));
            }
        }
        /// <summary>
        /// A fixed label that does not depend on the selection.
        /// </summary>
        public string MitdkCvrorCprNumberLabel => "CVR, CPR eller navn";

        public string MitdkCvrOrCprNumber
        {
            get => _mitdkCvrOrCprNumber;
            set
            {
                // Input is trimmed and then cleared of dashes before it is stored. Example: "
                // 12-34 " is stored as "1234". A null value stays null.
                _mitdkCvrOrCprNumber = value?.Trim().Replace("-", "");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkCvrOrCprNumber)));
            }
        }

        /// <summary>
        /// Every change clears own-mailbox delivery. Turning replies on preselects the reply
        /// contact point whose ID equals the selected sender contact point's ID; turning them off
        /// clears it.
        /// </summary>
        public bool MitdkAllowReply
        {
            get => _mitdkAllowReply;
            set
            {
                _mitdkAllowReply = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkAllowReply)));
                MitdkDeliverToOwnMailbox = false;
                if (MitdkAllowReply)
                {
                    MitdkSelectedReplyContactPoint = MitdkReplyContactPoints?.FirstOrDefault(
                        c => c.Item.ContactPointId == MitdkSelectedSenderContactPoint?.Item?.ContactPointId);
                }
                else
                {
                    MitdkSelectedReplyContactPoint = null;
                }
            }
        }

        public bool MitdkDeliverToOwnMailbox
        {
            get => _mitdkDeliverToOwnMailbox;
            set
            {
                _mitdkDeliverToOwnMailbox = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkDeliverToOwnMailbox)));
            }
        }

        /// <summary>
        /// Returns null until there is a sender, a reply contact point when replies are on, and at
        /// least one recipient. Otherwise it writes the choices into the shared header and returns
        /// it. Each read creates new GUIDs for the recipients (while editable) and for the
        /// signature info.
        /// </summary>
        public MitdkMessageHeaderInfo MitdkMessageHeaderInfo
        {
            get
            {
                if (MitdkSelectedSenderContactPoint == null ||
                    (MitdkAllowReply && MitdkSelectedReplyContactPoint == null) ||
                    MitdkAcceptedContactPoints.Count == 0)
                {
                    return null;
                }

                // The sender contact point is written only when its ID differs from the CVR. The
                // organisation-level entry, whose ID equals the CVR, leaves ContactPoint null.
                _messageHeaderInfo.MessageHeader.Sender.senderID = MitdkSelectedSenderContactPoint.Cvr;
                _messageHeaderInfo.MessageHeader.Sender.ContactPoint =
                    !string.IsNullOrWhiteSpace(MitdkSelectedSenderContactPoint.Item.ContactPointId) &&
                    (MitdkSelectedSenderContactPoint.Cvr.ToLower() != MitdkSelectedSenderContactPoint.Item.ContactPointId?.ToLower())
                        ? new ContactPoint
                        {
                            contactPointID = MitdkSelectedSenderContactPoint.Item.ContactPointId, label = MitdkSelectedSenderContactPoint.Item.Name,
                            contactGroup = MitdkSelectedSenderContactPoint.Item.GroupConcatName
                        }
                        : null;
                _messageHeaderInfo.MessageHeader.Sender.idType = "CVR";
                _messageHeaderInfo.MessageHeader.Sender.label = MitdkSelectedSenderContactPoint.Item.Name ?? MitdkSelectedSenderContactPoint.OrgName;
                // Recipients are rebuilt only while they are editable, so a locked loaded list
                // keeps its stored entries. A ten-character ID is marked CPR and gets no label;
                // any other length is marked CVR. The notification text goes only to recipients
                // that support it.
                if (MitdkCanChangeRecipient)
                {
                    _messageHeaderInfo.Recipients = MitdkAcceptedContactPoints.Select(n => new MitdkRecipient
                    {
                        MessageUuid = Guid.NewGuid().ToString(), Recipient = new Recipient
                        {
                            ContactPoint = n.Item, idType = n.Id.Length == 10 ? "CPR" : "CVR",
                            label = n.Id.Length == 10 ? null : n.Item?.label ?? n.Id,
                            recipientID = n.Id
                        }, Notification = n.SupportsNotificateion && !string.IsNullOrWhiteSpace(MitdkNotification) ? MitdkNotification : null,
                    }).ToList();
                }

                // Looks up the reply-data entry whose messageUUID equals the header's. If none
                // exists, a new entry is appended without touching the others. For a new header
                // both carry the tag, so repeated reads reuse the same entry.
                var replyData = _messageHeaderInfo.MessageHeader.ReplyData?.FirstOrDefault(r => r.messageUUID == _messageHeaderInfo.MessageHeader.messageUUID);
                if (replyData == null)
                {
                    replyData = new ReplyData();
                    if (_messageHeaderInfo.MessageHeader.ReplyData == null)
                    {
                        _messageHeaderInfo.MessageHeader.ReplyData = new[] { replyData };
                    }
                    else
                    {
                        List<ReplyData> list = new List<ReplyData>();
                        list.AddRange(_messageHeaderInfo.MessageHeader.ReplyData);
                        list.Add(replyData);
                        _messageHeaderInfo.MessageHeader.ReplyData = list.ToArray();
                    }
                }

                replyData.messageUUID = MitdkUtility.MessageUuidTag;
                _messageHeaderInfo.MessageHeader.reply = MitdkAllowReply;
                if (MitdkAllowReply)
                {
                    replyData.senderID = MitdkSelectedSenderContactPoint.Cvr;
                    replyData.caseID = MitdkCaseID;
                    // Like the sender, the reply contact point ID is written as null when it is
                    // blank or equals the CVR, which marks the organisation-level entry.
                    replyData.contactPointID =
                        (string.IsNullOrWhiteSpace(MitdkSelectedReplyContactPoint.Item?.ContactPointId) ||
                         MitdkSelectedReplyContactPoint.Cvr.ToLower() == MitdkSelectedReplyContactPoint.Item?.ContactPointId?.ToLower())
                            ? null
                            : MitdkSelectedReplyContactPoint.Item.ContactPointId;
                    // Own-mailbox delivery is stored as one additional entry that holds the
                    // configured mailbox under the tag label. MitdkCheckDeliverToOwnMailbox looks
                    // for that label when a header is loaded.
                    if (MitdkDeliverToOwnMailbox)
                    {
                        replyData.AdditionalReplyData = new[]
                        {
                            new AdditionalReplyData { label = MitdkUtility.MessageReplyLinkIdTag, value = _dataAccess.OwnConfiguredMailbox }
                        };
                    }
                    else
                    {
                        replyData.AdditionalReplyData = null;
                    }
                }
                else
                {
                    // With replies off, the case ID is still kept, and the sender, contact point,
                    // comment and extra data are cleared.
                    replyData.contactPointID = null;
                    replyData.comment = null;
                    replyData.senderID = null;
                    replyData.AdditionalReplyData = null;
                    replyData.caseID = MitdkCaseID;
                    replyData.generatingSystemID = null;
                }

                // A main document is written only when the setting supports it and there is no
                // signature flow. A blank selection is stored as null.
                _messageHeaderInfo.MainDocumentFile = _dataAccess.NgDpMitDkAndEboksMainDocumentSupported && !MitdkSignatureFlow
                    ? string.IsNullOrWhiteSpace(MitdkSelectedDocument) ? null : MitdkSelectedDocument
                    : null;

                if (_mitdkSignatureFlow)
                {
                    var date = _mitdkSignatureDueDate;
                    if (_dataAccess.MitdkSignatureDisableDueDateHoursOfDayAndUseEndOfDay)
                    {
                        // End-of-day mode stores the local midnight after the chosen date,
                        // converted to UTC.
                        date = date.AddDays(1).ToUniversalTime();
                    }
                    else
                    {
                        // The index of the chosen hour text is the number of hours added to local
                        // midnight in UTC. Example: index 3 on a 25-hour day picks the second
                        // occurrence of local hour 2. A selection missing from the current list
                        // gives index -1, which becomes 0, that is midnight.
                        var hourOfDay = MitdkHourOfDay.IndexOf(MitdkSelectedHourOfDay);
                        if (hourOfDay < 0)
                            hourOfDay = 0;
                        date = date.ToUniversalTime().AddHours(hourOfDay);
                    }

                    _messageHeaderInfo.SignatureInfo = new MitdkSignatureInfo
                    {
                        GroupSigningId = Guid.NewGuid().ToString("D"), MessageUuid = Guid.NewGuid().ToString("D"), SignaturFollowDocumentFile = MitdkSelectedDocument,
                        DueDateTime = date,
                        RequireSignOrder = MitdkRequireSignOrder
                    };
                }
                else
                {
                    _messageHeaderInfo.SignatureInfo = null;
                }
                return _messageHeaderInfo;
            }
        }

        /// <summary>
        /// Checks the typed CPR, CVR or name against the lookup service for the selected sender's
        /// organisation. It fills MitdkContactPoints and the group list and writes a status
        /// message. Any exception is logged and turned into a failure message.
        /// </summary>
        public void MitdkCheckContact()
        {
            try
            {
                MitdkContactResult = "";
                MitdkGroupCategoryItems = new ObservableCollection<string>();
                MitdkSelectedGroupCategory = null;

                var mitdkOrganisation = MitdkOrganisationBasedOnSelectedContactPoint();
                if (mitdkOrganisation == null)
                {
                    MitdkContactResult = "Der skal først vælges en afsender!";
                    return;
                }

                var senderCvr = mitdkOrganisation.Cvr;
                // A blank input changes nothing apart from the resets above.
                if (!string.IsNullOrWhiteSpace(MitdkCvrOrCprNumber))
                {
                    string name = string.Empty;
                    // Both patterns match anywhere in the input. A ten-digit input matches both,
                    // and the CPR branch wins because it is tested first.
                    var isCPR = Regex.IsMatch(MitdkCvrOrCprNumber, "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]");
                    var isCVR = Regex.IsMatch(MitdkCvrOrCprNumber, "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]");
                    // Input with no digit run is handled as a name search when that is available.
                    // The chosen organisation's CVR replaces the input through the normalising
                    // setter.
                    if (!isCPR && !isCVR)
                    {
                        if (!_dataAccess.CvrSearchAvailable)
                        {
                            MitdkContactResult = "Indtast et gyldigt CPR/CVR nummer";
                            return;
                        }

                        var cvrSearch = MitdkCvrSearchWindow.CreateInstance(_mitdkLookup, MitdkCvrOrCprNumber, senderCvr, _viewInfo);
                        if (cvrSearch.ShowForResult() != true)
                        {
                            MitdkContactResult = "Det blev ikke valgt/fundet en organisation";
                            return;
                        }

                        MitdkCvrOrCprNumber = cvrSearch.GetSelectedItem().CvrNumber;
                        isCVR = true;
                    }

                    if (isCPR)
                    {
                        var contact = _mitdkLookup.LookupContact(MitdkCvrOrCprNumber, senderCvr);
                        if (contact == null)
                        {
                            MitdkContactResult = $"{MitdkCvrOrCprNumber} kunne ikke findes i mit.dk";
                            MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
                            return;
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(contact.InfoOnError))
                            {
                                Log.Warning($"MitDK - LookupContact resulted in error: {contact.InfoOnError}");
                                MitdkContactResult = $"{MitdkCvrOrCprNumber} kunne ikke håndteres i mit.dk";
                                MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
                                return;
                            }
                            else
                            {
                                // A single recipient entry is built. When the lookup returns a
                                // different CPR number, that number is carried as an extra value
                                // on the entry.
                                MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>
                                {
                                    new MitdkContactPointWrapperDto(null, null, MitdkCvrOrCprNumber, null,
                                        contact.NemSmsSubscription != null,
                                        !string.IsNullOrWhiteSpace(contact.CprNumber) && contact.CprNumber != MitdkCvrOrCprNumber ? contact.CprNumber : null)
                                };
                                MitdkContactResult = $"Check af {MitdkCvrOrCprNumber} OK";
                            }
                        }
                    }
                    else if (isCVR)
                    {
                        var organisation = _mitdkLookup.LookupOrganisation(MitdkCvrOrCprNumber, senderCvr);
                        if (organisation == null)
                        {
                            MitdkContactResult = $"{MitdkCvrOrCprNumber} kunne ikke findes i Mitdk";
                            MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
                            return;
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(organisation.InfoOnError))
                            {
                                Log.Warning($"MitDK - LookupOrganisation resulted in error: {organisation.InfoOnError}");
                                MitdkContactResult = $"{MitdkCvrOrCprNumber} kunne ikke håndteres i Mitdk";
                                MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>();
                                return;
                            }
                            else
                            {
                                // The blank first entry lets the user select no group. The real
                                // groups follow, sorted and without duplicates.
                                List<string> groupCategoryItems = new List<string> { " " };
                                groupCategoryItems.AddRange(
                                    organisation.OrganisationContactPoints.SelectMany(c => c.VisibleGroups())
                                        .OrderBy(k => k)
                                        .Distinct());
                                name = organisation.Name;
                                // The organisation-level entry has no ContactPoint and comes
                                // first, before sorting. Contact points are added unless Active is
                                // explicitly false, so a null Active counts as active.
                                var contactPoints = new List<MitdkContactPointWrapperDto> { new MitdkContactPointWrapperDto(null, null, MitdkCvrOrCprNumber, name, false, null) };
                                foreach (var mitdkLookupOrganisationContactPoint in organisation.OrganisationContactPoints.SelectMany(c => c.ExtractGroupRelatedContactPoints()))
                                {
                                    if (mitdkLookupOrganisationContactPoint.Active != false)
                                    {
                                        contactPoints.Add(new MitdkContactPointWrapperDto(new ContactPoint
                                        {
                                            contactPointID = mitdkLookupOrganisationContactPoint.Id.ToString(), label = mitdkLookupOrganisationContactPoint.Name,
                                            contactGroup = mitdkLookupOrganisationContactPoint.GroupConcatName
                                        }, mitdkLookupOrganisationContactPoint.GroupConcatName, MitdkCvrOrCprNumber, name, false, null));
                                    }
                                }

                                MitdkGroupCategoryItems = new ObservableCollection<string>(groupCategoryItems);
                                MitdkContactPoints = new ObservableCollection<MitdkContactPointWrapperDto>(contactPoints.OrderBy(c => c.DisplayName));
                                MitdkContactResult = $"Check af {MitdkCvrOrCprNumber} OK - {name}";
                            }
                        }
                    }

                    // Preselects the first result, or null when the list is empty.
                    MitdkSelectedContactPoint = MitdkContactPoints.FirstOrDefault();
                }


            }
            catch (Exception x)
            {
                Log.Error(x, "Failed to check Contact");
                MitdkContactResult = $"Check af CPR/CVR nummer fejlede!";
            }
        }

        /// <summary>
        /// A non-empty registration status yields a message, with EXEMPT (ignoring case) given its
        /// own wording. Any other status is shown in the message, and without a status a generic
        /// failure text is returned.
        /// </summary>
        private string TranslateMitdkContactResult(MitdkContact contact)
        {
            if (!string.IsNullOrWhiteSpace(contact?.MailboxSubscription?.PublicRegistrationStatus))
            {
                if (contact.MailboxSubscription.PublicRegistrationStatus.Equals("EXEMPT", StringComparison.InvariantCultureIgnoreCase))
                {
                    return $"{MitdkCvrOrCprNumber} er undtaget fra Digital Post";
                }

                return $"Check af {MitdkCvrOrCprNumber} fejlede ({contact.MailboxSubscription.PublicRegistrationStatus})";
            }

            return $"Check af {MitdkCvrOrCprNumber} fejlede";
        }

        /// <summary>
        /// Reads the case ID from the reply-data entry whose messageUUID matches the header's. The
        /// result is null at any missing level.
        /// </summary>
        private string MitdkGetCaseID(MessageHeader header)
        {
            return header?.ReplyData?.FirstOrDefault(r => r.messageUUID == header.messageUUID)?.caseID;
        }

        /// <summary>
        /// True only when that matching entry holds an additional item labelled with the reply-link
        /// tag.
        /// </summary>
        private bool MitdkCheckDeliverToOwnMailbox(MessageHeader header)
        {
            return header?.ReplyData?.FirstOrDefault(r => r.messageUUID == header.messageUUID)?.AdditionalReplyData?.FirstOrDefault(d => d.label == MitdkUtility.MessageReplyLinkIdTag) != null;
        }

        /// <summary>
        /// Recipients are de-duplicated by display name, so a second entry with the same name is
        /// ignored. It is added to the live collection, so the collection setter does not run and
        /// the dependent flags are raised by hand.
        /// </summary>
        public void MitdkAddContact()
        {
            if (MitdkAcceptedContactPoints.All(c => c.DisplayName != MitdkSelectedContactPoint.DisplayName))
            {
                MitdkAcceptedContactPoints.Add(MitdkSelectedContactPoint);
                MitdkSelectedAcceptedContactPoint = MitdkSelectedContactPoint;
                MitdkFilterContactPoint = null;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveAndReturnVisible)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkPublicElementsVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkNotificationEnabled)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkAcceptedContactPointsEnabled)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkCvrorCprNumberLabel)));
            }
        }

        /// <summary>
        /// After a removal the last remaining recipient is selected, or null when none is left.
        /// Once the list is empty the SMS text is cleared as well.
        /// </summary>
        public void MitdkRemoveContact()
        {
            MitdkAcceptedContactPoints.Remove(MitdkSelectedAcceptedContactPoint);
            MitdkSelectedAcceptedContactPoint = MitdkAcceptedContactPoints.LastOrDefault();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveAndReturnVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkPublicElementsVisible"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkNotificationEnabled)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkAcceptedContactPointsEnabled)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MitdkCvrorCprNumberLabel)));
            if (MitdkAcceptedContactPoints.Count == 0)
            {
                MitdkNotification = "";
            }
        }

        /// <summary>
        /// Saves the selected sender contact point ID as UTF-8 text in the cache folder.
        /// MitdkSetDefaultSenderContactPointId reads it back. Failures are logged and otherwise
        /// ignored.
        /// </summary>
        public void MitdkRememberLatestSenderContactPointId()
        {
            try
            {
                if (MitdkSelectedSenderContactPoint?.Item?.ContactPointId != null)
                {
                    var path = System.IO.Path.Combine(GetCachePath(), "LastMitdkContactPoint.txt");
                    System.IO.File.WriteAllText(path, MitdkSelectedSenderContactPoint?.Item?.ContactPointId, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception x)
            {
                Log.Error(x, "Failed to persist Last Mitdk contact point");
            }
        }

        /// <summary>
        /// Returns the saved ID, or null when the file is missing or cannot be read.
        /// </summary>
        public string MitdkGetLatestSenderContactPointId()
        {
            try
            {
                var path = System.IO.Path.Combine(GetCachePath(), "LastMitdkContactPoint.txt");
                if (System.IO.File.Exists(path))
                {
                    return System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
                }
            }
            catch (Exception x)
            {
                Log.Error(x, "Failed to restore Last Mitdk contact point");
            }

            return null;
        }

        /// <summary>
        /// Copies the subject given to the constructor into the case ID through its notifying
        /// setter.
        /// </summary>
        public void MitdkSetSubjectAsCaseId() => MitdkCaseID = _subject;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns a fixed folder under the user's local application data and creates it when it is
        /// missing. The path is returned even if creation fails, and the file calls that follow
        /// then fail inside their own try blocks.
        /// </summary>
        private string GetCachePath()
        {
            var cachePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel\\IxnebexAddIn\\Cache");
            if (!System.IO.Directory.Exists(cachePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(cachePath);
                }
                catch (Exception x)
                {
                    Log.Error(x, "Failed to create cache folder: " + cachePath);
                }
            }

            return cachePath;
        }
    }
}
