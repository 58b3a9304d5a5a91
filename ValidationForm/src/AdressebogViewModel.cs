/*
 * Backs an address-book dialog where the user searches for mail recipients and ticks the ones to
 * keep. SearchCommand builds a fresh result list. It builds that list from the already ticked
 * recipients when the search text is blank, or from the search provider's asynchronous results
 * otherwise. It then swaps the list in as ItemsSource. A listener attached to the current list
 * keeps the shared _checkedItems set in step with the tick boxes, matching recipients by Name, and
 * raises SelectedItemsCount so the count display refreshes. The label properties fetch localized
 * strings by key and block on each lookup's Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Model;
using Serilog;

namespace ValidationForm
{
    class AdressebogViewModel : INotifyPropertyChanged
    {
        private IUiStringProvider _uiStringProvider;
        private IRecipientSearchProvider _searchProvider;
        /// <summary>
        /// Ticked recipients gathered across all searches. It outlives each replaced result list,
        /// so ticks made in one search are still known in the next. Membership tests in this class
        /// compare Name rather than relying on the set's own equality.
        /// </summary>
        private HashSet<MailRecipient> _checkedItems;
        /// <summary>
        /// The list currently shown. Each search replaces it with a new instance instead of
        /// clearing it, which is why ItemsSource must be re-announced after every swap.
        /// </summary>
        private NotifyingCollection<CheckedItem<MailRecipient>> _currentResults;
        private ICommand _searchCommand;


        /// <summary>
        /// Plain auto-property with no change notification. The search command's CanExecute reads
        /// it each time it is queried.
        /// </summary>
        public string SearchText { get; set; }

        public IEnumerable<CheckedItem<MailRecipient>> ItemsSource => _currentResults;

        public AdressebogViewModel(IUiStringProvider uiStringProvider, IRecipientSearchProvider searchProvider)
        {
            _uiStringProvider = uiStringProvider;
            _searchProvider = searchProvider;
            _checkedItems = new HashSet<MailRecipient>();
            _currentResults = new NotifyingCollection<CheckedItem<MailRecipient>>();
        }
        public string TextSearchPrefix
        {
            // Each label getter calls GetString(...).Result, blocking the caller until the lookup
            // task completes. Nothing is cached, so every read repeats the lookup.
            get { return _uiStringProvider.GetString("form_adressebog_text_searchprefix").Result; }
        }
        public string Header1
        {
            get { return _uiStringProvider.GetString("form_adressebog_text_header1").Result; }
        }
        public string Header2
        {
            get { return _uiStringProvider.GetString("form_adressebog_text_header2").Result; }
        }
        public string ButtonDoneText
        {
            get { return _uiStringProvider.GetString("form_text_done").Result; }
        }
        public string ButtonCancelText
        {
            get { return _uiStringProvider.GetString("form_text_cancel").Result; }
        }
        public string ButtonSearchText { get { return _uiStringProvider.GetString("form_text_search").Result; } }
        public string SearchTooltip { get { return _uiStringProvider.GetString("form_adressebog_help_search").Result; } }

        public string ButtonSelectText { get { return _uiStringProvider.GetString("form_adressebog_text_buttonselect").Result; } }
        public string SelectTooltip { get { return _uiStringProvider.GetString("form_adressebog_help_select").Result; } }
        public string ChosenTooltip { get { return _uiStringProvider.GetString("form_adressebog_help_chosen").Result; } }
        public string ChosenCountText { get { return _uiStringProvider.GetString("form_adressebog_text_chosencount").Result; } }


        /// <summary>
        /// Created once on first access and reused. CanExecute is false for blank or whitespace
        /// search text.
        /// </summary>
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new RelayCommand(p =>
                                              {
                                                  var newResults = new NotifyingCollection<CheckedItem<MailRecipient>>();
                                                  // Detaching from the outgoing list first means tick
                                                  // changes on a list that is about to be discarded no
                                                  // longer touch _checkedItems.
                                                  _currentResults.ItemPropertyChanged -= CollectionListener;
                                                  // Swaps in the new list, attaches the listener and
                                                  // tells the view to rebind. In the search branch
                                                  // this runs inside the continuation, not during the
                                                  // command call itself.
                                                  Action<NotifyingCollection<CheckedItem<MailRecipient>>> updateAction = 
                                                      results =>
                                                      {
                                                          _currentResults = results;
                                                          _currentResults.ItemPropertyChanged += CollectionListener;
                                                          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemsSource"));
                                                      };
                                                  // A blank search shows just the ticked recipients,
                                                  // each with Checked = true. For example, after
                                                  // ticking two people and then clearing the box, the
                                                  // list shows those two.
                                                  if (string.IsNullOrWhiteSpace(SearchText))
                                                  {
                                                      newResults.AddNotifyingItems(_checkedItems.Select(r => new CheckedItem<MailRecipient>
                                                      {
                                                          Text = r.Name,
                                                          Checked = true,
                                                          WrappedItem = r
                                                      }).ToList());
                                                      updateAction(newResults);
                                                  }
                                                  else
                                                  {
                                                      // Checked is derived by name match against
                                                      // _checkedItems, so a recipient ticked in an earlier
                                                      // search appears ticked again in the new results.
                                                      _searchProvider.DoSearch(SearchText).ContinueWith(t =>
                                                      {
                                                          // Items get their Checked value before the listener
                                                          // is attached, so these initial values do not add to
                                                          // or remove from _checkedItems.
                                                          newResults.AddNotifyingItems(t.Result.Select(r => new CheckedItem<MailRecipient>
                                                          {
                                                              Text = r.Name,
                                                              Checked = _checkedItems.Any(c => c.Name == r.Name),
                                                              WrappedItem = r
                                                          }).ToList());
                                                          updateAction(newResults);
                                                      });                                                      
                                                  }
                                              }, p =>  !string.IsNullOrWhiteSpace(SearchText)));


        /// <summary>
        /// Runs for a property change on any item of the list it is attached to, and reacts only to
        /// Checked changes.
        /// </summary>
        private void CollectionListener(CheckedItem<MailRecipient> item,
            NotifyingCollection<CheckedItem<MailRecipient>> coll, PropertyChangedEventArgs args)
        {
            // Change counter when selection is changed
            if (args.PropertyName.Equals(nameof(CheckedItem<MailRecipient>.Checked)))
            {
                // Matched by Name, so two recipients sharing a name count as one entry in the set.
                var existing = _checkedItems.FirstOrDefault(c => c.Name == item.WrappedItem.Name);
                // An unchecked item is removed; a checked item not yet stored is added. A checked
                // item already known by name is left alone.
                if (existing != null && !item.Checked)
                {
                    _checkedItems.Remove(existing);
                } else if (existing == null && item.Checked)
                {
                    _checkedItems.Add(item.WrappedItem);
                }

                // Raised on every Checked change, even when the set itself did not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedItemsCount"));
            }
        }

        /// <summary>
        /// Exposes the live set rather than a snapshot, so later ticks show up in it.
        /// </summary>
        public IEnumerable<MailRecipient> CheckedItems => _checkedItems;

        public int SelectedItemsCount => _checkedItems.Count;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
