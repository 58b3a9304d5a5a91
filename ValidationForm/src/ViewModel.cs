/*
 * View model for a WPF window that checks mail recipients before sending. It holds two editable
 * recipient lists, SM and DP, and a sender mailbox chosen from a task that loads mailboxes. The
 * constructor builds both lists and hooks a continuation on that task, which filters mailboxes,
 * restores a sender, creates the NgDp and Mitdk sub-view-models and may start validation.
 * Validation runs row by row on a background task through IRecipientValidator, then rows are
 * reordered on the dispatcher. StartProcess blocks until that continuation finishes, runs both
 * validations, polls until no row is pending and returns CheckValidationResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Model;
using Model.Logic;
using System.IO;
using Model.Mitdk;
using Model.Mitdk.Dto;
using Model.NgDP;
using Model.NgDP.Dto;
using Serilog;

namespace ValidationForm
{
    public class ViewModel : ProgressModel, INotifyPropertyChanged, IAddressSuggestionProvider
    {
        /// <summary>
        /// Suffix written after '@' and an optional material-name label when GetEboksMailAddress
        /// turns a DP entry without '@' into an address.
        /// </summary>
        private const string digitalpostdomain = "digital-post.dk";
        /// <summary>
        /// Appended directly to a DP entry when RequestEboksSignature is on. It already starts with
        /// '@', so no separator is added.
        /// </summary>
        private const string digitalpostsignaturedomain = "@underskrift.digital-post.dk";
        /// <summary>
        /// File name under the folder from GetCachePath. RememberSender writes it and
        /// RestoreLastSender reads it, and it holds one mailbox address as UTF-8 text.
        /// </summary>
        private const string lastSenderFile = "LastSender.txt";

        /// <summary>
        /// Backing store for Senders. In this class it is only assigned through the Senders setter,
        /// so each change raises that setter's notifications.
        /// </summary>
        private ObservableCollection<SecureMailBox> _mailBoxes;
        /// <summary>
        /// Mailbox load started by the caller. The constructor attaches the continuation that
        /// completes initialization.
        /// </summary>
        private Task<IEnumerable<SecureMailBox>> _sendersTask;

        private readonly INgDpLookup _ngDpLookup;
        private readonly IMitdkLookup _mitdkLookup;

        private readonly String _subject;

        /// <summary>
        /// True when either NgDp or Mitdk demands internal-only recipients. CheckValidationResult
        /// and the failure message use this combined flag, while ValidateNgDP and ValidateMitdk
        /// each use their own flag.
        /// </summary>
        private readonly bool _onlyInternalRecipientsAllowed;
        private readonly bool _onlyInternalRecipientsAllowedNgDp;
        private readonly bool _onlyInternalRecipientsAllowedMitdk;

        private readonly ILiveViewInfo _viewInfo;

        private IUiStringProvider _uiStringProvider;
        private IRecipientSearchProvider _searchProvider;
        private readonly IRecipientSuggestionSource _suggestionSource;
        private IRecipientValidator _validator;

        /// <summary>
        /// Rows of the SM list. The view reaches it through CurrentReceiversSM, and every row
        /// property change is routed to MailWrapperChanged.
        /// </summary>
        private NotifyingCollection<MailWrapper> _currentSM;
        /// <summary>
        /// Rows of the DP list. An entry here may lack '@'; GetEboksMailAddress expands such
        /// entries before validation and in ReceiversDP.
        /// </summary>
        private NotifyingCollection<MailWrapper> _currentDP;

        private SecureMailBox _selectedSender;
        private string _version;

        private bool _requestEboksSignature;

        private EboksMaterialType _selectedCvrMaterialNumber;
        private EboksMaterialType _selectedCprMaterialNumber;
        /// <summary>
        /// When set and the full GUI is shown, RestoreLastSender leaves no sender selected once
        /// header-based matching has failed.
        /// </summary>
        private bool _alwaysSelectSender;
        /// <summary>
        /// In minimal mode no NgDp or Mitdk sub-view-models are created and validation is not
        /// auto-started. A full-GUI caller overrides the setting.
        /// </summary>
        private bool _minimalGui;
        private readonly string _defaultSelectedMailbox;
        private readonly bool _defaultSelectedMailboxIsOwnMailbox;

        /// <summary>
        /// The senders continuation sets this on every exit path. WaitOnInitializeDone polls it, so
        /// StartProcess blocks until it is true.
        /// </summary>
        private bool _initializationDone;

        private readonly bool _rmsEncryptionActive;
        private readonly string _rmsEncryptionLabelName;

        public IOutlookRecipientSync RecipientSync { get; set; }

        /// <summary>
        /// Starting window size. The view binds to it, and the setters notify on each change.
        /// </summary>
        private int _windowHight = 675;
        private int _windowWidth = 800;

        /// <summary>
        /// Starts true and is cleared only when the senders task succeeds. On failure LoadingLabel
        /// shows the error text instead.
        /// </summary>
        private bool _showLoading = true;
        private string _loadingStatus = "";

        private NgDpViewModel _ngDpViewModel;
        private MitdkViewModel _mitdkViewModel;

        private IDataAccess _dataAccess;

        private string _selectedMainDocument;

        /// <summary>
        /// Most settings are read once here from dataAccess, so later changes to it show only
        /// through properties that read _dataAccess on each call. With mainDocumentList holding
        /// 'Body.PDF' and 'a.pdf', the case-insensitive match selects 'Body.PDF'. Without such an
        /// entry the first item is selected, and an empty or null list selects nothing.
        /// </summary>
        public ViewModel(String version, IDataAccess dataAccess, IUiStringProvider uiStringProvider, IRecipientSearchProvider searchProvider, IRecipientValidator validator, Task<IEnumerable<SecureMailBox>> sendersTask, INgDpLookup ngDpLookup, NgDpMessageHeaderInfo ngDpMessageHeaderInfo, IMitdkLookup mitdkLookup, MitdkMessageHeaderInfo mitdkMessageHeaderInfo, string subject, bool onlyInternalRecipientsAllowedNgdP, bool onlyInternalRecipientsAllowedMitdk, ILiveViewInfo viewInfo, List<string> mainDocumentList, Tuple<String, MailAddressType>[] initialReceivers = null, bool rmsEncryptionActive = false, string rmsEncryptionLabelName = null, bool isFullGui = false, IRecipientSuggestionSource suggestionSource = null)
        {
            _rmsEncryptionActive = rmsEncryptionActive;
            _rmsEncryptionLabelName = rmsEncryptionLabelName;
            _dataAccess = dataAccess;
            _alwaysSelectSender = dataAccess.AlwaysSelectSender;
            // A full-GUI request wins: minimal mode needs both isFullGui false and the MinimalGui
            // setting.
            _minimalGui = !isFullGui && dataAccess.MinimalGui;
            _defaultSelectedMailbox = dataAccess.DefaultSelectedMailbox;
            _defaultSelectedMailboxIsOwnMailbox = dataAccess.DefaultSelectedMailboxIsOwnMailbox;
            _version = version;
            CprCvrListCheckButtonVisible = dataAccess.CprCvrListCheckButtonVisible;
            RequestEboksSignatureVisible = dataAccess.RequestEboksSignatureVisible;
            _sendersTask = sendersTask;
            _ngDpLookup = ngDpLookup;
            _mitdkLookup = mitdkLookup;
            _subject = subject;
            _onlyInternalRecipientsAllowed = onlyInternalRecipientsAllowedNgdP | onlyInternalRecipientsAllowedMitdk;
            _onlyInternalRecipientsAllowedNgDp = onlyInternalRecipientsAllowedNgdP;
            _onlyInternalRecipientsAllowedMitdk = onlyInternalRecipientsAllowedMitdk;
            _viewInfo = viewInfo;
            _uiStringProvider = uiStringProvider;
            _searchProvider = searchProvider;
            _suggestionSource = suggestionSource;
            _validator = validator;
            MainDocumentList = mainDocumentList;
            if (MainDocumentList != null && MainDocumentList.Any())
            {
                SelectedMainDocument = MainDocumentList.FirstOrDefault(d => d.Equals("body.pdf", StringComparison.InvariantCultureIgnoreCase)) ?? MainDocumentList.First();
            }
            // GetString is read synchronously through Result, so the constructor blocks until the
            // text provider answers. Every Text property below uses the same pattern.
            LoadingLabel = _uiStringProvider.GetString("status_loading_rest").Result;

            // The SM list is seeded from initialReceivers, which may be null. The DP list always
            // starts from an empty array, so it gets just one blank row unless RMS encryption is
            // active.
            _currentSM = InitializeList(initialReceivers);
            _currentDP = InitializeList(new Tuple<String, MailAddressType>[0]);

            // Under RMS encryption InitializeList adds no trailing blank row. This step also drops
            // any initial receiver whose address is blank, so only real recipients remain.
            if (_rmsEncryptionActive)
            {
                RemoveEmptyRecipientRows(_currentSM);
                RemoveEmptyRecipientRows(_currentDP);
            }

            // The continuation is attached without a scheduler argument, so it runs on the task
            // scheduler current at construction. The SelectedSender setter it triggers does its
            // own dispatcher handling.
            sendersTask.ContinueWith(r =>
            {
                // On failure or cancel the loading label switches to the error text and nothing else
                // below runs, so Senders and the sub-view models stay unset; initialization still
                // ends.
                if (r.Exception != null || r.IsCanceled)
                {
                    Log.Error(r.Exception, "Failed load SecureMailBoxes via REST API");
                    LoadingLabel = _uiStringProvider.GetString("status_loading_error").Result;
                    _initializationDone = true;
                    return;
                }

                // The loading indicator is switched off before any sender selection happens.
                ShowLoading = false;

                var senders = r.Result.ToList();
                // Hidden mailboxes are dropped only when there are several, so a single mailbox is
                // kept even if hidden. If all of several mailboxes are hidden, Senders ends up
                // empty and no sender is chosen.
                if (senders.Count > 1)
                {
                    senders = senders.Where(s => !s.Hidden).ToList();
                }
                Senders = new ObservableCollection<SecureMailBox>(senders);

                // Order matters here. The RMS lock overrides the restored choice, and both run
                // before the sub-view-models are built, so those receive the final SelectedSender.
                RestoreLastSender(ngDpMessageHeaderInfo, mitdkMessageHeaderInfo);
                ApplyRmsEncryptionSenderLock();
                // A failure building either sub-view-model is only logged. A sub-view-model
                // assigned before the failure stays, and initialization still completes.
                try
                {
                    if (!_minimalGui)
                    {
                        NgDpViewModel = new NgDpViewModel(dataAccess, subject, viewInfo, ngDpLookup, ngDpMessageHeaderInfo, _uiStringProvider, _searchProvider, SelectedSender, mainDocumentList);
                        MitdkViewModel = new MitdkViewModel(dataAccess, subject, viewInfo, mitdkLookup, mitdkMessageHeaderInfo, _uiStringProvider, _searchProvider, SelectedSender, mainDocumentList);
                    }
                }
                catch (Exception ngDPException)
                {
                    Log.Error(ngDPException, "Failed to initialize NgDPViewModel or MitdkViewModel!");
                }

                // The flag is raised before the auto-start because StartProcess first waits on it.
                _initializationDone = true;
                AutoStartProcessIfMinimumOneAddressIsSpecified();
            });
        }

        public bool RecipientTypeaheadEnabled => _dataAccess.RecipientTypeaheadEnabled;

        /// <summary>
        /// Returns suggestions computed synchronously and wrapped in a completed task. Nothing is
        /// searched when typeahead is off, when no suggestion source was given, or when
        /// RecipientSuggestionBuilder.ShouldQuery rejects the query given 2. Otherwise the builder
        /// filters the candidates with 8 and 2. Any exception is logged and yields an empty list,
        /// so the caller never receives a faulted task.
        /// </summary>
        public Task<IReadOnlyList<AddressSuggestion>> GetRecipientSuggestionsAsync(string query, CancellationToken ct)
        {
            if (!RecipientTypeaheadEnabled || _suggestionSource == null || !RecipientSuggestionBuilder.ShouldQuery(query, 2))
            {
                return Task.FromResult<IReadOnlyList<AddressSuggestion>>(new List<AddressSuggestion>());
            }

            try
            {
                return Task.FromResult<IReadOnlyList<AddressSuggestion>>(RecipientSuggestionBuilder.BuildFiltered(_suggestionSource.GetCandidates(), query, 8, 2));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Recipient typeahead lookup failed for query '{Query}'", query);
                return Task.FromResult<IReadOnlyList<AddressSuggestion>>(new List<AddressSuggestion>());
            }
        }

        /// <summary>
        /// These explicit interface members forward to the public typeahead members, so both routes
        /// give the same answers.
        /// </summary>
        bool IAddressSuggestionProvider.SuggestionsEnabled => RecipientTypeaheadEnabled;

        Task<IReadOnlyList<AddressSuggestion>> IAddressSuggestionProvider.GetSuggestionsAsync(string query, CancellationToken ct)
        {
            return GetRecipientSuggestionsAsync(query, ct);
        }

        /// <summary>
        /// Builds the cache folder path under the user's local application data and tries to create
        /// the folder. A creation failure is only logged and the path is still returned, so the
        /// next file call fails inside the caller's own try block.
        /// </summary>
        private string GetCachePath()
        {
            string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calvevel\\IxnebexAddIn\\Cache");
            if (!Directory.Exists(cachePath))
            {
                try
                {
                    Directory.CreateDirectory(cachePath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to create cache folder: " + cachePath);
                }
            }
            return cachePath;
        }

        /// <summary>
        /// Sender choice is offered only when the setting allows it and RMS encryption is off. With
        /// RMS on, ApplyRmsEncryptionSenderLock already fixes the sender.
        /// </summary>
        public bool SenderSelectionIsEnabled => !_dataAccess.SenderSelectionIsDisabledInAddIn && !_rmsEncryptionActive;

        public bool RmsEncryptionBannerVisible => _rmsEncryptionActive;

        public string RmsEncryptionMessage => BuildRmsEncryptionMessage(_rmsEncryptionActive, _rmsEncryptionLabelName);

        /// <summary>
        /// Static, so the text can be built without a view model. Returns null when RMS encryption
        /// is off. A blank label name yields the generic wording; otherwise the name is quoted
        /// inside the message.
        /// </summary>
        public static string BuildRmsEncryptionMessage(bool rmsEncryptionActive, string rmsEncryptionLabelName)
        {
            if (!rmsEncryptionActive)
                return null;
            var label = string.IsNullOrWhiteSpace(rmsEncryptionLabelName) ? "et følsomhedsmærkat" : $"følsomhedsmærkatet \"{rmsEncryptionLabelName}\"";
            return $"Mailen er mærket med {label}, som beskytter indholdet. Derfor kan modtagere ikke ændres i IXNEBEX Add-in'et. Hvis du vil ændre modtagere, skal det gøres direkte i mailen. Når du er klar til at sende, skal du bruge knappen \"Send mail\" i IXNEBEX-vinduet.";
        }

        public bool RmsEncryptionActive => _rmsEncryptionActive;
        public bool RecipientEditingIsEnabled => !_rmsEncryptionActive;

        /// <summary>
        /// Narrows Senders to one mailbox when RMS encryption is active: the first own mailbox, or
        /// else the first one. The resulting single-entry collection makes RememberSender skip
        /// writing. Does nothing when there are no senders.
        /// </summary>
        private void ApplyRmsEncryptionSenderLock()
        {
            if (!_rmsEncryptionActive || Senders == null || !Senders.Any())
                return;

            var sender = Senders.FirstOrDefault(s => s.OwnMailBox) ?? Senders.First();
            Senders = new ObservableCollection<SecureMailBox>(new[] { sender });
            SelectedSender = sender;
        }

        /// <summary>
        /// Stores the current sender for the next form. The order of checks matters: with sender
        /// selection disabled, an existing file is deleted first, and with a single sender nothing
        /// is written. A null SelectedSender or any file error is caught and only logged.
        /// </summary>
        public void RememberSender()
        {
            try
            {
                string cachePath = GetCachePath();
                string file = Path.Combine(cachePath, lastSenderFile);

                //Only store new Last sender if more the one mailbox is used
                //if one user have access to more than one mailbox SenderSelectionIsDisabledInAddIn setting should be used 
                if (_dataAccess.SenderSelectionIsDisabledInAddIn && File.Exists(file))
                {
                    Log.Information("The file LastSender.txt is deleted because of the setting SenderSelectionIsDisabledInAddIn=true (LastSender feature can not be used as a mailbox can not be selected)");
                    File.Delete(file);
                    return;
                }
                if (Senders != null && Senders.Count() == 1)
                {
                    return;
                }

                File.WriteAllText(file, SelectedSender.MailAddress, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to persist Last selected sender");
            }
        }

        /// <summary>
        /// Chooses the initial sender by trying, in order: the only mailbox; the mailbox tied to
        /// the NgDp or Mitdk header's contact point; an enforced empty choice; the own mailbox; the
        /// configured default; the own or first mailbox when selection is disabled; and finally the
        /// address in the last-sender file. Each hit returns at once. If nothing matches,
        /// SelectedSender is left untouched.
        /// </summary>
        private void RestoreLastSender(NgDpMessageHeaderInfo ngDpMessageHeaderInfo, MitdkMessageHeaderInfo mitdkMessageHeaderInfo)
        {
            try
            {
                if (Senders == null)
                {
                    SelectedSender = null;
                    return;
                }

                if (Senders.Count() == 1)
                {
                    SelectedSender = Senders.First();
                    return;
                }

                // Only one header kind is tried. When NgDp info and organisations exist, the Mitdk
                // branch is skipped even if the NgDp lookup finds nothing.
                if (ngDpMessageHeaderInfo != null && _dataAccess.NgDpOrganisations != null)
                {
                    if (_dataAccess.NgDpAllowedViaAllMailboxes)
                    {
                        // First throws when no mailbox is the user's own. The catch below then
                        // logs and leaves the sender untouched, so later fallbacks are not tried.
                        SelectedSender = Senders.First(s => s.OwnMailBox);
                        return;
                    }

                    // The header's contact point id is preferred, falling back to the sender id
                    // when the header has no contact point. The match is case-insensitive, and the
                    // contact point's mailbox address must then be found among Senders.
                    var cp = _dataAccess.NgDpOrganisations
                        .SelectMany(o => o.ContactPoints)
                        .FirstOrDefault(c => c.ContactPointId.Equals(ngDpMessageHeaderInfo.MessageHeader.Sender.ContactPoint?.contactPointID ?? ngDpMessageHeaderInfo.MessageHeader.Sender.senderID, StringComparison.InvariantCultureIgnoreCase));
                    if (cp != null)
                    {
                        var senderMailbox = Senders.FirstOrDefault(s => s.MailAddress.Equals(cp.SecureMailBoxMailAddress, StringComparison.InvariantCultureIgnoreCase));
                        if (senderMailbox != null)
                        {
                            SelectedSender = senderMailbox;
                            return;
                        }
                    }
                }
                else if (mitdkMessageHeaderInfo != null && _dataAccess.MitdkOrganisations != null)
                {
                    var cp = _dataAccess.MitdkOrganisations
                        .SelectMany(o => o.ContactPoints)
                        .FirstOrDefault(c => c.ContactPointId.Equals(mitdkMessageHeaderInfo.MessageHeader.Sender.ContactPoint?.contactPointID ?? mitdkMessageHeaderInfo.MessageHeader.Sender.senderID, StringComparison.InvariantCultureIgnoreCase));
                    if (cp != null)
                    {
                        var senderMailbox = Senders.FirstOrDefault(s => s.MailAddress.Equals(cp.SecureMailBoxMailAddress, StringComparison.InvariantCultureIgnoreCase));
                        if (senderMailbox != null)
                        {
                            SelectedSender = senderMailbox;
                            return;
                        }
                    }
                }

                // Reached only when header matching found nothing. In full-GUI mode this forces an
                // empty choice before any default can apply.
                if (_alwaysSelectSender && !_minimalGui)
                {
                    SelectedSender = null;
                    return;
                }

                if (_defaultSelectedMailboxIsOwnMailbox)
                {
                    var ownMailbox = Senders.FirstOrDefault(s => s.OwnMailBox);
                    if (ownMailbox != null)
                    {
                        SelectedSender = ownMailbox;
                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(_defaultSelectedMailbox))
                {
                    // The configured address is trimmed and compared case-insensitively, so
                    // surrounding spaces or different casing still match.
                    var defaultMailbox = Senders.FirstOrDefault(s => s.MailAddress.Equals(_defaultSelectedMailbox.Trim(), StringComparison.InvariantCultureIgnoreCase));
                    if (defaultMailbox != null)
                    {
                        SelectedSender = defaultMailbox;
                        return;
                    }
                }

                // When users cannot pick a sender, the last-sender file is never read. The own
                // mailbox is used, or else the first.
                if (_dataAccess.SenderSelectionIsDisabledInAddIn)
                {
                    SelectedSender = Senders.FirstOrDefault(s => s.OwnMailBox) ?? Senders.FirstOrDefault();
                    return;
                }

                string file = Path.Combine(GetCachePath(), lastSenderFile);
                if (File.Exists(file))
                {
                    // Only a case-insensitive match of the whole file text is accepted. A stale
                    // address simply leaves the sender unset.
                    string last = File.ReadAllText(file, System.Text.Encoding.UTF8);
                    if (!string.IsNullOrWhiteSpace(last))
                    {
                        var senderMailbox = Senders.FirstOrDefault(s => s.MailAddress.Equals(last, StringComparison.InvariantCultureIgnoreCase));
                        if (senderMailbox != null)
                        {
                            SelectedSender = senderMailbox;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to restore Last selected sender");
            }
        }

        /// <summary>
        /// Builds a recipient list and subscribes MailWrapperChanged to it. For two initial
        /// addresses the list gets those two rows plus one blank To row. If any initial address is
        /// blank, no extra row is added, and with RMS encryption no blank row is added here at all.
        /// Each row receives the external-approval and TLS-display settings.
        /// </summary>
        private NotifyingCollection<MailWrapper> InitializeList(Tuple<String, MailAddressType>[] initialItems)
        {
            var recipients = new NotifyingCollection<MailWrapper>();

            if (initialItems == null || initialItems.Length == 0)
            {
                if (!_rmsEncryptionActive)
                    recipients.AddNotifyingItem(new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { AddressType = MailAddressType.To });
            }
            else
            {
                recipients.AddNotifyingItems(initialItems.Select(s => new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { Address = s.Item1, AddressType = s.Item2 }).ToList());

                if (!_rmsEncryptionActive && !initialItems.Any(i => string.IsNullOrWhiteSpace(i.Item1)))
                {
                    recipients.AddNotifyingItem(new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { AddressType = MailAddressType.To });
                }
            }


            // Subscribing only after the rows exist keeps MailWrapperChanged out of the initial
            // build.
            recipients.ItemPropertyChanged += MailWrapperChanged;

            return recipients;
        }

        /// <summary>
        /// Removes every blank-address row. The rows are copied to a list first because removing
        /// from the collection while enumerating it would throw.
        /// </summary>
        private static void RemoveEmptyRecipientRows(NotifyingCollection<MailWrapper> owner)
        {
            if (owner == null)
                return;
            foreach (var empty in owner.Where(m => string.IsNullOrWhiteSpace(m.Address)).ToList())
                owner.RemoveNotifyingItem(empty);
        }

        /// <summary>
        /// Set from the constructor and from the senders continuation, and announced by hand
        /// through PropertyChanged.
        /// </summary>
        public string LoadingLabel
        {
            get
            {
                return _loadingStatus;
            }
            private set
            {
                _loadingStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoadingLabel"));
            }
        }

        public int WindowHight
        {
            get
            {
                return _windowHight;
            }
            set
            {
                _windowHight = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WindowHight"));
            }
        }

        public int WindowWidth
        {
            get
            {
                return _windowWidth;
            }
            set
            {
                _windowWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WindowWidth"));
            }
        }

        /// <summary>
        /// Window caption, with the version passed to the constructor in parentheses.
        /// </summary>
        public string Title
        {
            get
            {
                return "Send sikkert med IXNEBEX (" + Version + ")";
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// Each text property asks the string provider on every read and blocks on Result. Nothing
        /// is cached, so each binding refresh repeats the lookup.
        /// </summary>
        public string TextReceiverLabel
        {
            get
            {
                return _uiStringProvider.GetString("form_text_sikkermail").Result;
            }
        }

        public string TextReceiverHeader1
        {
            get
            {
                return _uiStringProvider.GetString("form_text_header1").Result;
            }
        }

        public string TextReceiverHeader2
        {
            get
            {
                return _uiStringProvider.GetString("form_text_header2").Result;
            }
        }

        public string TextCPRLabel
        {
            get
            {
                return _uiStringProvider.GetString("form_text_cprlabel").Result;
            }
        }

        public string TextSender
        {
            get
            {
                return _uiStringProvider.GetString("form_text_sender").Result;
            }
        }


        public string TextReceiver
        {
            get
            {
                return _uiStringProvider.GetString("form_text_receiver").Result;
            }
        }

        public string TextStatus
        {
            get
            {
                return _uiStringProvider.GetString("form_text_status").Result;
            }
        }

        public string TextOK
        {
            get
            {
                return _uiStringProvider.GetString("form_text_ok").Result;
            }
        }

        public string TextCancel
        {
            get
            {
                return _uiStringProvider.GetString("form_text_cancel").Result;
            }
        }

        public string TextSaveAndReturn
        {
            get
            {
                return _uiStringProvider.GetString("form_text_saveandreturn").Result;
            }
        }

        public string TextSMTooltip
        {
            get
            {
                return _uiStringProvider.GetString("form_help_sm").Result;
            }
        }

        public string TextDPTooltip
        {
            get
            {
                return _uiStringProvider.GetString("form_help_dp").Result;
            }
        }

        public string TextValidateSM
        {
            get
            {
                return _uiStringProvider.GetString("form_text_validatesm").Result;
            }
        }

        public string TextValidateDP
        {
            get
            {
                return _uiStringProvider.GetString("form_text_validatedp").Result;
            }
        }

        public string TextAdressebog
        {
            get
            {
                return _uiStringProvider.GetString("form_text_adressebog").Result;
            }
        }

        public string TextCprCvrListCheck
        {
            get
            {
                return _uiStringProvider.GetString("form_text_cprcvrlistcheck").Result;
            }
        }

        public string TextHelp
        {
            get
            {
                return _uiStringProvider.GetString("form_text_help").Result;
            }
        }

        /// <summary>
        /// True only when every non-blank row in both lists is DoneValid. If either internal-only
        /// flag is set, the DP list must also have no non-blank rows, and every non-blank SM row
        /// must have been found to be an internal domain. Blank rows are ignored throughout.
        /// Example: with internal-only on, one DoneValid SM row whose RetrievedData says not
        /// internal makes the result false.
        /// </summary>
        public bool CheckValidationResult()
        {
            return (_currentDP.All(c => string.IsNullOrWhiteSpace(c.Address) || c.Status == RetrievalStatus.DoneValid) &&
                    _currentSM.All(c => string.IsNullOrWhiteSpace(c.Address) || c.Status == RetrievalStatus.DoneValid)
                   ) && (!_onlyInternalRecipientsAllowed || (_currentDP.All(c => string.IsNullOrWhiteSpace(c.Address)) && _currentSM.All(c => string.IsNullOrWhiteSpace(c.Address) || (c.RetrievedData?.IsInternalDomain ?? false))
                ))
            ;
        }

        /// <summary>
        /// Builds the user message for rows that cannot be sent. It collects SM and DP rows with
        /// status DoneNotValid or Error, and under internal-only also non-internal SM rows and
        /// every non-blank DP row; a row can appear in more than one group. Returns null when all
        /// groups are empty. Otherwise each non-empty group adds a heading and one address per
        /// line, and the first two groups are also logged with their tooltips.
        /// </summary>
        public string GetInformationOnMailAddressesThatCouldNotBeSendSecurely()
        {
            var unsecureMails = _currentSM.Where(c => !string.IsNullOrWhiteSpace(c.Address) && (c.Status == RetrievalStatus.DoneNotValid || c.Status == RetrievalStatus.Error)).ToList();
            var invalidEboksAddresses = _currentDP.Where(c => !string.IsNullOrWhiteSpace(c.Address) && (c.Status == RetrievalStatus.DoneNotValid || c.Status == RetrievalStatus.Error)).ToList();
            // Rows still Loading or NotStarted fall into neither of the first two groups, so they
            // are not reported here.
            var dpNotInternal = _onlyInternalRecipientsAllowed ? _currentSM.Where(c => !string.IsNullOrWhiteSpace(c.Address) && !(c.RetrievedData?.IsInternalDomain ?? false)).Concat(_currentDP.Where(c => !string.IsNullOrWhiteSpace(c.Address))).ToList() : new List<MailWrapper>();

            if (!unsecureMails.Any() && !invalidEboksAddresses.Any() && !dpNotInternal.Any())
            {
                return null;
            }

            var error = string.Empty;
            if (unsecureMails.Any())
            {
                error = "Der kan ikke sendes sikkert til følgende mailadresser:" + Environment.NewLine;
                error += string.Join(Environment.NewLine, unsecureMails.Select(m => m.Address));
                error += Environment.NewLine;
                var errorToLog = string.Join(Environment.NewLine, unsecureMails.Select(m => m.Address + (!string.IsNullOrWhiteSpace(m.ToolTip) ? " : " + m.ToolTip : string.Empty)));
                Log.Warning("Unsecure mail adresses with details: " + Environment.NewLine + errorToLog);
            }

            if (invalidEboksAddresses.Any())
            {
                error += "Der kan ikke sendes til følgende e-Boks modtager:" + Environment.NewLine;
                error += string.Join(Environment.NewLine, invalidEboksAddresses.Select(m => m.Address));
                error += Environment.NewLine;

                var errorToLog = string.Join(Environment.NewLine, invalidEboksAddresses.Select(m => m.Address + (!string.IsNullOrWhiteSpace(m.ToolTip) ? " : " + m.ToolTip : string.Empty)));
                Log.Warning("Invalid e-Boks recipeints with details: " + Environment.NewLine + errorToLog);
            }

            if (dpNotInternal.Any())
            {
                error += "Der kan ikke sendes til følgende modtager da de ikke er interne og mailen indeholder Digital Post informationer:" + Environment.NewLine;
                error += string.Join(Environment.NewLine, dpNotInternal.Select(m => m.Address));
                error += Environment.NewLine;
            }

            return error;
        }

        public bool AddressbookVisible
        {
            get
            {
                return _dataAccess.AddressbookVisible;
            }
        }

        /// <summary>
        /// The address book needs both the visibility setting and editable recipients, so RMS
        /// encryption disables it.
        /// </summary>
        public bool AddressbookEnabled
        {
            get
            {
                return AddressbookVisible && RecipientEditingIsEnabled;
            }
        }

        /// <summary>
        /// Offered only when approval is required at all and the approve-all setting is on.
        /// </summary>
        public bool ExternalRecipientsAllowApprovalOfAll
        {
            get { return _dataAccess.ExternalRecipientsRequireApproval && _dataAccess.ExternalRecipientsAllowApprovalOfAll; }
        }

        public bool ExternalRecipientsRequireApproval
        {
            get { return _dataAccess.ExternalRecipientsRequireApproval; }
        }

        /// <summary>
        /// Remove-all for TLS rows needs both TLS settings and is withheld under RMS encryption,
        /// where RemoveRecipient returns without removing.
        /// </summary>
        public bool ExternalRecipientsTlsRemoveAll
        {
            get { return _dataAccess.ExternalRecipientsTlsRemoveAll && _dataAccess.ExternalRecipientsTlsDisplayInYellow && !_rmsEncryptionActive; }
        }
        /// <summary>
        /// Null sub-view-models count as not visible, as in minimal mode or before the senders task
        /// finishes.
        /// </summary>
        public bool DigitalPostVisible
        {
            get
            {
                return EboksVisible || (NgDpViewModel?.NgDpVisible ?? false) || (MitdkViewModel?.MitdkVisible ?? false);
            }
        }

        /// <summary>
        /// Depends on SelectedSender through the material lists. With no sender both lists are
        /// empty, so Eboks stays hidden even when configured.
        /// </summary>
        public bool EboksVisible
        {
            get
            {
                return _dataAccess.EboksVisible && (CprMaterialNumbers.Count > 0 || CvrMaterialNumbers.Count > 0);
            }
        }

        public bool NgDpTabConfigured => _dataAccess.NgDpVisible;
        public bool MitdkTabConfigured => _dataAccess.MitdkVisible;
        public bool EboksTabConfigured => _dataAccess.EboksVisible;

        /// <summary>
        /// Material pickers are hidden while a signature is requested, because GetEboksMailAddress
        /// then ignores the material choice.
        /// </summary>
        public bool EboksMaterialNumbersVisible
        {
            get
            {
                return EboksVisible && !RequestEboksSignature && (CprMaterialNumbers.Count > 0 || CvrMaterialNumbers.Count > 0);
            }
        }

        /// <summary>
        /// Shown exactly when no Eboks, NgDp or Mitdk panel is visible.
        /// </summary>
        public bool PictureVisible
        {
            get
            {
                return !EboksVisible && !(NgDpViewModel?.NgDpVisible ?? false) && !(MitdkViewModel?.MitdkVisible ?? false);
            }
        }

        public bool CprCvrListCheckButtonVisible { get; set; }

        /// <summary>
        /// Changing the flag resets DP statuses, because the address each DP row expands to depends
        /// on it. EboksMaterialNumbersVisible is re-announced because it reads this flag.
        /// </summary>
        public bool RequestEboksSignature
        {
            get { return _requestEboksSignature; }
            set
            {
                _requestEboksSignature = value;
                ResetValidations(false, true);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RequestEboksSignature"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EboksMaterialNumbersVisible"));
            }
        }

        public List<string> MainDocumentList { get; set; }

        /// <summary>
        /// Needs both the setting and at least one candidate document; a null list counts as none.
        /// </summary>
        public bool SupportMainDocument { get
            {
                return (_dataAccess.NgDpMitDkAndEboksMainDocumentSupported && (MainDocumentList?.Any() ?? false));
            } }
        public string SelectedMainDocument { get { return _selectedMainDocument; } set { _selectedMainDocument = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedMainDocument")); } }
        public NgDpViewModel NgDpViewModel
        {
            get { return _ngDpViewModel; }
            set
            {
                _ngDpViewModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpViewModel"));
            }
        }

        public MitdkViewModel MitdkViewModel
        {
            get { return _mitdkViewModel; }
            set
            {
                _mitdkViewModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkViewModel"));
            }
        }

        public bool RequestEboksSignatureVisible { get; set; }

        /// <summary>
        /// Blocks the calling thread, checking every 500 ms, until no non-blank SM row is
        /// NotStarted or Loading, then does the same for DP. Blank rows are ignored. A row left in
        /// either state keeps the call waiting, with no timeout.
        /// </summary>
        public void WaitOnRetrivalDone()
        {
            while (_currentSM.Any(c => !string.IsNullOrWhiteSpace(c.Address) && (c.Status == RetrievalStatus.NotStarted || c.Status == RetrievalStatus.Loading)))
            {
                Thread.Sleep(500);
            }

            while (_currentDP.Any(c => !string.IsNullOrWhiteSpace(c.Address) && (c.Status == RetrievalStatus.NotStarted || c.Status == RetrievalStatus.Loading)))
            {
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Returns the message when some SM row shows an approval checkbox that is unticked, else
        /// null. DP rows are not inspected.
        /// </summary>
        public string ValidateAllExternalMailAdressesAreChecked()
        {
            if (!AllExternalAddressesAreChecked())
            {
                return "Alle eksterne modtagere skal godkendes, før mailen kan sendes.";
            }

            return null;
        }

        /// <summary>
        /// Returns the first NgDp rule broken, or null. Without accepted contact points only the
        /// internal-only rule applies. With them, the checks run in order: a sender contact point
        /// is required, a reply contact point is required when replies are allowed, no DP rows,
        /// only internal SM rows, and no Mitdk contact points. Both sub-view-models must exist;
        /// only the senders continuation creates them, and only outside minimal mode.
        /// </summary>
        public string ValidateNgDP()
        {
            if (!_ngDpViewModel.NgDpAcceptedContactPoints.Any())
            {
                if (_onlyInternalRecipientsAllowedNgDp && !AllAddressesAreInternal())
                {
                    return "Da mailen indeholder Digital Post informationer, kan den kun sendes til interne modtagere.";
                }
                return null;
            }

            if (_ngDpViewModel.NgDpSelectedSenderContactPoint == null)
            {
                return "For Digital Post skal der vælges et afsender kontakt punkt.";
            }

            if (_ngDpViewModel.NgDpAllowReply && _ngDpViewModel.NgDpSelectedReplyContactPoint == null)
            {
                return "For Digital Post skal retur kontaktpunkt vælges når man ønsker retursvar.";
            }

            // AllAddressesAreInternal below also fails on any non-blank DP row, so this earlier
            // check decides which message is shown.
            if (_ngDpViewModel.NgDpAcceptedContactPoints.Any() && EboksAddressesSpecified())
            {
                return "Digital Post og eBoks kan ikke anvendes samtidig.";
            }

            if (!AllAddressesAreInternal())
            {
                return "Når Digital Post anvendes er det kun tilladt at tilføje interne mail adresser.";
            }

            if (_mitdkViewModel.MitdkAcceptedContactPoints.Any())
            {
                return "mit.dk og Digital Post kan ikke anvendes samtidig.";
            }

            return null;
        }

        /// <summary>
        /// Same rule order as ValidateNgDP with Mitdk and NgDp swapped, followed by extra checks
        /// when the signature flow is on.
        /// </summary>
        public string ValidateMitdk()
        {
            if (!_mitdkViewModel.MitdkAcceptedContactPoints.Any())
            {
                if (_onlyInternalRecipientsAllowedMitdk && !AllAddressesAreInternal())
                {
                    return "Da mailen indeholder mit.dk informationer, kan den kun sendes til interne modtagere.";
                }
                return null;
            }

            if (_mitdkViewModel.MitdkSelectedSenderContactPoint == null)
            {
                return "For mit.dk skal der vælges et afsender kontakt punkt.";
            }

            if (_mitdkViewModel.MitdkAllowReply && _mitdkViewModel.MitdkSelectedReplyContactPoint == null)
            {
                return "For mit.dk skal retur kontaktpunkt vælges når man ønsker retursvar.";
            }

            if (_mitdkViewModel.MitdkAcceptedContactPoints.Any() && EboksAddressesSpecified())
            {
                return "mit.dk og e-Boks kan ikke anvendes samtidig.";
            }

            if (!AllAddressesAreInternal())
            {
                return "Når mit.dk anvendes er det kun tilladt at tilføje interne mail adresser.";
            }

            if (_ngDpViewModel.NgDpAcceptedContactPoints.Any())
            {
                return "mit.dk og Digital Post kan ikke anvendes samtidig.";
            }

            if (_mitdkViewModel.MitdkSignatureFlow)
            {
                if (string.IsNullOrWhiteSpace(_mitdkViewModel.MitdkSelectedDocument))
                {
                    return "For mit.dk underskrift skal der angives et hoveddokument";
                }

                // The selected hour's position in MitdkHourOfDay, not its value, is added as
                // hours, and an unknown selection counts as position 0. Example: the fifteenth
                // entry gives 14, so the deadline is the due date converted to UTC plus 14 hours.
                var indexOfHour = _mitdkViewModel.MitdkHourOfDay.IndexOf(_mitdkViewModel.MitdkSelectedHourOfDay);
                if (indexOfHour < 0)
                {
                    indexOfHour = 0;
                }

                DateTime dateToCompare;
                // With the end-of-day setting the deadline is the due date plus one day, converted
                // to UTC. A due date with no time part therefore stays open until the following
                // midnight.
                if (!_dataAccess.MitdkSignatureDisableDueDateHoursOfDayAndUseEndOfDay)
                {
                    dateToCompare = _mitdkViewModel.MitdkSignatureDueDate.ToUniversalTime().AddHours(indexOfHour);
                }
                else
                {
                    dateToCompare = _mitdkViewModel.MitdkSignatureDueDate.AddDays(1).ToUniversalTime();
                }

                if (dateToCompare < DateTime.UtcNow)
                {
                    return "Den valgte underskriftsdato må ikke være en udløbet dato";
                }

                // Names are compared after lower-casing and trimming, so 'A.pdf' and ' a.pdf'
                // count as duplicates.
                if (_mitdkViewModel.MitdkDocumentList.GroupBy(m => m.ToLowerInvariant().Trim()).Any(g => g.Count() > 1))
                {
                    return "For mit.dk underskrift må der ikke være vedhæftet flere pdf dokumenter med samme navn";
                }

                // At least one document besides the 'Mail body' entry and the chosen main document
                // must remain to be signed. Example: a list holding 'Mail body' and 'a.pdf', with
                // 'a.pdf' as main document, counts 0 and fails.
                if (_mitdkViewModel.MitdkDocumentList.Count(m => m != "Mail body" && m != _mitdkViewModel.MitdkSelectedDocument) < 1)
                {
                    return "For mit.dk underskrift skal der være vedhæftet mindst et dokument man ønsker underskrevet";
                }
            }
            return null;
        }

        #region private methods

        /// <summary>
        /// Validates the rows of one list through _validator, using getRecipient to turn each row
        /// into the address sent to it. Without a sender it shows a message and starts nothing.
        /// </summary>
        void StartRetrieval(IEnumerable<MailWrapper> mails, Func<MailWrapper, string> getRecipient)
        {
            if (SelectedSender == null)
            {
                System.Windows.MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            if (mails == null && !mails.Any())
            {
                return;
            }
            // Blank rows and rows already Loading or DoneValid are skipped, while DoneNotValid and
            // Error rows are retried. The chosen rows get SetStarted and a cleared tooltip on the
            // calling thread, before the background task begins.
            var mailsToCheck = mails.Where(m => (m.Status != RetrievalStatus.Loading && m.Status != RetrievalStatus.DoneValid && !string.IsNullOrWhiteSpace(m.Address))).ToList();
            foreach (var mail in mailsToCheck)
            {
                mail.SetStarted();
                mail.ToolTip = null;
            }

            // Rows are checked one after another on a single background task, and each call blocks
            // until the validator answers.
            Task.Run(() =>
            {
                foreach (var mail in mailsToCheck)
                {
                    try
                    {
                        var task = _validator.GetInformationAsync(getRecipient(mail), SelectedSender.MailAddress);
                        // Wait rethrows a fault as an AggregateException. The catch below unwraps
                        // it one level to reach the validator's own exception.
                        task.Wait();

                        if (task.Exception != null)
                        {
                            Exception exception = task.Exception;
                            if (exception.InnerException != null)
                            {
                                exception = exception.InnerException;
                            }
                            mail.SetException(exception);
                            mail.ToolTip = string.Format(_uiStringProvider.GetString("status_single_error").Result, exception.Message);
                        }
                        else
                        {
                            // A not-valid answer shows the Eboks refusal reason when the result
                            // carries one, otherwise the generic not-validated text.
                            if (!_validator.IsValidReceiver(task.Result))
                            {
                                mail.SetNotValid();
                                mail.ToolTip = task.Result?.EboksInfo?.ReasonForNotAllowed != null ? task.Result.EboksInfo.ReasonForNotAllowed : _uiStringProvider.GetString("status_single_notvalidated").Result;
                            }
                            else
                            {
                                mail.SetDone(task.Result);
                                mail.ToolTip = _uiStringProvider.GetString("status_single_validated").Result + task.Result.SupportedTypes();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exception exception = ex;
                        if (exception.InnerException != null)
                        {
                            exception = exception.InnerException;
                        }
                        mail.SetException(exception);
                        mail.ToolTip = string.Format(_uiStringProvider.GetString("status_single_error").Result, exception.Message);
                    }
                    // Asks WPF to re-evaluate command CanExecute after each row, so buttons bound
                    // to the commands update while the task runs.
                    CommandManager.InvalidateRequerySuggested();
                }

                //Reorder addresses so the one in error will be at the top
                ReorderMailWithRegardsToValidation();
            });
        }

        /// <summary>
        /// Sorts both lists by RetrivalStatusToOrderIndex. With a running WPF application the sort
        /// is queued on its dispatcher at Background priority and errors are logged. Without one it
        /// runs inline on the calling thread, and errors are not caught here.
        /// </summary>
        private void ReorderMailWithRegardsToValidation()
        {
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        _currentSM.ReOrder(m => RetrivalStatusToOrderIndex(m));
                        _currentDP.ReOrder(m => RetrivalStatusToOrderIndex(m));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "ReorderMailWithRegardsToValidation failed");
                    }
                }));
            }
            else
            {
                _currentSM.ReOrder(m => RetrivalStatusToOrderIndex(m));
                _currentDP.ReOrder(m => RetrivalStatusToOrderIndex(m));
            }
        }

        /// <summary>
        /// Sort key for a row. Rejected rows get 1, errors 2 and rows still loading 3. Valid rows
        /// follow: 4 when an approval checkbox is visible and enabled, 5 when visible but disabled,
        /// 6 when TLS-or-lower is shown in yellow, else 7. NotStarted rows get 8 and any other
        /// status 0.
        /// </summary>
        private int RetrivalStatusToOrderIndex(MailWrapper m)
        {
            switch (m.Status)
            {
                case RetrievalStatus.NotStarted: return 8;
                case RetrievalStatus.Loading: return 3;
                case RetrievalStatus.Error: return 2;
                case RetrievalStatus.DoneValid:
                    {
                        if (m.ExternalApprovedCheckedVisible && m.ExternalApprovedEnabled) return 4;
                        if (m.ExternalApprovedCheckedVisible && !m.ExternalApprovedEnabled) return 5;
                        // RetrievedData is read without a null check; DoneValid rows get their
                        // data through SetDone.
                        if (_dataAccess.ExternalRecipientsTlsDisplayInYellow && m.RetrievedData.TlsOrLower()) return 6;
                        return 7;
                    }
                case RetrievalStatus.DoneNotValid: return 1;
                default: return 0;
            }
        }

        /// <summary>
        /// True when at least one non-blank row has not reached DoneValid or DoneNotValid. Error,
        /// NotStarted and Loading rows all allow another run.
        /// </summary>
        private bool CanRetrievalStart(IEnumerable<MailWrapper> mails)
        {
            if (mails != null && mails.Count() > 0)
            {
                return mails.Any(mi => !string.IsNullOrWhiteSpace(mi.Address) && mi.Status != RetrievalStatus.DoneValid && mi.Status != RetrievalStatus.DoneNotValid);
            }
            return false;
        }

        /// <summary>
        /// Resets row statuses in the chosen lists; a list that is still null is skipped.
        /// </summary>
        private void ResetValidations(bool resetSm, bool resetDp)
        {
            if (resetDp && _currentDP != null)
            {
                foreach (var mailObject in _currentDP)
                {
                    mailObject.ResetStatus();
                }
            }
            if (resetSm && _currentSM != null)
            {
                foreach (var mailObject in _currentSM)
                {
                    mailObject.ResetStatus();
                }
            }
        }

        /// <summary>
        /// Keeps one blank row available for typing. Only real Address changes count, and they are
        /// ignored under RMS encryption. Example: in rows [a, b], clearing b finds no other empty
        /// row, so b is removed and a new blank row is appended after a. In rows [a, b, blank],
        /// clearing a removes the other blank row, and a stays as the blank one.
        /// </summary>
        private void MailWrapperChanged(MailWrapper mw, NotifyingCollection<MailWrapper> owner, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Address" && !mw.PropertyChangedCalledForAddressWithNoChanges)
            {
                if (_rmsEncryptionActive)
                    return;
                // Any edit makes the old validation result stale.
                mw.ResetStatus();

                //Remove empty
                if (string.IsNullOrWhiteSpace(mw.Address))
                {
                    var empty = owner.FirstOrDefault(o => string.IsNullOrEmpty(o.Address) && o != mw);
                    if (empty != null)
                    {
                        owner.RemoveNotifyingItem(empty);
                    }
                    else
                    {
                        owner.RemoveNotifyingItem(mw);
                    }
                }

                //Add empty
                if (owner.All(m => !string.IsNullOrWhiteSpace(m.Address)))
                {
                    owner.AddNotifyingItem(new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { AddressType = MailAddressType.To });
                }
            }
        }

        public void RemoveSmRecipient(MailWrapper item)
        {
            RemoveRecipient(item, "sm");
        }

        /// <summary>
        /// Removes a non-blank row from the list named by channel ('dp' for DP, anything else for
        /// SM), restores a blank row if needed and pushes the new recipient set through
        /// RecipientSync. Blank rows, rows not in that list and any call under RMS encryption do
        /// nothing.
        /// </summary>
        public void RemoveRecipient(MailWrapper item, string channel)
        {
            if (_rmsEncryptionActive)
                return;
            if (item == null || string.IsNullOrWhiteSpace(item.Address))
                return;

            var owner = channel == "dp" ? _currentDP : _currentSM;
            if (!owner.Contains(item))
                return;

            owner.RemoveNotifyingItem(item);
            EnsureEmptyRowAfterRemove(owner);
            SyncRecipientsToOutlook();
        }

        /// <summary>
        /// After a removal, an emptied SM list gets its blank row through EnsureEmptySmRecipientRow
        /// and an emptied DP list gets one directly. A non-empty list whose rows all have addresses
        /// gets a blank row appended.
        /// </summary>
        private void EnsureEmptyRowAfterRemove(NotifyingCollection<MailWrapper> owner)
        {
            if (_rmsEncryptionActive)
                return;
            if (owner.Count == 0)
            {
                if (ReferenceEquals(owner, _currentSM))
                {
                    EnsureEmptySmRecipientRow();
                    return;
                }

                if (ReferenceEquals(owner, _currentDP))
                {
                    owner.AddNotifyingItem(new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { AddressType = MailAddressType.To });
                }
                return;
            }

            if (owner.All(m => !string.IsNullOrWhiteSpace(m.Address)))
            {
                owner.AddNotifyingItem(new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { AddressType = MailAddressType.To });
            }
        }

        /// <summary>
        /// Sends all non-blank SM and DP recipients, with DP entries expanded as in ReceiversDP.
        /// Does nothing without a RecipientSync or under RMS encryption.
        /// </summary>
        private void SyncRecipientsToOutlook()
        {
            if (_rmsEncryptionActive)
                return;
            RecipientSync?.SyncRecipients(ReceiversSM.Concat(ReceiversDP).ToList());
        }

        #endregion

        #region Command bindings

        private ICommand _validateSMCommand;

        /// <summary>
        /// Each command is created on first read and cached, so the view and StartProcess share one
        /// instance. SM rows are validated by their raw address.
        /// </summary>
        public ICommand ValidateSMCommand
        {
            get
            {
                if (_validateSMCommand == null)
                {
                    _validateSMCommand = new RelayCommand((p) => { StartRetrieval(_currentSM, (s) => s.Address); }, p => CanRetrievalStart(_currentSM));
                }

                return _validateSMCommand;
            }
        }

        private ICommand _validateDPCommand;

        /// <summary>
        /// DP rows are validated by the address GetEboksMailAddress builds from the current
        /// signature and material choices.
        /// </summary>
        public ICommand ValidateDPCommand
        {
            get
            {
                if (_validateDPCommand == null)
                {
                    _validateDPCommand = new RelayCommand((p) => { StartRetrieval(_currentDP, GetEboksMailAddress); }, p => CanRetrievalStart(_currentDP));
                }

                return _validateDPCommand;
            }
        }

        /// <summary>
        /// Turns a DP entry into a mail address. With a signature request the signature suffix is
        /// appended. Otherwise entries shorter than 10 characters use the selected Cvr material and
        /// longer ones the Cpr material, whose name becomes a label before digitalpostdomain.
        /// Example: an 8-character entry with a Cvr material named M gives the entry, '@', 'M.' and
        /// digitalpostdomain. Without a selected material the label is left out.
        /// </summary>
        private string GetEboksMailAddress(MailWrapper mail)
        {
            if (RequestEboksSignature)
            {
                return mail.Address + digitalpostsignaturedomain;
            }
            else
            {
                if (mail.Address.Length < 10)
                {
                    return mail.Address + "@" + (SelectedCvrMaterialNumber != null ? SelectedCvrMaterialNumber.Name + "." : "") + digitalpostdomain;
                }
                else
                {
                    return mail.Address + "@" + (SelectedCprMaterialNumber != null ? SelectedCprMaterialNumber.Name + "." : "") + digitalpostdomain;
                }
            }
        }

        private ICommand _approveAllExternalRecipientsCommand;

        /// <summary>
        /// Ticks the approval box on every row in both lists where the box is visible. The command
        /// is always executable.
        /// </summary>
        public ICommand ApproveAllExternalRecipientsCommand
        {
            get
            {
                if (_approveAllExternalRecipientsCommand == null)
                {
                    _approveAllExternalRecipientsCommand = new RelayCommand((p) =>
                    {
                        new[] { _currentSM, _currentDP }
                        .SelectMany(a => a).ToList()
                        .ForEach(m =>
                        {
                            if (m.ExternalApprovedCheckedVisible)
                            {
                                m.ExternalApprovedChecked = true;
                            }
                        });
                    }, p => true);
                }

                return _approveAllExternalRecipientsCommand;
            }
        }

        private ICommand _externalRecipientsTlsRemoveAllCommand;

        /// <summary>
        /// Removes each SM row whose data is TLS or lower through RemoveRecipient, so each removal
        /// also re-syncs recipients. The rows are collected first because removal changes the list.
        /// </summary>
        public ICommand ExternalRecipientsTlsRemoveAllCommand
        {
            get
            {
                if (_externalRecipientsTlsRemoveAllCommand == null)
                {
                    _externalRecipientsTlsRemoveAllCommand = new RelayCommand((p) =>
                    {
                        var mails = _currentSM.Where(w => w?.RetrievedData?.TlsOrLower() ?? false).ToList();
                        foreach (var mail in mails)
                        {
                            RemoveRecipient(mail, "sm");
                        }
                    }, p => true);
                }

                return _externalRecipientsTlsRemoveAllCommand;
            }
        }

        private ICommand _removeRecipientCommand;

        /// <summary>
        /// Removes the row passed as parameter from whichever list holds it. Parameters that are
        /// not a MailWrapper, and blank rows, are refused.
        /// </summary>
        public ICommand RemoveRecipientCommand
        {
            get
            {
                if (_removeRecipientCommand == null)
                {
                    _removeRecipientCommand = new RelayCommand(
                        (p) =>
                        {
                            if (!(p is MailWrapper mail))
                            {
                                return;
                            }

                            if (_currentSM.Contains(mail))
                            {
                                RemoveRecipient(mail, "sm");
                            }
                            else if (_currentDP.Contains(mail))
                            {
                                RemoveRecipient(mail, "dp");
                            }
                        },
                        (p) =>
                        {
                            return p is MailWrapper mail && !string.IsNullOrWhiteSpace(mail.Address);
                        }
                    );
                }

                return _removeRecipientCommand;
            }
        }

        private ICommand _startAdressebogCommand;

        /// <summary>
        /// Opens the address book and adds every checked entry as a To row in the SM list.
        /// Inserting at the first blank row's index places the new rows before it, so the blank row
        /// stays below them; without a blank row they are appended. Blocked under RMS encryption.
        /// </summary>
        public ICommand StartAdressebogCommand
        {
            get
            {
                if (_startAdressebogCommand == null)
                {
                    _startAdressebogCommand = new RelayCommand((p) =>
                    {
                        if (_rmsEncryptionActive)
                            return;
                        var adb = AdressebogWindow.CreateInstance(_uiStringProvider, _searchProvider);
                        if (adb.ShowForResult() ?? false)
                        {
                            IEnumerable<MailRecipient> res = adb.CheckedItems;

                            if (res.Any())
                            {
                                var wrappedRes = res.Select(c => new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { Address = c.MailAddress, AddressType = MailAddressType.To });

                                //Add after first empty element
                                var firstEmpty = _currentSM.FirstOrDefault(mw => string.IsNullOrWhiteSpace(mw.Address));
                                if (firstEmpty != null)
                                {
                                    _currentSM.InsertNotifyingItems(_currentSM.IndexOf(firstEmpty), wrappedRes);
                                }
                                else
                                {
                                    _currentSM.AddNotifyingItems(wrappedRes);
                                }
                            }
                        }
                    }, (p) => { return !_rmsEncryptionActive; });
                }

                return _startAdressebogCommand;
            }
        }

        private ICommand _startCprCvrListCheckCommand;

        /// <summary>
        /// Requires a sender, then opens the list-check window with the sender's address. The
        /// window's ValidData is split on ';' with empty parts dropped, and ForceValidItems marks
        /// each part valid in the DP list.
        /// </summary>
        public ICommand StartCprCvrListCheckCommand
        {
            get
            {
                if (_startCprCvrListCheckCommand == null)
                {
                    _startCprCvrListCheckCommand = new RelayCommand((p) =>
                    {
                        if (SelectedSender == null)
                        {
                            System.Windows.MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            return;
                        }

                        var window = CprCvrListCheckWindow.CreateInstance(_searchProvider, _ngDpLookup, SelectedSender.MailAddress, null);
                        if (window.ShowForResult() ?? false)
                        {
                            var elements = window.ValidData().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            ForceValidItems(elements);
                        }
                    }, (p) => { return true; });
                }

                return _startCprCvrListCheckCommand;
            }
        }

        /// <summary>
        /// Non-blank SM rows, each as its address, address type and retrieved data.
        /// </summary>
        public Tuple<String, MailAddressType, MailInfo>[] ReceiversSM
        {
            get
            {
                return _currentSM.Where(sm => !string.IsNullOrWhiteSpace(sm.Address)).Select(sm => Tuple.Create(sm.Address, sm.AddressType, sm.RetrievedData)).ToArray();
            }
        }

        /// <summary>
        /// Entries containing '@' pass through as typed. Others are expanded by
        /// GetEboksMailAddress, using the signature and material choices current when the property
        /// is read.
        /// </summary>
        public Tuple<String, MailAddressType, MailInfo>[] ReceiversDP
        {
            get
            {
                return _currentDP.Where(dp => !string.IsNullOrWhiteSpace(dp.Address)).Select(dp => dp.Address.Contains("@") ? Tuple.Create(dp.Address, dp.AddressType, dp.RetrievedData) : Tuple.Create(GetEboksMailAddress(dp), dp.AddressType, dp.RetrievedData)).ToArray();
            }
        }

        public ObservableCollection<MailWrapper> CurrentReceiversSM
        {
            get
            {
                return _currentSM;
            }
        }

        public ObservableCollection<MailWrapper> CurrentReceiversDP
        {
            get
            {
                return _currentDP;
            }
        }

        /// <summary>
        /// Adds a blank To row only when the SM list is completely empty and RMS encryption is off.
        /// </summary>
        public void EnsureEmptySmRecipientRow()
        {
            if (_rmsEncryptionActive || _currentSM == null || _currentSM.Count > 0)
            {
                return;
            }

            _currentSM.AddNotifyingItem(new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow)
            {
                AddressType = MailAddressType.To
            });
        }

        /// <summary>
        /// Replacing the collection also announces the material lists and the visibility properties
        /// that depend on them.
        /// </summary>
        public ObservableCollection<SecureMailBox> Senders
        {
            get
            {
                return _mailBoxes;
            }
            private set
            {
                _mailBoxes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Senders"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CvrMaterialNumbers"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CprMaterialNumbers"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EboksVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DigitalPostVisible"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PictureVisible"));
            }
        }

        public SecureMailBox SelectedSender
        {
            get
            {
                return _selectedSender;
            }
            // Changing the sender resets validation in both lists, because rows are validated on
            // behalf of SelectedSender.MailAddress. The rest of the work passes the sender to the
            // sub-view-models, picks the first material of each kind and announces dependent
            // properties. That work is queued at Background priority when a WPF dispatcher exists
            // and runs inline otherwise.
            set
            {
                _selectedSender = value;
                ResetValidations(true, true);

                //Wait on be done due to triggers on item changes
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        if (NgDpViewModel != null) { NgDpViewModel.SelectedSender = _selectedSender; }
                        if (MitdkViewModel != null) { MitdkViewModel.SelectedSender = _selectedSender; }
                        // The lists are sorted, so the first entry has the lowest Order. Setting
                        // each material resets DP validations once more.
                        SelectedCprMaterialNumber = CprMaterialNumbers.FirstOrDefault();
                        SelectedCvrMaterialNumber = CvrMaterialNumbers.FirstOrDefault();

                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedSender"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CvrMaterialNumbers"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CprMaterialNumbers"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EboksMaterialNumbersVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DigitalPostVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EboksVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkVisible"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PictureVisible"));
                        _viewInfo?.AdjustTabs();
                    }));
                }
                else
                {
                    if (NgDpViewModel != null) { NgDpViewModel.SelectedSender = _selectedSender; }
                    if (MitdkViewModel != null) { MitdkViewModel.SelectedSender = _selectedSender; }
                    SelectedCprMaterialNumber = CprMaterialNumbers.FirstOrDefault();
                    SelectedCvrMaterialNumber = CvrMaterialNumbers.FirstOrDefault();

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedSender"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CvrMaterialNumbers"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CprMaterialNumbers"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EboksMaterialNumbersVisible"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DigitalPostVisible"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EboksVisible"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NgDpVisible"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MitdkVisible"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PictureVisible"));
                    _viewInfo?.AdjustTabs();
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read: the sender's Cvr materials ordered by Order, with a
        /// missing Order last, then by name. Example: orders 2, none and 1 come out as 1, 2, none.
        /// Empty when no sender is selected.
        /// </summary>
        public List<EboksMaterialType> CvrMaterialNumbers
        {
            get
            {
                if (SelectedSender == null)
                {
                    return new List<EboksMaterialType>();
                }

                return SelectedSender.EboksMaterialTypes.Where(e => e.Cvr).OrderBy(e => e.Order.GetValueOrDefault(int.MaxValue)).ThenBy(e => e.Name).ToList();
            }
        }

        public EboksMaterialType SelectedCvrMaterialNumber
        {
            get { return _selectedCvrMaterialNumber; }
            // A different material changes the expanded DP addresses, so DP statuses are reset.
            set
            {
                _selectedCvrMaterialNumber = value;
                ResetValidations(false, true);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedCvrMaterialNumber"));
            }
        }

        /// <summary>
        /// Same ordering as CvrMaterialNumbers, for materials marked Cpr.
        /// </summary>
        public List<EboksMaterialType> CprMaterialNumbers
        {
            get
            {
                if (SelectedSender == null)
                {
                    return new List<EboksMaterialType>();
                }

                return SelectedSender.EboksMaterialTypes.Where(e => e.Cpr).OrderBy(e => e.Order.GetValueOrDefault(int.MaxValue)).ThenBy(e => e.Name).ToList();
            }
        }

        public EboksMaterialType SelectedCprMaterialNumber
        {
            get { return _selectedCprMaterialNumber; }
            set
            {
                _selectedCprMaterialNumber = value;
                ResetValidations(false, true);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedCprMaterialNumber"));
            }
        }

        public bool ShowLoading
        {
            get
            {
                return _showLoading;
            }
            private set
            {
                _showLoading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowLoading"));
            }
        }

        /// <summary>
        /// Returns every non-blank SM row when approval is required and at least one row still has
        /// a visible, unticked approval box; otherwise an empty array. When a dispatcher exists the
        /// reorder is only queued, so the rows may be returned in their order before that sort.
        /// </summary>
        public MailWrapper[] MailAddressListIfExternalApprovalIsMissing
        {
            get
            {
                ReorderMailWithRegardsToValidation();

                var validAddresses = _currentSM.Where(m => !string.IsNullOrWhiteSpace(m.Address)).ToArray();

                if (_dataAccess.ExternalRecipientsRequireApproval && validAddresses.Any(w => w.ExternalApprovedCheckedVisible && !w.ExternalApprovedChecked))
                {
                    return validAddresses;
                }

                return Array.Empty<MailWrapper>();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public methods

        /// <summary>
        /// Only the SM list is inspected, and rows whose approval box is hidden count as approved.
        /// </summary>
        private bool AllExternalAddressesAreChecked()
        {
            return new[] { _currentSM }.All(a => a.All(w => !w.ExternalApprovedCheckedVisible || w.ExternalApprovedChecked));
        }

        /// <summary>
        /// Blank rows pass; every other row in both lists must be DoneValid.
        /// </summary>
        public bool AllAddressesHaveBeenValidated()
        {
            return new[] { _currentSM, _currentDP }.All(a => a.All(w => string.IsNullOrWhiteSpace(w.Address) || w.Status == RetrievalStatus.DoneValid));
        }

        /// <summary>
        /// Any non-blank DP row makes this false, as does an SM row whose data is missing or not
        /// internal.
        /// </summary>
        public bool AllAddressesAreInternal()
        {
            return _currentSM.All(w => string.IsNullOrWhiteSpace(w.Address) || (w.RetrievedData?.IsInternalDomain ?? false)) && _currentDP.All(w => string.IsNullOrWhiteSpace(w.Address));
        }

        /// <summary>
        /// Marks each entity as a valid Eboks recipient without contacting the validator. If no DP
        /// row matches, a new row is inserted at the top, marked, and the DP list re-sorted. The
        /// MailInfo carries only the entity as address, IsEboks set and an empty EboksInfo.
        /// </summary>
        public void ForceValidItems(List<string> entities)
        {
            foreach (var entity in entities)
            {
                // Every DP row with the address, ignoring case, is marked.
                var existing = _currentDP.Where(c => entity.Equals(c.Address, StringComparison.InvariantCultureIgnoreCase)).ToList();
                if (existing.Any())
                {
                    existing.ForEach(e => e.SetDone(new MailInfo() { EboksInfo = new EboksInfo() { }, IsEboks = true, MailAddress = entity }));
                }
                else
                {
                    MailWrapper mailWrapper = new MailWrapper(_dataAccess.ExternalRecipientsRequireApproval, _dataAccess.ExternalRecipientsTlsDisplayInYellow) { Address = entity };
                    _currentDP.InsertNotifyingItem(0, mailWrapper);
                    mailWrapper.SetDone(new MailInfo() { EboksInfo = new EboksInfo() { }, IsEboks = true, MailAddress = entity });
                    _currentDP.ReOrder(m => RetrivalStatusToOrderIndex(m));
                }
            }
        }

        /// <summary>
        /// Starts validation automatically only outside minimal mode, with a sender chosen and at
        /// least one recipient or accepted NgDp or Mitdk contact point.
        /// </summary>
        public void AutoStartProcessIfMinimumOneAddressIsSpecified()
        {
            if (_selectedSender != null && MinimumOneAddressIsSpecified() && !_minimalGui)
            {
                StartProcess();
            }
        }

        public bool MinimumOneAddressIsSpecified()
        {
            // Counts any non-blank row in either list, or any accepted contact point in a
            // sub-view-model; null sub-view-models count as none.
            return new[] { _currentSM, _currentDP }.Any(a => a.Any(w => !string.IsNullOrWhiteSpace(w.Address))) || (NgDpViewModel?.NgDpAcceptedContactPoints?.Count > 0 || MitdkViewModel?.MitdkAcceptedContactPoints?.Count > 0);
        }

        /// <summary>
        /// True when the DP list has at least one non-blank row.
        /// </summary>
        public bool EboksAddressesSpecified()
        {
            return new[] { _currentDP }.Any(a => a.Any(w => !string.IsNullOrWhiteSpace(w.Address)));
        }

        /// <summary>
        /// Blocking validation entry point. It waits for initialization and runs both validate
        /// commands directly, so their CanExecute is not consulted. It then waits for all rows to
        /// finish and returns CheckValidationResult.
        /// </summary>
        public override bool StartProcess()
        {
            WaitOnInitializeDone();

            // Without a sender no row is started, so there would be nothing to wait for.
            if (SelectedSender == null)
            {
                return false;
            }

            // Replaces the calling thread's context with a plain SynchronizationContext, whose
            // Post queues work to the thread pool rather than to a UI dispatcher.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            ValidateSMCommand.Execute(null);
            ValidateDPCommand.Execute(null);
            WaitOnRetrivalDone();
            return CheckValidationResult();
        }

        /// <summary>
        /// Polls every 100 ms with no timeout. The senders continuation sets the flag on its
        /// failure, cancel and success paths.
        /// </summary>
        public void WaitOnInitializeDone()
        {
            while (!_initializationDone)
            {
                Thread.Sleep(100);
            }
        }

        #endregion
    }
}
