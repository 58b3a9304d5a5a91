/*
 * Modal window for picking the user's own mailbox. Done refuses to close while the selection is
 * blank and shows an error through the view model instead. OwnMailbox returns the trimmed choice
 * afterwards.
 */
using System.Collections.Generic;
using System.Windows;
using Model;

namespace ValidationForm
{
    public partial class SelectOwnMailboxWindow
    {
        private IUiStringProvider _uiStringProvider;
        private SelectOwnMailboxViewModel _viewModel;

        public SelectOwnMailboxWindow()
        {
            InitializeComponent();
        }

        public bool? ShowForResult()
        {
            return ShowDialog();
        }

        public static SelectOwnMailboxWindow CreateInstance(IUiStringProvider uiStringProvider, List<string> mailaddresses)
        {
            var w = new SelectOwnMailboxWindow();
            w._uiStringProvider = uiStringProvider;
            w._viewModel = new SelectOwnMailboxViewModel(uiStringProvider, mailaddresses);
            w.DataContext = w._viewModel;
            return w;
        }

        public string OwnMailbox()
        {
            // Trimmed here as in the Done check, so " a@b " comes back as "a@b". The result is
            // null when nothing was chosen.
            return _viewModel.OwnMailbox?.Trim();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_viewModel.OwnMailbox?.Trim()))
            {
                // The dialog stays open with this message shown, and the next change to OwnMailbox
                // clears it.
                _viewModel.ErrorMessage = "Din personlige konto skal vælges!";
                return;
            }
            DialogResult = true;
        }
    }
}
