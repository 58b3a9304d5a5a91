/*
 * A modal CVR search window runs over MitdkCvrSearchViewModel. CreateInstance builds the view
 * model from the search string and org CVR, places the window relative to the live-view info when
 * there is any, and runs CheckCommand once so that results are ready when the window first shows.
 * Pressing Return reruns the check, and the OK button closes the window only when an item is
 * selected, which the caller then reads through GetSelectedItem.
 */
using System.Windows;
using System.Windows.Input;
using Model;
using Model.Mitdk;

namespace ValidationForm
{
    public partial class MitdkCvrSearchWindow  : Window
    {
        private IUiStringProvider _uiStringProvider;
        private MitdkCvrSearchViewModel _viewModel;

        public bool? ShowForResult()
        {
            return ShowDialog();
        }

        /// <summary>
        /// Create instance of form.
        /// </summary>
        public static MitdkCvrSearchWindow CreateInstance(IMitdkLookup mitdkLookup, string searchString, string orgCvr, ILiveViewInfo liveViewInfo)
        {
            var searchWindow = new MitdkCvrSearchWindow();
            searchWindow._viewModel = new MitdkCvrSearchViewModel(mitdkLookup, searchString, orgCvr);

            searchWindow.DataContext = searchWindow._viewModel;

            var info = liveViewInfo?.GetLiveViewInfo();
            if (info != null)
            {
                // The window opens 100 units below and 135 to the right of the live-view origin;
                // without info, WPF's default placement is used.
                searchWindow.Top = info.Top + 100;
                searchWindow.Left = info.Left + 135;
            }
            
            // The first search runs before the window is shown, with the window itself passed as
            // the command parameter.
            searchWindow._viewModel.CheckCommand.Execute(searchWindow);
            
            return searchWindow;
        }

        public MitdkCvrSearchWindow()
        {
            InitializeComponent();
            tbSearch.Focus();
        }

        public MitdkCvrSearchItem GetSelectedItem()
        {
            return _viewModel.SelectedCvrSearchItem;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is selected, OK does nothing and the window stays open.
            if (_viewModel.SelectedCvrSearchItem != null)
            {
                this.DialogResult = true;
            }
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return reruns the search from anywhere in the window, because a preview event is
            // raised before the focused control sees the key.
            if (e.Key == Key.Return)
            {
                _viewModel.CheckCommand.Execute(this);
            }
        }
    }
}
