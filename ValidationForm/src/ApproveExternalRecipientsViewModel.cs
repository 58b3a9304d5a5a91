/*
 * A dialog view model lists external recipients that need approval and lets the user approve them
 * or remove them. Removing a recipient replaces AddressesToApprove with a new list, invokes the
 * owner callback, and then pushes the recipient set returned by _getRecipientsForSync to Outlook.
 * When RMS encryption is active, editing is frozen: RemoveRecipient returns at once, the sync is
 * skipped, and the TLS remove-all option is hidden. Whether approve-all and TLS remove-all are
 * offered comes from _dataAccess settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Model;

namespace ValidationForm
{
    public class ApproveExternalRecipientsViewModel : INotifyPropertyChanged
    {
        private readonly IDataAccess _dataAccess;
        private readonly IOutlookRecipientSync _recipientSync;
        /// <summary>
        /// The owner callback for a removed recipient runs before the Outlook sync, so the sync
        /// snapshot is taken after the owner has been told.
        /// </summary>
        private readonly Action<MailWrapper> _onRemoveFromParent;
        /// <summary>
        /// This function supplies the full recipient set at sync time; if it is null, syncing is
        /// skipped.
        /// </summary>
        private readonly Func<IReadOnlyList<Tuple<string, MailAddressType, MailInfo>>> _getRecipientsForSync;
        private readonly bool _rmsEncryptionActive;
        private readonly string _rmsEncryptionLabelName;
        private ICommand _approveAllCommand;
        private ICommand _externalRecipientsTlsRemoveAllCommand;
        private ICommand _removeRecipientCommand;
        private List<MailWrapper> _addressesToApprove;
        private int _windowHight = 400;
        private int _windowWidth = 600;

        public ApproveExternalRecipientsViewModel(IDataAccess dataAccess, MailWrapper[] addressesToApprove, IOutlookRecipientSync recipientSync = null, Action<MailWrapper> onRemoveFromParent = null, Func<IReadOnlyList<Tuple<string, MailAddressType, MailInfo>>> getRecipientsForSync = null, bool rmsEncryptionActive = false, string rmsEncryptionLabelName = null)
        {
            _rmsEncryptionActive = rmsEncryptionActive;
            _rmsEncryptionLabelName = rmsEncryptionLabelName;
            _dataAccess = dataAccess;
            _recipientSync = recipientSync;
            _onRemoveFromParent = onRemoveFromParent;
            _getRecipientsForSync = getRecipientsForSync;
            // ToList copies the array, so later removals never touch the caller's array; a null
            // array throws here.
            AddressesToApprove = addressesToApprove.ToList();
        }

        public List<MailWrapper> AddressesToApprove
        {
            get { return _addressesToApprove; }
            set
            {
                _addressesToApprove = value;
                OnPropertyChanged("AddressesToApprove");
            }
        }

        /// <summary>
        /// Only wrappers with a visible check box are tested, and hidden ones count as approved. An
        /// empty list returns true. For example, one hidden item plus one visible unchecked item
        /// gives false.
        /// </summary>
        public bool AllExternalAddressesAreChecked()
        {
            return AddressesToApprove.All(w =>
            {
                if (w.ExternalApprovedCheckedVisible)
                {
                    return w.ExternalApprovedChecked;
                }
                return true;
            });
        }

        public bool ExternalRecipientsAllowApprovalOfAll
        {
            get { return _dataAccess.ExternalRecipientsAllowApprovalOfAll; }
        }

        public bool ExternalRecipientsTlsRemoveAll
        {
            // The option needs both settings to be on and RMS encryption to be off.
            get { return _dataAccess.ExternalRecipientsTlsRemoveAll && _dataAccess.ExternalRecipientsTlsDisplayInYellow && !_rmsEncryptionActive; }
        }

        public bool RecipientEditingEnabled
        {
            get { return !_rmsEncryptionActive; }
        }

        public bool RmsEncryptionBannerVisible
        {
            get { return _rmsEncryptionActive; }
        }

        public string RmsEncryptionMessage
        {
            get { return ViewModel.BuildRmsEncryptionMessage(_rmsEncryptionActive, _rmsEncryptionLabelName); }
        }

        public bool RemovedTlsRecipeints
        {
            get;
            set;
        }

        public ICommand ApproveAllExternalRecipientsCommand
        {
            get
            {
                return _approveAllCommand
                    ?? (_approveAllCommand = new RelayCommand(
                        p =>
                        {
                            // This sets every item, including those whose check box is hidden, and
                            // it does not consult the RMS state.
                            foreach (var item in AddressesToApprove)
                            {
                                    item.ExternalApprovedChecked = true;
                            }
                        }));
            }
        }

        public ICommand ExternalRecipientsTlsRemoveAllCommand
        {
            get
            {
                return _externalRecipientsTlsRemoveAllCommand
                    ?? (_externalRecipientsTlsRemoveAllCommand = new RelayCommand(
                        p =>
                        {
                            // The TLS-warned items are collected first, so the set is fixed before
                            // the first removal replaces AddressesToApprove; each removal then
                            // runs its own callback and sync.
                            foreach (var w in AddressesToApprove.Where(w => w.ShowWarningOnTls()).ToList())
                            {
                                RemoveRecipient(w);
                            }
                            // The flag is set even when nothing matched or RMS blocked every
                            // removal.
                            RemovedTlsRecipeints = true;
                        }, 
                    p => true));
            }
        }

        public ICommand RemoveRecipientCommand
        {
            get
            {
                return _removeRecipientCommand
                    ?? (_removeRecipientCommand = new RelayCommand(
                        p =>
                        {
                            // A parameter that is not a MailWrapper becomes null, which
                            // RemoveRecipient ignores.
                            RemoveRecipient(p as MailWrapper);
                        },
                        p =>
                        {
                            var mailwrapper = p as MailWrapper;
                            // This mirrors the null and blank-address guard in RemoveRecipient, so
                            // the button is disabled for items it would ignore.
                            return mailwrapper != null && !string.IsNullOrWhiteSpace(mailwrapper.Address);
                        }));
            }
        }

        public void RemoveRecipient(MailWrapper item)
        {
            if (_rmsEncryptionActive)
            {
                return;
            }

            if(item == null || string.IsNullOrWhiteSpace(item.Address))
            {
                return;
            }

            // The flag records that a recipient with a TLS warning was dropped.
            if (item.ShowWarningOnTls())
            {
                RemovedTlsRecipeints = true;
            }

            // A new list is set, since WPF does not re-read an ItemsSource that is the same instance.
            var remaining = AddressesToApprove.ToList();
            // Remove takes out only the first equal item; if the item is absent, the list is still
            // reassigned and the callback and sync still run.
            remaining.Remove(item);
            AddressesToApprove = remaining;

            _onRemoveFromParent?.Invoke(item);

            SyncRecipientsToOutlook();
        }

        private void SyncRecipientsToOutlook()
        {
            // Syncing needs both the sync service and the snapshot function, and it never runs
            // under RMS encryption.
            if (_rmsEncryptionActive || _recipientSync == null || _getRecipientsForSync == null)
            {
                return;
            }

            _recipientSync.SyncRecipients(_getRecipientsForSync());
        }

        public int WindowHight
        {
            get { return _windowHight; }
            set
            {
                _windowHight = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WindowHight"));
            }
        }

        public int WindowWidth
        {
            get { return _windowWidth; }
            set
            {
                _windowWidth = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WindowWidth"));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
