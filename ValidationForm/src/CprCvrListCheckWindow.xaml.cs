/*
 * Modal window around the list-check view model. CreateInstance builds the view model and sets it
 * as DataContext. After ShowForResult the caller reads ValidData and ValidNgDpData. The Done and
 * Cancel handlers only set DialogResult, which closes the window.
 */
using System.Collections.Generic;
using System.Windows;
using Model;
using Model.NgDP.Dto;

namespace ValidationForm
{
    public partial class CprCvrListCheckWindow
    {
        private IUiStringProvider _uiStringProvider;
        private CprCvrListCheckViewModel _viewModel;

        public CprCvrListCheckWindow()
        {
            InitializeComponent();
        }

        public bool? ShowForResult()
        {
            return ShowDialog();
        }

        public static CprCvrListCheckWindow CreateInstance(IRecipientSearchProvider searchProvider, INgDpLookup ngDpLookup, string mailAddress, string orgCvr)
        {
            var w = new CprCvrListCheckWindow { _viewModel = new CprCvrListCheckViewModel(searchProvider, ngDpLookup, mailAddress, orgCvr) };
            w.DataContext = w._viewModel;
            return w;
        }

        /// <summary>
        /// The semicolon-joined valid entries from the last completed check, or null if no check
        /// has set it.
        /// </summary>
        public string ValidData()
        {
            return _viewModel.ValidData;
        }

        /// <summary>
        /// Returns the same list instance the view model fills and clears, not a copy.
        /// </summary>
        public List<ContactPointWrapperDto> ValidNgDpData()
        {
            return _viewModel.ValidNgDpData;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
