/*
 * Backs the web-view surface for approving external recipients by turning calls from the page into
 * actions on an ApproveExternalRecipientsViewModel. The page calls Invoke with a method name and
 * JSON parameters. Each action changes the view model and replies with a freshly built state
 * snapshot. In that snapshot, recipients carry ids of the form approve-<index>, which later calls
 * resolve back to list positions. Submit and cancel end in RequestClose, which records the result
 * and sets IsClosed. ShowDialog opens a ModernWebViewWindow on the host, blocks until it closes,
 * and reports whether the result was OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Newtonsoft.Json.Linq;

namespace ValidationForm.ModernUi
{
    public sealed class ModernApproveExternalHost : IModernUiHost
    {
        private readonly ApproveExternalRecipientsViewModel _viewModel;
        private bool _isClosed;
        /// <summary>
        /// Starts as Cancel, so closing the window without a submit or cancel call counts as
        /// Cancel.
        /// </summary>
        private DialogResult _dialogResult = DialogResult.Cancel;

        private ModernApproveExternalHost(ApproveExternalRecipientsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public string SurfaceName
        {
            get { return "ApproveExternalRecipients"; }
        }

        public string WindowTitle
        {
            get { return "IXNEBEX Add-In — Godkend eksterne modtagere"; }
        }

        public DialogResult DialogResult
        {
            get { return _dialogResult; }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
        }

        public bool RemovedTlsRecipients
        {
            get { return _viewModel.RemovedTlsRecipeints; }
        }

        public static ModernApproveExternalHost CreateInstance(
            IDataAccess dataAccess,
            MailWrapper[] addressesToApprove,
            IOutlookRecipientSync recipientSync = null,
            Action<MailWrapper> onRemoveFromParent = null,
            Func<IReadOnlyList<Tuple<string, MailAddressType, MailInfo>>> getRecipientsForSync = null,
            bool rmsEncryptionActive = false,
            string rmsEncryptionLabelName = null)
        {
            return new ModernApproveExternalHost(
                new ApproveExternalRecipientsViewModel(
                    dataAccess,
                    addressesToApprove,
                    recipientSync,
                    onRemoveFromParent,
                    getRecipientsForSync,
                    rmsEncryptionActive,
                    rmsEncryptionLabelName));
        }

        /// <summary>
        /// True only when the host ended with OK, which TrySubmit sets on success.
        /// </summary>
        public static bool ShowDialog(ModernApproveExternalHost host)
        {
            var window = new ModernWebViewWindow(host);
            window.ShowDialog();
            return host.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Only records the outcome and the closed flag. It does not close any window itself.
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

        public object Invoke(string method, JObject parameters)
        {
            // Matching ignores case. A null method becomes empty and, like any unknown name,
            // throws NotSupportedException.
            switch ((method ?? string.Empty).ToLowerInvariant())
            {
                // ready and getstate both just return the current state.
                case "ready":
                case "getstate":
                    return BuildState();
                case "setexternalapproved":
                    return SetExternalApproved(parameters);
                case "approveallexternal":
                    // Runs only if the command exists, and the state is returned either way.
                    _viewModel.ApproveAllExternalRecipientsCommand?.Execute(null);
                    return BuildState();
                case "removetlsrecipients":
                    _viewModel.ExternalRecipientsTlsRemoveAllCommand?.Execute(null);
                    return BuildState();
                case "removerecipient":
                    return RemoveRecipient(parameters);
                case "submit":
                    return TrySubmit();
                case "cancel":
                    RequestClose(DialogResult.Cancel);
                    // Cancel always succeeds and closes with Cancel.
                    return new SubmitResultDto { Success = true, DialogResult = DialogResult.Cancel.ToString() };
                default:
                    throw new NotSupportedException("Unknown modern UI method: " + method);
            }
        }

        /// <summary>
        /// Ids come from each address's current position, so later recipients get new ids after a
        /// removal, and the page must use the ids from the latest state. Example: removing
        /// approve-0 turns the old approve-1 into approve-0. A null address is sent as an empty
        /// string, and Labels is always empty.
        /// </summary>
        private ApproveExternalStateDto BuildState()
        {
            return new ApproveExternalStateDto
            {
                Surface = SurfaceName,
                ExternalRecipientsAllowApprovalOfAll = _viewModel.ExternalRecipientsAllowApprovalOfAll,
                ExternalRecipientsTlsRemoveAll = _viewModel.ExternalRecipientsTlsRemoveAll,
                RecipientEditingEnabled = _viewModel.RecipientEditingEnabled,
                RmsEncryptionBannerVisible = _viewModel.RmsEncryptionBannerVisible,
                RmsEncryptionMessage = _viewModel.RmsEncryptionMessage,
                Addresses = _viewModel.AddressesToApprove.Select((address, index) => new RecipientDto
                {
                    Id = "approve-" + index,
                    Channel = "approve",
                    Address = address.Address ?? string.Empty,
                    AddressType = address.AddressType.ToString(),
                    Name = address.Name,
                    Status = address.Status.ToString(),
                    ExternalApprovedChecked = address.ExternalApprovedChecked,
                    ExternalApprovedCheckedVisible = address.ExternalApprovedCheckedVisible,
                    ShowWarningOnTls = address.ShowWarningOnTls()
                }).ToList(),
                Labels = new Dictionary<string, string>()
            };
        }

        private ApproveExternalStateDto SetExternalApproved(JObject parameters)
        {
            var id = parameters?.Value<string>("id");
            // A missing or null checked value counts as false, which unchecks the recipient.
            var isChecked = parameters?.Value<bool?>("checked") ?? false;
            int index;
            // Ids that are blank, lack the prefix, fail to parse, or fall outside the list are
            // silently ignored. Example: approve--1 parses to -1 and is rejected by the lower
            // bound. With three addresses, approve-3 fails the upper bound.
            if (!string.IsNullOrWhiteSpace(id)
                && id.StartsWith("approve-")
                && int.TryParse(id.Substring("approve-".Length), out index)
                && index >= 0
                && index < _viewModel.AddressesToApprove.Count)
            {
                _viewModel.AddressesToApprove[index].ExternalApprovedChecked = isChecked;
            }

            return BuildState();
        }

        private ApproveExternalStateDto RemoveRecipient(JObject parameters)
        {
            // With editing disabled, removal requests are ignored and the unchanged state is
            // returned.
            if (!_viewModel.RecipientEditingEnabled)
            {
                return BuildState();
            }

            var id = parameters?.Value<string>("id");
            var recipient = ResolveRecipient(id);
            if (recipient != null)
            {
                _viewModel.RemoveRecipient(recipient);
            }

            return BuildState();
        }

        /// <summary>
        /// Resolves an approve-&lt;index&gt; id to the address at that position. It returns null
        /// for every id that SetExternalApproved would ignore.
        /// </summary>
        private MailWrapper ResolveRecipient(string id)
        {
            if (string.IsNullOrWhiteSpace(id) || !id.StartsWith("approve-"))
            {
                return null;
            }

            int index;
            if (!int.TryParse(id.Substring("approve-".Length), out index))
            {
                return null;
            }

            return index >= 0 && index < _viewModel.AddressesToApprove.Count
                ? _viewModel.AddressesToApprove[index]
                : null;
        }

        /// <summary>
        /// Refuses to close while any external address is unchecked. In that case it returns
        /// Success false with a message for the page and leaves the dialog open. Otherwise it
        /// closes with OK.
        /// </summary>
        private SubmitResultDto TrySubmit()
        {
            if (!_viewModel.AllExternalAddressesAreChecked())
            {
                return new SubmitResultDto
                {
                    Success = false,
                    DialogResult = DialogResult.Cancel.ToString(),
                    ErrorMessage = "Alle eksterne modtagere skal godkendes, før mailen kan sendes."
                };
            }

            RequestClose(DialogResult.OK);
            return new SubmitResultDto { Success = true, DialogResult = DialogResult.OK.ToString() };
        }
    }
}
