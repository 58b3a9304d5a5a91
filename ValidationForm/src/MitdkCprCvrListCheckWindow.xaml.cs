/*
 * A modal window wraps MitdkCprCvrListCheckViewModel: CreateInstance builds the view model and
 * sets it as the data context, ShowForResult shows the window modally, and afterwards the caller
 * reads the results back through ValidData and ValidMitdkData.
 */
using System.Collections.Generic;
using System.Windows;
using Model;
using Model.Mitdk.Dto;

namespace ValidationForm
{
    public partial class MitdkCprCvrListCheckWindow : Window
    {
        private IUiStringProvider _uiStringProvider;
        private MitdkCprCvrListCheckViewModel _viewModel;

        public bool? ShowForResult()
        {
            return ShowDialog();
        }

        /// <summary>
        /// Instances must come from here, because the public constructor leaves _viewModel null and
        /// the result accessors would then throw.
        /// </summary>
        public static MitdkCprCvrListCheckWindow CreateInstance(IRecipientSearchProvider searchProvider, IMitdkLookup mitdkLookup, string mailAddress, string orgCvr)
        {
            var window = new MitdkCprCvrListCheckWindow();
            window._viewModel = new MitdkCprCvrListCheckViewModel(searchProvider, mitdkLookup, mailAddress, orgCvr);
            window.DataContext = window._viewModel;
            return window;
        }

        public MitdkCprCvrListCheckWindow()
        {
            InitializeComponent();
        }

        public string ValidData()
        {
            return _viewModel.ValidData;
        }

        public List<MitdkContactPointWrapperDto> ValidMitdkData()
        {
            return _viewModel.ValidMitdkData;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowForResult return true; it
            // does not check whether a lookup is still running.
            this.DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
