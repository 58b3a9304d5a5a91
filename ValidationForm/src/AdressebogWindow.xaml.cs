/*
 * Modal window hosting the address-book view model. CreateInstance wires the view model as
 * DataContext and focuses the search box. ShowForResult then shows the window modally, and
 * afterwards CheckedItems yields the ticked recipients. Pressing Enter in the search box runs the
 * search command directly.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Model;

namespace ValidationForm
{
    public partial class AdressebogWindow
    {
        private IUiStringProvider _uiStringProvider;
        private AdressebogViewModel _viewModel;

        public AdressebogWindow()
        {
            InitializeComponent();
        }

        public bool? ShowForResult()
        {
            return ShowDialog();
        }

        public static AdressebogWindow CreateInstance(IUiStringProvider uiStringProvider, IRecipientSearchProvider searchProvider)
        {
            // The object initializer can set private fields only because this factory lives inside
            // the class. The parameterless constructor leaves _viewModel null, so the key handler
            // and CheckedItems depend on instances coming from here.
            var w = new AdressebogWindow {_uiStringProvider = uiStringProvider, _viewModel = new AdressebogViewModel(uiStringProvider, searchProvider) };
            w.DataContext = w._viewModel;
            w.textSearch.Focus();
            return w;
        }

        public IEnumerable<MailRecipient> CheckedItems => _viewModel.CheckedItems;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowForResult
            // then returns that value.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The preview handler sees Enter before the text box does. The window is passed as the
            // command parameter, which the search action does not read.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                _viewModel.SearchCommand.Execute(this);
            }
        }
    }
}
