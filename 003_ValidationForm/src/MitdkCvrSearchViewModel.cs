using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Model;
using Model.Mitdk;
using Serilog;

namespace ValidationForm
{
    /// <summary>
    /// View model for the asynchronous CVR organisation search in MitdkCvrSearchWindow.
    /// </summary>
    class MitdkCvrSearchViewModel : INotifyPropertyChanged
    {
        private readonly IMitdkLookup _mitdkLookup;
        private string _searchString;
        private readonly string _orgCvr;
        private List<MitdkCvrSearchItem> _cvrSearchItems;
        private MitdkCvrSearchItem _selectedCvrSearchItem;
        private string _errorMessage;
        private bool _progress;
        private ICommand _checkCommand;
        private ICommand _cancelCommand;

        public MitdkCvrSearchViewModel(IMitdkLookup mitdkLookup, string searchString, string orgCvr)
        {
            _mitdkLookup = mitdkLookup;
            _searchString = searchString;
            _orgCvr = orgCvr;
        }

        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value; OnPropertyChanged("SearchString");
            }
        }

        public bool ErrorMessageVisible
        {
            get
            {
                // Derived from ErrorMessage, so the ErrorMessage setter raises the change for this
                // property too.
                return !string.IsNullOrWhiteSpace(ErrorMessage);
            }
        }

        public bool Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("ErrorMessageVisible");
            }
        }

        public List<MitdkCvrSearchItem> CvrSearchItems
        {
            get { return _cvrSearchItems; }
            set
            {
                _cvrSearchItems = value;
                OnPropertyChanged("CvrSearchItems");
            }
        }

        public MitdkCvrSearchItem SelectedCvrSearchItem
        {
            get { return _selectedCvrSearchItem; }
            set
            {
                _selectedCvrSearchItem = value;
                OnPropertyChanged("SelectedCvrSearchItem");
            }
        }

        private CancellationTokenSource cancellationToken;

        public ICommand CheckCommand
        {
            get
            {
                return _checkCommand
                    ?? (_checkCommand = new RelayCommand(
                        p =>
                        {
                            Progress = true;
                            // A new source is made per search; CancelCommand only cancels the
                            // latest one, and older searches still running can no longer be
                            // cancelled.
                            cancellationToken = new CancellationTokenSource();
                            // The continuation runs on whatever thread the task scheduler picks,
                            // so these property setters may fire off the UI thread.
                            _mitdkLookup.LookupOrganisationsAsync(SearchString, _orgCvr, cancellationToken).ContinueWith(s =>
                            {
                                Progress = false;
                                SelectedCvrSearchItem = null;
                                if (s.Exception != null)
                                {
                                    // Cancellation is detected by matching the inner exception
                                    // message text; if it changes, a cancel is logged and reported
                                    // as an unexpected error.
                                    var exceptionMessage = s.Exception.InnerException?.Message ?? "";
                                    if (exceptionMessage.Contains("A task was canceled"))
                                    {
                                        ErrorMessage = "Søgning annulleret!";
                                        // On cancel the previous result list is kept, whereas
                                        // other failures clear it.
                                        return;
                                    }
                                    Log.Error(s.Exception, "CVR search failed");
                                    ErrorMessage = "Der er sket en uventet fejl ved forespørgsel";
                                    CvrSearchItems = new List<MitdkCvrSearchItem>();
                                }
                                else
                                {
                                    ErrorMessage = null;
                                    var mitdkCvrSearchResult = s.Result;
                                    // Results are sorted by name, then CVR number; a null result
                                    // gives a null list.
                                    CvrSearchItems = mitdkCvrSearchResult?.CvrSearchItems.OrderBy(o => o.Name).ThenBy(o => o.CvrNumber)
                                        .ToList();
                                }
                            });
                        }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand(
                        p =>
                        {
                            if (cancellationToken != null)
                            {
                                cancellationToken.Cancel();
                            }
                        }));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
