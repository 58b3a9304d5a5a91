/*
 * Connects a ViewModel to a web-view window: the page calls Invoke with a method name and JSON
 * parameters, and each handler changes the ViewModel or the toggle settings in IDataAccess before
 * returning a fresh MainWindowStateDto. Submit, cancel and save-and-return return a
 * SubmitResultDto instead. CreateInstance builds the ViewModel and waits on its initialization,
 * and ShowDialog opens ModernWebViewWindow and returns the result recorded by RequestClose.
 * Recipient rows travel to the page with "sm-N" or "dp-N" ids from MapRecipients, which
 * ResolveRecipient turns back into ViewModel rows. After the dialog ends, the read-only properties
 * expose the chosen sender, receivers and header info to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Model.NgDP;
using Model.Mitdk;
using Newtonsoft.Json.Linq;

namespace ValidationForm.ModernUi
{
    public sealed class ModernMainWindowHost : IModernUiHost
    {
        /// <summary>
        /// Holds all form state; every Invoke handler reads or changes it, and BuildState snapshots
        /// it.
        /// </summary>
        private readonly ViewModel _viewModel;
        private readonly IUiStringProvider _uiStringProvider;
        /// <summary>
        /// Supplies the secure-mail toggle flags, which BuildState reports and SetSecureMailActive
        /// writes.
        /// </summary>
        private readonly IDataAccess _dataAccess;
        /// <summary>
        /// May be null; it is invoked only after the toggle value has actually been written.
        /// </summary>
        private readonly Action _onSecureMailToggleChanged;
        /// <summary>
        /// Kept separately because BuildState reports this subject rather than one read back from
        /// the ViewModel.
        /// </summary>
        private readonly string _subject;
        /// <summary>
        /// Set only by RequestClose and never reset to false.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// Starts as Cancel, so ShowDialog reports Cancel when the window closes without any
        /// RequestClose call.
        /// </summary>
        private DialogResult _dialogResult = DialogResult.Cancel;

        private ModernMainWindowHost(ViewModel viewModel, IUiStringProvider uiStringProvider, IDataAccess dataAccess, Action onSecureMailToggleChanged, string subject)
        {
            _viewModel = viewModel;
            _uiStringProvider = uiStringProvider;
            _dataAccess = dataAccess;
            _onSecureMailToggleChanged = onSecureMailToggleChanged;
            _subject = subject;
        }

        public string SurfaceName => "MainWindow";

        public string WindowTitle => _viewModel.Title;

        public DialogResult DialogResult => _dialogResult;

        public bool IsClosed => _isClosed;

        public SecureMailBox SelectedSender => _viewModel.SelectedSender;

        public Tuple<string, MailAddressType, MailInfo>[] ReceiversSM => _viewModel.ReceiversSM;

        public Tuple<string, MailAddressType, MailInfo>[] ReceiversDP => _viewModel.ReceiversDP;

        public MailWrapper[] MailAddressListIfExternalApprovalIsMissing => _viewModel.MailAddressListIfExternalApprovalIsMissing;

        /// <summary>
        /// Null when the ViewModel has no NgDp sub-view-model.
        /// </summary>
        public NgDpMessageHeaderInfo NgDpMessageHeaderInfo => _viewModel.NgDpViewModel?.NgDpMessageHeaderInfo;

        /// <summary>
        /// Null when any link in the chain is missing, for example when no sender contact point is
        /// selected.
        /// </summary>
        public string NgDpSenderSecureMailbox => _viewModel.NgDpViewModel?.NgDpSelectedSenderContactPoint?.Item?.SecureMailBoxMailAddress;

        /// <summary>
        /// Null when the ViewModel has no Mitdk sub-view-model.
        /// </summary>
        public MitdkMessageHeaderInfo MitdkMessageHeaderInfo => _viewModel.MitdkViewModel?.MitdkMessageHeaderInfo;

        /// <summary>
        /// Builds a new object on each read and returns null while no main document is selected or
        /// the selection is blank.
        /// </summary>
        public EboksHeaderInfo EboksHeaderInfo =>
            string.IsNullOrWhiteSpace(_viewModel.SelectedMainDocument)
                ? null
                : new EboksHeaderInfo
                {
                    MainDocumentFile = _viewModel.SelectedMainDocument
                };

        public static ModernMainWindowHost CreateInstance(
            string version,
            IDataAccess dataAccess,
            IUiStringProvider uiStringProvider,
            IRecipientSearchProvider searchProvider,
            IRecipientValidator validator,
            System.Threading.Tasks.Task<IEnumerable<SecureMailBox>> sendersTask,
            INgDpLookup ngDpLookup,
            NgDpMessageHeaderInfo ngDpMessageHeaderInfo,
            IMitdkLookup mitdkLookup,
            MitdkMessageHeaderInfo mitdkMessageHeaderInfo,
            string subject,
            bool onlyInternalRecipientsAllowedNgDp,
            bool onlyInternalRecipientsAllowedMitdk,
            List<string> mainDocumentList,
            Tuple<string, MailAddressType>[] initialReceivers = null,
            IOutlookRecipientSync recipientSync = null,
            Action onSecureMailToggleChanged = null,
            bool rmsEncryptionActive = false,
            string rmsEncryptionLabelName = null,
            IRecipientSuggestionSource suggestionSource = null)
        {
            // A fresh ModernLiveViewInfo is created on each call, so hosts never share one.
            var liveViewInfo = new ModernLiveViewInfo();
            // The ViewModel is always built with isFullGui set to true and with its own
            // ModernLiveViewInfo.
            var viewModel = new ViewModel(version, dataAccess, uiStringProvider, searchProvider, validator, sendersTask, ngDpLookup, ngDpMessageHeaderInfo, mitdkLookup, mitdkMessageHeaderInfo, subject, onlyInternalRecipientsAllowedNgDp, onlyInternalRecipientsAllowedMitdk, liveViewInfo, mainDocumentList, initialReceivers, rmsEncryptionActive, rmsEncryptionLabelName, isFullGui: true, suggestionSource: suggestionSource)
            {
                RecipientSync = recipientSync
            };
            // This call completes before the host exists, so no Invoke from the page can reach the
            // ViewModel before it does.
            viewModel.WaitOnInitializeDone();
            // Only the string provider, data access, toggle callback and subject are kept beside
            // the ViewModel; the other arguments go only to the ViewModel.
            return new ModernMainWindowHost(viewModel, uiStringProvider, dataAccess, onSecureMailToggleChanged, subject);
        }

        public static DialogResult ShowDialog(ModernMainWindowHost host)
        {
            // The window receives the host itself and calls back into Invoke, GetState and
            // SearchRecipientsAsync through it.
            var window = new ModernWebViewWindow(host);
            window.ShowDialog();
            // The return value of window.ShowDialog is ignored; the result is whatever
            // RequestClose last recorded, or Cancel if it was never called.
            return host.DialogResult;
        }

        /// <summary>
        /// Only records the result and sets IsClosed; nothing in this method closes the window.
        /// </summary>
        public void RequestClose(DialogResult result)
        {
            _dialogResult = result;
            _isClosed = true;
        }

        public object GetState()
        {
            return BuildState();
        }

        public System.Threading.Tasks.Task<IReadOnlyList<AddressSuggestion>> SearchRecipientsAsync(string query)
        {
            // Passes CancellationToken.None, so a search that has started cannot be cancelled from
            // here.
            return _viewModel.GetRecipientSuggestionsAsync(query, System.Threading.CancellationToken.None);
        }

        public object Invoke(string method, JObject parameters)
        {
            // Method names are matched without regard to case, so "GetState" and "getstate" are
            // the same. A null name becomes empty and falls through to the NotSupportedException.
            switch ((method ?? string.Empty).ToLowerInvariant())
            {
                case "ready":
                case "getstate":
                    return BuildState();
                case "setselectedsender":
                    return SetSelectedSender(parameters);
                case "setexternalapproved":
                    return SetExternalApproved(parameters);
                case "setrecipientfield":
                    return SetRecipientField(parameters);
                case "removerecipient":
                    return RemoveRecipient(parameters);
                case "validatesm":
                    return ValidateSm();
                case "openaddressbook":
                    return OpenAddressbook();
                case "approveallexternal":
                    // These two commands run without a CanExecute check; a null command is skipped
                    // and the current state is still returned.
                    _viewModel.ApproveAllExternalRecipientsCommand?.Execute(null);
                    return BuildState();
                case "removetlsrecipients":
                    _viewModel.ExternalRecipientsTlsRemoveAllCommand?.Execute(null);
                    return BuildState();
                case "setsecuremailactive":
                    return SetSecureMailActive(parameters);
                case "submit":
                    return TrySubmit();
                case "cancel":
                    RequestClose(DialogResult.Cancel);
                    // Cancel reports Success true because closing always succeeds; only the submit
                    // checks can fail.
                    return new SubmitResultDto { Success = true, DialogResult = "Cancel" };
                case "saveandreturn":
                    return TrySaveAndReturn();
                default:
                    throw new NotSupportedException("Unknown modern UI method: " + method);
            }
        }

        /// <summary>
        /// Creates a complete new snapshot on every call. Null sender or document lists become
        /// empty lists, and the NgDp and Mitdk flags are false when their sub-view-model is null.
        /// Blank recipient rows are included only while recipient editing is enabled.
        /// </summary>
        private MainWindowStateDto BuildState()
        {
            var ngDpVisible = _viewModel.NgDpViewModel?.NgDpVisible ?? false;
            var mitdkVisible = _viewModel.MitdkViewModel?.MitdkVisible ?? false;
            return new MainWindowStateDto
            {
                Surface = SurfaceName,
                Version = _viewModel.Version,
                Subject = _subject,
                Title = _viewModel.Title,
                Loading = _viewModel.ShowLoading,
                LoadingLabel = _viewModel.LoadingLabel,
                SenderSelectionEnabled = _viewModel.SenderSelectionIsEnabled,
                SelectedSenderMailAddress = _viewModel.SelectedSender?.MailAddress,
                Senders = _viewModel.Senders?.Select(s => new SecureMailboxDto
                {
                    MailAddress = s.MailAddress,
                    Name = s.Name,
                    OwnMailBox = s.OwnMailBox
                }).ToList() ?? new List<SecureMailboxDto>(),
                RecipientsSm = MapRecipients(_viewModel.CurrentReceiversSM, "sm", _viewModel.RecipientEditingIsEnabled),
                RecipientsDp = MapRecipients(_viewModel.CurrentReceiversDP, "dp", _viewModel.RecipientEditingIsEnabled),
                EboksVisible = _viewModel.EboksVisible,
                DigitalPostVisible = _viewModel.DigitalPostVisible,
                NgDpVisible = ngDpVisible,
                MitdkVisible = mitdkVisible,
                AddressbookVisible = _viewModel.AddressbookVisible,
                AddressbookEnabled = _viewModel.AddressbookEnabled,
                RequestEboksSignatureVisible = _viewModel.RequestEboksSignatureVisible,
                SupportMainDocument = _viewModel.SupportMainDocument,
                MainDocumentList = _viewModel.MainDocumentList ?? new List<string>(),
                SelectedMainDocument = _viewModel.SelectedMainDocument,
                ExternalRecipientsRequireApproval = _viewModel.ExternalRecipientsRequireApproval,
                ExternalRecipientsAllowApprovalOfAll = _viewModel.ExternalRecipientsAllowApprovalOfAll,
                ExternalRecipientsTlsRemoveAll = _viewModel.ExternalRecipientsTlsRemoveAll,
                ValidateSmEnabled = CanValidateSm(),
                NgDpTabConfigured = _viewModel.NgDpTabConfigured,
                MitdkTabConfigured = _viewModel.MitdkTabConfigured,
                EboksTabConfigured = _viewModel.EboksTabConfigured,
                SecureMailActive = _dataAccess.ToggleButtonSecureIsActive,
                SecureMailToggleVisible = _dataAccess.ToggleButtonFeatureEnabled,
                SecureMailToggleLocked = _dataAccess.ToggleButtonFeatureLockButtonToDefaultValue,
                RmsEncryptionBannerVisible = _viewModel.RmsEncryptionBannerVisible,
                RmsEncryptionMessage = _viewModel.RmsEncryptionMessage,
                RecipientEditingEnabled = _viewModel.RecipientEditingIsEnabled,
                RecipientTypeaheadEnabled = _viewModel.RecipientTypeaheadEnabled,
                Labels = BuildLabels()
            };
        }

        /// <summary>
        /// The keys are the names the page receives in Labels; each value is read from the
        /// ViewModel at snapshot time.
        /// </summary>
        private Dictionary<string, string> BuildLabels()
        {
            return new Dictionary<string, string>
            {
                ["textSender"] = _viewModel.TextSender,
                ["textReceiver"] = _viewModel.TextReceiver,
                ["textReceiverSmLabel"] = _viewModel.TextReceiverLabel,
                ["textReceiverHeader1"] = _viewModel.TextReceiverHeader1,
                ["textReceiverHeader2"] = _viewModel.TextReceiverHeader2,
                ["textValidateSm"] = _viewModel.TextValidateSM,
                ["textSmTooltip"] = _viewModel.TextSMTooltip,
                ["textOK"] = _viewModel.TextOK,
                ["textCancel"] = _viewModel.TextCancel,
                ["textSaveAndReturn"] = _viewModel.TextSaveAndReturn,
                ["textAdressebog"] = _viewModel.TextAdressebog
            };
        }

        /// <summary>
        /// True when at least one SM row has a non-blank address that is neither DoneValid nor
        /// DoneNotValid. Example: one DoneValid row plus one blank row gives false, and adding one
        /// row with an unchecked address gives true.
        /// </summary>
        private bool CanValidateSm()
        {
            var receivers = _viewModel.CurrentReceiversSM;
            return receivers != null && receivers.Count > 0 &&
                   receivers.Any(mi => !string.IsNullOrWhiteSpace(mi.Address) &&
                                       mi.Status != RetrievalStatus.DoneValid &&
                                       mi.Status != RetrievalStatus.DoneNotValid);
        }

        /// <summary>
        /// Ids are "channel-index" positions in the underlying collection, which ResolveRecipient
        /// indexes directly, also when blank rows are dropped.
        /// </summary>
        private static IList<RecipientDto> MapRecipients(IEnumerable<MailWrapper> recipients, string channel, bool includeEmptyRows)
        {
            var all = recipients?.ToList() ?? new List<MailWrapper>();
            // Example: rows [a, "", b] with editing disabled keep [a, b], which get the ids "sm-0"
            // and "sm-2" because IndexOf searches the unfiltered list.
            var items = includeEmptyRows
                ? all
                : all.Where(item => !string.IsNullOrWhiteSpace(item.Address)).ToList();
            var result = new List<RecipientDto>();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                result.Add(new RecipientDto
                {
                    Id = channel + "-" + all.IndexOf(item).ToString(),
                    Channel = channel,
                    Address = item.Address ?? string.Empty,
                    AddressType = item.AddressType.ToString(),
                    Name = item.Name,
                    Status = item.Status.ToString(),
                    ExternalApprovedChecked = item.ExternalApprovedChecked,
                    ExternalApprovedCheckedVisible = item.ExternalApprovedCheckedVisible,
                    ShowWarningOnTls = item.ShowWarningOnTls()
                });
            }

            return result;
        }

        private MainWindowStateDto SetSelectedSender(JObject parameters)
        {
            // While RMS encryption is active, the sender cannot be changed and the call only
            // returns the current state.
            if (_viewModel.RmsEncryptionActive)
            {
                return BuildState();
            }

            var mailAddress = parameters?.Value<string>("mailAddress");
            if (!string.IsNullOrWhiteSpace(mailAddress))
            {
                // The address is matched without regard to case. An address that matches no
                // sender, or a null Senders list, sets SelectedSender to null, whereas a blank
                // address leaves the sender unchanged.
                _viewModel.SelectedSender = _viewModel.Senders?.FirstOrDefault(s =>
                    string.Equals(s.MailAddress, mailAddress, StringComparison.OrdinalIgnoreCase));
            }

            return BuildState();
        }

        private MainWindowStateDto SetExternalApproved(JObject parameters)
        {
            var id = parameters?.Value<string>("id");
            // A missing or non-true "checked" value unchecks the row. Unlike field edits, this
            // works even while recipient editing is disabled.
            var isChecked = parameters?.Value<bool?>("checked") == true;
            var recipient = ResolveRecipient(id);
            if (recipient != null)
            {
                recipient.ExternalApprovedChecked = isChecked;
            }

            return BuildState();
        }

        private MainWindowStateDto SetRecipientField(JObject parameters)
        {
            if (!_viewModel.RecipientEditingIsEnabled)
            {
                return BuildState();
            }

            var id = parameters?.Value<string>("id");
            var field = parameters?.Value<string>("field");
            var value = parameters?.Value<string>("value");
            var recipient = ResolveRecipient(id);
            if (recipient != null)
            {
                // Only "address" and "addressType" are handled; any other field name, or a type
                // name that cannot be parsed, changes nothing.
                if (string.Equals(field, "address", StringComparison.OrdinalIgnoreCase))
                {
                    recipient.Address = value ?? string.Empty;
                }
                else if (string.Equals(field, "addressType", StringComparison.OrdinalIgnoreCase) &&
                         Enum.TryParse<MailAddressType>(value, true, out var addressType))
                {
                    recipient.AddressType = addressType;
                }
            }

            // Runs even when the id resolved to no row, so every edit request made while editing
            // is enabled leaves an empty SM row available.
            EnsureEmptyRecipientRow();
            return BuildState();
        }

        private MainWindowStateDto RemoveRecipient(JObject parameters)
        {
            if (!_viewModel.RecipientEditingIsEnabled)
            {
                return BuildState();
            }

            var id = parameters?.Value<string>("id");
            var recipient = ResolveRecipient(id);
            if (recipient != null)
            {
                // The channel passed to the ViewModel comes from the id prefix: "dp-" in any case
                // means dp, and anything else means sm.
                var channel = !string.IsNullOrWhiteSpace(id) && id.StartsWith("dp-", StringComparison.OrdinalIgnoreCase) ? "dp" : "sm";
                _viewModel.RemoveRecipient(recipient, channel);
            }

            return BuildState();
        }

        private MainWindowStateDto SetSecureMailActive(JObject parameters)
        {
            if (_dataAccess.ToggleButtonFeatureEnabled && !_dataAccess.ToggleButtonFeatureLockButtonToDefaultValue)
            {
                // A missing or null "active" value counts as true; only an explicit false turns
                // the toggle off.
                _dataAccess.ToggleButtonSecureIsActive = parameters?.Value<bool?>("active") != false;
                _onSecureMailToggleChanged?.Invoke();
            }

            return BuildState();
        }

        private MainWindowStateDto ValidateSm()
        {
            // The command runs only when it exists and its CanExecute allows it; otherwise the
            // call just returns the current state.
            if (_viewModel.ValidateSMCommand != null && _viewModel.ValidateSMCommand.CanExecute(null))
            {
                _viewModel.ValidateSMCommand.Execute(null);
            }

            return BuildState();
        }

        private MainWindowStateDto OpenAddressbook()
        {
            if (_viewModel.StartAdressebogCommand != null && _viewModel.StartAdressebogCommand.CanExecute(null))
            {
                _viewModel.StartAdressebogCommand.Execute(null);
            }

            return BuildState();
        }

        private void EnsureEmptyRecipientRow()
        {
            // Only the SM list is kept with an empty row; the DP list is not touched.
            _viewModel.EnsureEmptySmRecipientRow();
        }

        private MailWrapper ResolveRecipient(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            var parts = id.Split('-');
            // Exactly one '-' with an integer after it is required. Example: "dp-2" gives index 2,
            // while "sm--1" splits into three parts and returns null.
            if (parts.Length != 2 || !int.TryParse(parts[1], out var index))
            {
                return null;
            }

            // Only the exact prefix "dp" selects the DP list; any other prefix selects the SM
            // list.
            var collection = parts[0] == "dp" ? _viewModel.CurrentReceiversDP : _viewModel.CurrentReceiversSM;
            // An index outside the list returns null. Example: "sm-7" with three SM rows returns
            // null.
            return index >= 0 && index < collection.Count ? collection[index] : null;
        }

        /// <summary>
        /// Runs its checks in a fixed order and returns the first failure message, leaving the
        /// dialog open. Only when all checks pass does it remember the sender and the NgDp and
        /// Mitdk contact points, and then it records OK.
        /// </summary>
        private SubmitResultDto TrySubmit()
        {
            if (_viewModel.SelectedSender == null)
            {
                return Fail(_uiStringProvider.GetString("msg_info_sender").Result);
            }

            if (!_viewModel.AllAddressesHaveBeenValidated())
            {
                return Fail(_uiStringProvider.GetString("msg_info_validation_required").Result);
            }

            if (!_viewModel.MinimumOneAddressIsSpecified())
            {
                return Fail(_uiStringProvider.GetString("msg_info_receivers").Result);
            }

            // With signature requested, ten DP receivers pass and eleven fail.
            if (_viewModel.RequestEboksSignature &&
                _viewModel.ReceiversDP.Length > 10)
            {
                return Fail(_uiStringProvider.GetString("msg_max_dpsignaturereceivers").Result);
            }

            var ngDpValidationMessage = _viewModel.ValidateNgDP();
            if (!string.IsNullOrWhiteSpace(ngDpValidationMessage))
            {
                return Fail(ngDpValidationMessage);
            }

            var mitdkValidationMessage = _viewModel.ValidateMitdk();
            if (!string.IsNullOrWhiteSpace(mitdkValidationMessage))
            {
                return Fail(mitdkValidationMessage);
            }

            var externalApprovalMessage = _viewModel.ValidateAllExternalMailAdressesAreChecked();
            if (!string.IsNullOrWhiteSpace(externalApprovalMessage))
            {
                return Fail(externalApprovalMessage);
            }

            _viewModel.RememberSender();
            _viewModel.NgDpViewModel?.NgDpRememberLatestSenderContactPointId();
            _viewModel.MitdkViewModel?.MitdkRememberLatestSenderContactPointId();
            RequestClose(DialogResult.OK);
            return new SubmitResultDto { Success = true, DialogResult = "OK" };
        }

        /// <summary>
        /// Requires only a sender: no validation, receiver or external-approval checks run before
        /// SaveAndReturn is recorded.
        /// </summary>
        private SubmitResultDto TrySaveAndReturn()
        {
            if (_viewModel.SelectedSender == null)
            {
                return Fail(_uiStringProvider.GetString("msg_info_sender").Result);
            }

            _viewModel.RememberSender();
            RequestClose(DialogResult.SaveAndReturn);
            return new SubmitResultDto { Success = true, DialogResult = "SaveAndReturn" };
        }

        /// <summary>
        /// Does not call RequestClose, so IsClosed and the recorded result stay unchanged;
        /// DialogResult "Cancel" here only fills the DTO.
        /// </summary>
        private SubmitResultDto Fail(string message)
        {
            return new SubmitResultDto
            {
                Success = false,
                DialogResult = "Cancel",
                ErrorMessage = message
            };
        }
    }
}
