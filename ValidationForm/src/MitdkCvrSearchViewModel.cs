/*
 * Runs an asynchronous organisation search and exposes its state for binding. CheckCommand sends
 * SearchString and the organisation CVR to the lookup, and its continuation sets Progress,
 * SelectedCvrSearchItem, ErrorMessage and CvrSearchItems. Each search replaces
 * _cancellationTokenSource, which CancelCommand shares. A continuation whose source has since been
 * replaced returns without changing any state, so only the newest search updates the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
        /// <summary>
        /// Passed unchanged as the second argument of every lookup.
        /// </summary>
        private readonly string _orgCvr;
        /// <summary>
        /// Null until the first search completes, and null again when a search returns a null
        /// result.
        /// </summary>
        private List<MitdkCvrSearchItem> _cvrSearchItems;
        /// <summary>
        /// Reset to null whenever the current search completes, even on cancel or failure, so a row
        /// from an earlier list is never left selected.
        /// </summary>
        private MitdkCvrSearchItem _selectedCvrSearchItem;
        private string _errorMessage;
        /// <summary>
        /// Stays true from the start of a search until that search's own continuation runs.
        /// </summary>
        private bool _progress;
        private ICommand _checkCommand;
        private ICommand _cancelCommand;

        public MitdkCvrSearchViewModel(IMitdkLookup mitdkLookup, string searchString, string orgCvr)
        {
            _mitdkLookup = mitdkLookup;
            _searchString = searchString;
            _orgCvr = orgCvr;
        }

        /// <summary>
        /// CheckCommand reads this value only when it runs, so an edited string takes effect on the
        /// next search.
        /// </summary>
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

        /// <summary>
        /// Continuations compare against this field by reference to tell whether a newer search has
        /// started.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public ICommand CheckCommand
        {
            get
            {
                return _checkCommand
                    ?? (_checkCommand = new RelayCommand(
                        p =>
                        {
                            // The previous search's continuation will see a different source and
                            // return early, so only this search clears Progress.
                            Progress = true;
                            // A new source is made per search after the earlier search is
                            // cancelled; CancelCommand only cancels the latest one.
                            _cancellationTokenSource?.Cancel();
                            // The local copy lets the continuation compare its own source against
                            // the field, even after the field is replaced.
                            var source = _cancellationTokenSource = new CancellationTokenSource();
                            // The continuation runs on whatever thread the task scheduler picks,
                            // so these property setters may fire off the UI thread.
                            _mitdkLookup.LookupOrganisationsAsync(SearchString, _orgCvr, _cancellationTokenSource).ContinueWith(s =>
                            {
                                // A search that a newer one replaced changes nothing.
                                if (source != _cancellationTokenSource)
                                {
                                    return;
                                }
                                Progress = false;
                                SelectedCvrSearchItem = null;
                                if (s.Exception != null)
                                {
                                    // Cancellation is detected by this search's own source having
                                    // been cancelled.
                                    if (source.IsCancellationRequested)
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
                                    // Clearing the message also hides it, because the setter
                                    // raises ErrorMessageVisible.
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
                            // Before any search the field is null and cancelling does nothing.
                            // Once the latest search has finished, cancelling leaves its results
                            // unchanged, because its continuation has already run.
                            if (_cancellationTokenSource != null)
                            {
                                _cancellationTokenSource.Cancel();
                            }
                        }));
            }
        }

        /// <summary>
        /// Each setter calls this helper after it stores its field, so bound views read the new
        /// value.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
