/*
 * Runs an organisation lookup through INgDpLookup with the current search text and the fixed
 * orgCvr, and exposes the results, the selection, a busy flag and an error text for data binding.
 * CheckCommand starts a lookup, and its continuation writes either the sorted results or an error
 * back through the property setters. CancelCommand cancels whichever lookup was started last.
 * Every setter raises PropertyChanged, and ErrorMessage also raises it for the derived
 * ErrorMessageVisible.
 */
using Model;
using Model.NgDP;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace ValidationForm
{
	internal class CvrSearchViewModel : INotifyPropertyChanged
	{
		private readonly INgDpLookup _ngDpLookup;
		private string _searchString;
		private readonly string _orgCvr;
		private List<CvrSearchItem> _cvrSearchItems;
		private CvrSearchItem _selectedCvrSearchItem;
		private string _errorMessage;
		private bool _progress;
		private ICommand _checkCommand;
		private ICommand _cancelCommand;
		/// <summary>
		/// Replaced on every search after the earlier lookup is cancelled, so Cancel only reaches the
		/// most recently started lookup.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		public CvrSearchViewModel(INgDpLookup ngDpLookup, string searchString, string orgCvr)
		{
			_ngDpLookup = ngDpLookup;
			_searchString = searchString;
			_orgCvr = orgCvr;
		}

		public string SearchString
		{
			get
			{
				return _searchString;
			}
			set
			{
				_searchString = value;
				OnPropertyChanged("SearchString");
			}
		}

		public bool ErrorMessageVisible
		{
			get
			{
				// Derived and never stored, so any null or blank message hides the error area.
				return !string.IsNullOrWhiteSpace(ErrorMessage);
			}
		}

		public bool Progress
		{
			get
			{
				return _progress;
			}
			set
			{
				_progress = value;
				OnPropertyChanged("Progress");
			}
		}

		public string ErrorMessage
		{
			get
			{
				return _errorMessage;
			}
			set
			{
				_errorMessage = value;
				OnPropertyChanged("ErrorMessage");
				OnPropertyChanged("ErrorMessageVisible");
			}
		}

		public List<CvrSearchItem> CvrSearchItems
		{
			get
			{
				return _cvrSearchItems;
			}
			set
			{
				_cvrSearchItems = value;
				OnPropertyChanged("CvrSearchItems");
			}
		}

		public CvrSearchItem SelectedCvrSearchItem
		{
			get
			{
				return _selectedCvrSearchItem;
			}
			set
			{
				_selectedCvrSearchItem = value;
				OnPropertyChanged("SelectedCvrSearchItem");
			}
		}

		public ICommand CheckCommand
		{
			get
			{
				// Each command is built on first access and then reused, so every Execute shares
				// the same closure over the fields.
				if (_checkCommand == null)
				{
					_checkCommand = new RelayCommand(p =>
					{
						Progress = true;
						_cancellationTokenSource?.Cancel();
						// The new source is also kept in a local so the continuation can tell
						// whether it still belongs to the newest search.
						var source = _cancellationTokenSource = new CancellationTokenSource();
						// The continuation runs whether the lookup completes, faults or is
						// cancelled; a lookup that a newer search replaced changes nothing.
						_ngDpLookup.LookupOrganisationsAsync(SearchString, _orgCvr, _cancellationTokenSource).ContinueWith(s =>
						{
							// Example: search A starts, then search B replaces the field. When A
							// finishes, its source is not the field, so it returns before touching
							// any bound property.
							if (source != _cancellationTokenSource)
							{
								return;
							}
							Progress = false;
							// The selection is cleared for every outcome of the current search,
							// including a cancelled one.
							SelectedCvrSearchItem = null;
							if (s.Exception != null)
							{
								// A cancelled search is recognised by its own source having been
								// cancelled. It is not logged and keeps the previous list.
								if (source.IsCancellationRequested)
								{
									ErrorMessage = "Søgning annulleret!";
									return;
								}

								Log.Error(s.Exception, "CVR search failed");
								ErrorMessage = "Der er sket en uventet fejl ved forespørgsel";
								CvrSearchItems = new List<CvrSearchItem>();
								return;
							}

							ErrorMessage = null;
							var result = s.Result;
							// Results are ordered by Name, then by CvrNumber. A null result sets
							// the list to null rather than to an empty list.
							CvrSearchItems = result?.CvrSearchItems.OrderBy(o => o.Name).ThenBy(o => o.CvrNumber).ToList();
						});
					});
				}
				return _checkCommand;
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				if (_cancelCommand == null)
				{
					_cancelCommand = new RelayCommand(p =>
					{
						// Before the first search there is no source, so Cancel does nothing.
						if (_cancellationTokenSource != null)
						{
							_cancellationTokenSource.Cancel();
						}
					});
				}
				return _cancelCommand;
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			// With no subscribers nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
