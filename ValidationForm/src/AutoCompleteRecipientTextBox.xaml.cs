/*
 * Wraps an inner text box (PART_TextBox) with a debounced recipient lookup that shows matches in a
 * popup list. Each change the user types while the inner box has keyboard focus restarts a 300 ms
 * timer. When the timer fires, the current text goes to the suggestion provider, and only the
 * newest request, tracked by the shared _cts field, may fill PART_List and open PART_Popup. While
 * the popup is open, arrow keys move the selection, and Return, Tab or a click writes the chosen
 * address into Text; closing the popup stops the timer and cancels any lookup in flight.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Model.Logic;
using Serilog;

namespace ValidationForm
{
    /// <summary>
    /// Single-line text box with optional recipient typeahead.
    /// </summary>
    public partial class AutoCompleteRecipientTextBox : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a bound source property receives an accepted address
        /// without Mode=TwoWay in markup.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(AutoCompleteRecipientTextBox),
            new FrameworkPropertyMetadata(
                string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Off by default; lookups also need a provider whose SuggestionsEnabled is true, as
        /// TypeaheadActive checks.
        /// </summary>
        public static readonly DependencyProperty IsTypeaheadEnabledProperty = DependencyProperty.Register(
            nameof(IsTypeaheadEnabled),
            typeof(bool),
            typeof(AutoCompleteRecipientTextBox),
            new PropertyMetadata(false));

        public static readonly DependencyProperty SuggestionProviderProperty = DependencyProperty.Register(
            nameof(SuggestionProvider),
            typeof(IAddressSuggestionProvider),
            typeof(AutoCompleteRecipientTextBox),
            new PropertyMetadata(null));

        private const int DebounceMilliseconds = 300;

        /// <summary>
        /// Restarted on every typed change, so a lookup runs only once typing pauses for the full
        /// interval.
        /// </summary>
        private readonly DispatcherTimer _debounceTimer;
        /// <summary>
        /// Belongs to the latest lookup. Comparing a captured source with this field tells a
        /// finishing request whether it is still current.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Raised while AcceptSelected writes Text, so that change does not start a new lookup for
        /// the address just chosen.
        /// </summary>
        private bool _suppressTextChanged;

        public AutoCompleteRecipientTextBox()
        {
            InitializeComponent();
            _debounceTimer = new DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(DebounceMilliseconds) };
            _debounceTimer.Tick += OnDebounceTick;
            // Cancelling on unload nulls _cts, so a lookup still running finds itself stale and
            // cannot open the popup.
            Unloaded += (s, e) => CancelPending();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsTypeaheadEnabled
        {
            get => (bool)GetValue(IsTypeaheadEnabledProperty);
            set => SetValue(IsTypeaheadEnabledProperty, value);
        }

        public IAddressSuggestionProvider SuggestionProvider
        {
            get => (IAddressSuggestionProvider)GetValue(SuggestionProviderProperty);
            set => SetValue(SuggestionProviderProperty, value);
        }

        private bool TypeaheadActive =>
            IsTypeaheadEnabled && SuggestionProvider != null && SuggestionProvider.SuggestionsEnabled;

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes not made in the focused inner box, such as a binding update, never start a
            // lookup.
            if (_suppressTextChanged || !PART_TextBox.IsKeyboardFocusWithin)
            {
                return;
            }

            if (!TypeaheadActive)
            {
                return;
            }

            // Stop then Start resets the interval: changes at 0, 200 and 400 ms give a single
            // lookup at about 700 ms.
            _debounceTimer.Stop();
            _debounceTimer.Start();
        }

        private async void OnDebounceTick(object sender, System.EventArgs e)
        {
            // Stopped first so the timer does not keep ticking every 300 ms while the lookup runs.
            _debounceTimer.Stop();
            await QuerySuggestionsAsync();
        }

        private async Task QuerySuggestionsAsync()
        {
            // Provider and text are read before any await, so the request uses the values present
            // when the timer fired.
            IAddressSuggestionProvider provider = SuggestionProvider;
            string query = PART_TextBox.Text;

            // If typeahead was switched off meanwhile or ShouldQuery rejects the text, an open
            // list is closed rather than left showing old matches.
            if (!TypeaheadActive || !RecipientSuggestionBuilder.ShouldQuery(query, 2))
            {
                ClosePopup();
                return;
            }

            // Cancels the previous request before starting this one, so at most one source is
            // current.
            CancelPending();
            CancellationTokenSource cts = new CancellationTokenSource();
            _cts = cts;

            System.Collections.Generic.IReadOnlyList<Model.AddressSuggestion> items;
            try
            {
                items = await provider.GetSuggestionsAsync(query, cts.Token);
            }
            catch (System.Exception ex)
            {
                // A newer query replaced this one, so its cancel or failure must not close the
                // newer query's popup.
                if (!ReferenceEquals(cts, _cts))
                {
                    return;
                }

                Log.Error(ex, "Recipient typeahead lookup failed");
                ClosePopup();
                return;
            }

            // A result is dropped if a newer lookup or ClosePopup replaced or cleared _cts while
            // this one awaited.
            if (!ReferenceEquals(cts, _cts) || cts.IsCancellationRequested)
            {
                return;
            }

            // A null or empty result closes the popup instead of showing an empty list.
            if (items == null || items.Count == 0)
            {
                ClosePopup();
                return;
            }

            PART_List.ItemsSource = items;
            // The first match is preselected so Return or Tab accepts it without arrow keys.
            PART_List.SelectedIndex = 0;
            PART_Popup.IsOpen = true;
        }

        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys pass through untouched unless suggestions are showing.
            if (!PART_Popup.IsOpen)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Down:
                    MoveSelection(1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    MoveSelection(-1);
                    e.Handled = true;
                    break;
                case Key.Return:
                    AcceptSelected();
                    e.Handled = true;
                    break;
                // Tab accepts but is not marked handled, so focus still moves to the next control.
                case Key.Tab:
                    AcceptSelected();
                    break;
                case Key.Escape:
                    ClosePopup();
                    e.Handled = true;
                    break;
            }
        }

        private void MoveSelection(int delta)
        {
            int count = PART_List.Items.Count;
            if (count == 0)
            {
                return;
            }

            // Clamps rather than wraps: Up on item 0 stays at 0, Down on the last item stays
            // there, and Down with no selection (-1) gives 0.
            int index = PART_List.SelectedIndex + delta;
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= count)
            {
                index = count - 1;
            }

            PART_List.SelectedIndex = index;
            if (PART_List.SelectedItem != null)
            {
                PART_List.ScrollIntoView(PART_List.SelectedItem);
            }
        }

        private void OnListPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked element to its list item; a click outside any item gives null and
            // is ignored.
            ListBoxItem item = ItemsControl.ContainerFromElement(PART_List, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
            {
                return;
            }

            PART_List.SelectedItem = item.DataContext;
            AcceptSelected();
            // Focus returns to the text box so typing can continue after a click.
            PART_TextBox.Focus();
            e.Handled = true;
        }

        private void AcceptSelected()
        {
            // A selection that is not an AddressSuggestion, or has a blank address, closes the
            // popup and leaves Text unchanged.
            if (!(PART_List.SelectedItem is Model.AddressSuggestion suggestion)
                || string.IsNullOrWhiteSpace(suggestion.MailAddress))
            {
                ClosePopup();
                return;
            }

            _suppressTextChanged = true;
            try
            {
                Text = suggestion.MailAddress;
                PART_TextBox.CaretIndex = PART_TextBox.Text.Length;
            }
            finally
            {
                // Reset in finally so later typing still triggers lookups even if setting Text
                // throws.
                _suppressTextChanged = false;
            }

            ClosePopup();
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ClosePopup();
        }

        private void ClosePopup()
        {
            _debounceTimer.Stop();
            // Cancelling here makes any lookup in flight stale, since its captured source no
            // longer matches _cts.
            CancelPending();
            PART_Popup.IsOpen = false;
        }

        private void CancelPending()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
        }
    }
}
