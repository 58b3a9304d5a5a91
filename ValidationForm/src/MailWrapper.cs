/*
 * Holds one recipient row for a validation list: its address, its To/Cc/Bcc type, and the mail
 * info retrieved for it. It also holds a retrieval status that callers move with SetStarted,
 * SetDone, SetNotValid, SetException and ResetStatus. Every status change recomputes whether
 * external approval is visible and enabled. It resets ExternalApprovedChecked and raises change
 * events for the derived properties. Through IDataErrorInfo, an external recipient that needs
 * approval but is unchecked gets an error on Address and ExternalApprovedChecked. Re-raising
 * Address, with PropertyChangedCalledForAddressWithNoChanges set, makes bindings query that error
 * again without the address having changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValidationForm
{
    public class MailWrapper : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Both flags are fixed at construction. One gates the whole approval check, and the other
        /// gates the TLS warning image.
        /// </summary>
        private readonly bool _externalRecipientsRequireApproval;
        private readonly bool _showWarningOnTls;
        private string _address = null;
        private string _tooltip = null;
        private MailAddressType _addressType;

        public MailWrapper(bool externalRecipientsRequireApproval, bool showWarningOnTls)
        {
            _externalRecipientsRequireApproval = externalRecipientsRequireApproval;
            _showWarningOnTls = showWarningOnTls;
            Status = RetrievalStatus.NotStarted;
        }

        /// <summary>
        /// A new list is built on every read, always in the order To, Cc, Bcc.
        /// </summary>
        public List<MailAddressType> AddressTypes
        {
            get
            {
                return new List<MailAddressType>
                {
                    MailAddressType.To,
                    MailAddressType.Cc,
                    MailAddressType.Bcc
                };
            }
        }

        public MailAddressType AddressType
        {
            get
            {
                return _addressType;
            }
            set
            {
                _addressType = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AddressType"));
                }
            }
        }

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Address"));
                }
            }
        }

        public string Name
        {
            get
            {
                // Name is derived from the retrieved data. It is empty both before retrieval and
                // when the retrieved name is null.
                if (RetrievedData != null && RetrievedData.EboksInfo != null)
                {
                    return RetrievedData.EboksInfo.Name ?? String.Empty;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        private Model.MailInfo retrievedData;
        public Model.MailInfo RetrievedData
        {
            get
            {
                return retrievedData;
            }
            set
            {
                retrievedData = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RetrievedData"));
                    // Name has no setter of its own, so its change is announced here, when its
                    // source changes.
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public void SetDone(Model.MailInfo data)
        {
            // The data must be set before the status, because SetStatus reads RetrievedData
            // through ExternalApprovedEnabled to decide the new checked value.
            RetrievedData = data;
            SetStatus(RetrievalStatus.DoneValid);
        }

        public void SetException(Exception ex)
        {
            SetStatus(RetrievalStatus.Error);
        }

        public void SetNotValid()
        {
            SetStatus(RetrievalStatus.DoneNotValid);
        }

        public void SetStarted()
        {
            SetStatus(RetrievalStatus.Loading);
        }

        public void ResetStatus()
        {
            SetStatus(RetrievalStatus.NotStarted);
        }

        public RetrievalStatus Status { get; private set; }

        private bool _externalApprovedChecked = false;
        public bool ExternalApprovedChecked
        {
            get
            {
                return _externalApprovedChecked;
            }
            set
            {
                _externalApprovedChecked = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ExternalApprovedChecked"));

                    // Raising Address again makes WPF re-query the IDataErrorInfo indexer for the
                    // Address column, so its error shows or clears. The flag is set only while
                    // that event runs, and finally resets it even if a handler throws.
                    try
                    {
                        PropertyChangedCalledForAddressWithNoChanges = true;
                        PropertyChanged(this, new PropertyChangedEventArgs("Address"));
                    }
                    finally
                    {
                        PropertyChangedCalledForAddressWithNoChanges = false;
                    }
                }
            }
        }

        public bool ExternalApprovedEnabled
        {
            get
            {
                // Visible already guarantees RetrievedData is not null. A null whitelist flag
                // counts as false, so the box is enabled unless the address is explicitly
                // whitelisted.
                if (ExternalApprovedCheckedVisible)
                {
                    return !RetrievedData.IsMailGuardWhitelisted.GetValueOrDefault();
                }

                return false;
            }
        }

        public bool ExternalRecipientsRequireApproval
        {
            get
            {
                return _externalRecipientsRequireApproval;
            }
        }

        public bool ExternalApprovedCheckedVisible
        {
            get
            {
                // All four conditions must hold. Approval must be required, retrieval must have
                // finished as valid, data must be present, and the domain must not be internal. A
                // failed, loading or not-started row therefore never shows the box.
                return _externalRecipientsRequireApproval
                    && Status == RetrievalStatus.DoneValid
                    && RetrievedData != null
                    && !RetrievedData.IsInternalDomain;
            }
        }

        public string ExternalApprovedToolTip
        {
            get
            {
                if (RetrievedData != null && RetrievedData.IsMailGuardWhitelisted.GetValueOrDefault())
                {
                    return "Forhåndsgodkendt af administrator";
                }
                else
                {
                    return "Skal godkendes manuelt før afsendelse";
                }
            }
        }

        private void SetStatus(RetrievalStatus status)
        {
            Status = status;

            // An example: approval is required, the status is DoneValid, and the domain is
            // external and not whitelisted. Then Enabled is true, so Checked becomes false and the
            // row reports an error until the user checks it. For a whitelisted or hidden case,
            // Enabled is false, so Checked becomes true and no error applies.
            ExternalApprovedChecked = !ExternalApprovedEnabled;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                PropertyChanged(this, new PropertyChangedEventArgs("StatusImage"));
                PropertyChanged(this, new PropertyChangedEventArgs("ExternalApprovedCheckedVisible"));
                PropertyChanged(this, new PropertyChangedEventArgs("ExternalApprovedEnabled"));
                PropertyChanged(this, new PropertyChangedEventArgs("ExternalApprovedToolTip"));

                // The Address notification raised here is extra to the one the
                // ExternalApprovedChecked setter just raised. It is repeated only for DoneValid,
                // again under the flag.
                if (status == RetrievalStatus.DoneValid)
                {
                    try
                    {
                        PropertyChangedCalledForAddressWithNoChanges = true;
                        PropertyChanged(this, new PropertyChangedEventArgs("Address"));
                    }
                    finally
                    {
                        PropertyChangedCalledForAddressWithNoChanges = false;
                    }
                }
            }
        }

        /// <summary>
        /// It is true only while this class re-raises Address to refresh validation. Listeners can
        /// use it to tell those events apart from real address edits.
        /// </summary>
        public bool PropertyChangedCalledForAddressWithNoChanges { get; set; } = false;

        public string ToolTip
        {
            get
            {
                return _tooltip;
            }
            set
            {
                _tooltip = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ToolTip"));
                }
            }
        }

        public Uri StatusImage
        {
            get
            {
                switch (Status)
                {
                    case RetrievalStatus.DoneValid:
                        // A valid row shows the warning image only when the warning is enabled for
                        // this wrapper and the retrieved data reports TLS or lower. Otherwise it
                        // shows the plain done image. NotStarted falls to default and shows no
                        // image.
                        if (ShowWarningOnTls())
                        {
                            return new Uri("Resources/donewarning.png", UriKind.RelativeOrAbsolute);
                        }
                        else
                        {
                            return new Uri("Resources/done.png", UriKind.RelativeOrAbsolute);
                        }
                    case RetrievalStatus.Loading:
                        return new Uri("Resources/loading.gif", UriKind.RelativeOrAbsolute);
                    case RetrievalStatus.Error:
                    case RetrievalStatus.DoneNotValid:
                        return new Uri("Resources/error.png", UriKind.RelativeOrAbsolute);
                    default:
                        return null;
                }
            }
        }

        public bool ShowWarningOnTls()
        {
            return RetrievedData != null && RetrievedData.TlsOrLower() && _showWarningOnTls;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string columnName]
        {
            get
            {
                // The error is reported only while the approval box is visible and unchecked. It
                // is attached to the Address and ExternalApprovedChecked columns; every other
                // column, and every other state, returns null.
                if (ExternalApprovedCheckedVisible && !ExternalApprovedChecked)
                {
                    if (columnName == nameof(Address) || columnName == nameof(ExternalApprovedChecked))
                    {
                        return "Ekstern modtager skal godkendes";
                    }
                }

                return null;
            }
        }

        public string Error
        {
            // It returns an empty string, so no object-level error is reported. Errors come only
            // through the indexer above.
            get { return string.Empty; }
        }
    }
}
