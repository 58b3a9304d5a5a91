/*
 * The view model for a sender-confirmation dialog. It exposes a copy of the given senders and a
 * SelectedSender that the view binds to. Button and label texts are fetched from the string
 * provider on each property read, while the title is fixed text. Only a change to Senders is
 * announced; a change to SelectedSender raises no event.
 */
using Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ValidationForm
{
    public class SelectFromAddressViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<SecureMailBox> _mailBoxes;
        private Task<IEnumerable<SecureMailBox>> _sendersTask;
        private IUiStringProvider _uiStringProvider;
        private SecureMailBox _selectedSender;

        public SelectFromAddressViewModel(IUiStringProvider uiStringProvider, List<SecureMailBox> senders)
        {
            _uiStringProvider = uiStringProvider;
            // The ObservableCollection constructor copies the list's items, so later changes to
            // the caller's list do not show up here.
            this.Senders = new ObservableCollection<SecureMailBox>(senders);
        }

        public string TextOK
        {
            get
            {
                // Result blocks the reading thread until the provider's task finishes, and it runs
                // again on every read. A failed task surfaces here as an AggregateException.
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

        public string Title
        {
            get
            {
                return "Bekræft afsender";
            }
        }

        public string TextSender
        {
            get
            {
                return _uiStringProvider.GetString("form_text_sender").Result;
            }
        }

        public ObservableCollection<SecureMailBox> Senders
        {
            get
            {
                return _mailBoxes;
            }
            private set
            {
                _mailBoxes = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(Senders)));
                }
            }
        }

        public SecureMailBox SelectedSender
        {
            get
            {
                return _selectedSender;
            }
            set
            {
                // No PropertyChanged is raised, so a value set from code does not update a bound
                // view. Only changes coming from the view reach this field.
                _selectedSender = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
