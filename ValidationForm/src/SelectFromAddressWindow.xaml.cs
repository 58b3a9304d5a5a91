/*
 * Modal dialog for choosing a sender mailbox from a supplied list. ShowForResult returns this
 * namespace's DialogResult value rather than a nullable bool. That value is Cancel unless Done was
 * clicked with a sender selected. SelectedSender then yields the chosen mailbox's MailAddress.
 */
using System.Windows;
using System.Collections.Generic;
using Model;

namespace ValidationForm
{
    public partial class SelectFromAddressWindow
    {
        private SelectFromAddressViewModel _viewModel;
        private DialogResult _result;

        public SelectFromAddressWindow()
        {
            InitializeComponent();
            // The default is Cancel, so closing the window any way other than Done reports Cancel.
            _result = ValidationForm.DialogResult.Cancel;
        }

        public DialogResult ShowForResult()
        {
            ShowDialog();
            return _result;
        }

        public static SelectFromAddressWindow CreateInstance(IUiStringProvider uiStringProvider,
            List<SecureMailBox> senders)
        {
            var viewModel = new SelectFromAddressViewModel(uiStringProvider, senders);
            return new SelectFromAddressWindow
            {
                _viewModel = viewModel,
                DataContext = viewModel
            };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicking Done with nothing selected does nothing, and the window stays open.
            if (_viewModel.SelectedSender == null)
            {
                return;
            }
            _result = ValidationForm.DialogResult.OK;
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _result = ValidationForm.DialogResult.Cancel;
            DialogResult = false;
        }

        /// <summary>
        /// Meant for use after an OK result. It dereferences SelectedSender, which is null when
        /// nothing was picked.
        /// </summary>
        public string SelectedSender()
        {
            return _viewModel.SelectedSender.MailAddress;
        }
    }
}
