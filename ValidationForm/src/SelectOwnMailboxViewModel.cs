/*
 * Holds the state of the dialog in which the user picks their own mailbox from a given list of
 * addresses. It stores the choice in OwnMailbox and a validation message in ErrorMessage, and
 * supplies fixed Danish label texts. Setting OwnMailbox clears any error message.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Model;

namespace ValidationForm
{
    class SelectOwnMailboxViewModel : INotifyPropertyChanged
    {
        private IUiStringProvider _uiStringProvider;
        private readonly List<string> _mailaddresses;
        private string _ownMailbox;
        private string _errorMessage;

        public SelectOwnMailboxViewModel(IUiStringProvider uiStringProvider, List<string> mailaddresses)
        {
            _uiStringProvider = uiStringProvider;
            _mailaddresses = mailaddresses;
        }

        public string TextInformationEmailAddress
        {
            // Returns fixed Danish text rather than looking it up through _uiStringProvider.
            get { return "Første gang du benytter IXNEBEX AddIn til at sende sikkert, skal du vælge din personlige konto."; }
        }

        public string ButtonDoneText
        {
            get { return "Gem indstilling"; }
        }


        /// <summary>
        /// Returns the caller's list itself, so later changes the caller makes to it are visible
        /// here.
        /// </summary>
        public List<string> MailAddresses
        {
            get { return _mailaddresses; }
        }

        public string OwnMailbox
        {
            get { return _ownMailbox; }
            set
            {
                _ownMailbox = value;
                OnPropertyChanged("OwnMailbox");
                // Clearing the message on every change hides a shown error as soon as the user
                // picks something. This also raises ErrorMessage's own change notification.
                ErrorMessage = "";
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
