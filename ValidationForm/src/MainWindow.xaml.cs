/*
 * Modal WPF window that hosts the recipient validation form and reports which button the user
 * closed it with. CreateInstance passes the services into a ViewModel, makes that the DataContext,
 * waits for it to finish initializing, and then restores the saved size, position and tab.
 * ShowForResult blocks in ShowDialog and returns the DialogResult that the button handlers set.
 * The OK handler runs a fixed chain of checks and closes only when all of them pass, while Cancel
 * and SaveAndReturn close with less checking or none. Each closing button writes the current
 * layout to ViewInfo.json, which GetViewInfo reads back and throws away if the virtual screen size
 * has changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Model;
using Newtonsoft.Json;
using Serilog;
using System.Windows.Threading;
using Model.NgDP;
using Model.Mitdk;

namespace ValidationForm
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, ILiveViewInfo
    {
        private IUiStringProvider _uiStringProvider;
        private IRecipientSearchProvider _searchProvider;
        /// <summary>
        /// Set only by CreateInstance, and the button handlers dereference it, so the window has to
        /// be built through CreateInstance.
        /// </summary>
        private ViewModel _viewModel;
        /// <summary>
        /// Set to Cancel in the constructor and replaced only by the OK, Cancel and SaveAndReturn
        /// handlers, so closing the window any other way reports Cancel.
        /// </summary>
        private DialogResult _result;
        private IDataAccess _access;

        /// <summary>
        /// Blocks until the dialog closes, then returns whatever result the last closing handler
        /// stored.
        /// </summary>
        public DialogResult ShowForResult()
        {
            ShowDialog();
            return _result;
        }

        public static MainWindow CreateInstance(string version, IDataAccess dataAccess, IUiStringProvider uiStringProvider, IRecipientSearchProvider searchProvider,
            IRecipientValidator validator, Task<IEnumerable<SecureMailBox>> sendersTask, INgDpLookup ngDpLookup, NgDpMessageHeaderInfo ngDpMessageHeaderInfo, IMitdkLookup mitdkLookup, MitdkMessageHeaderInfo mitdkMessageHeaderInfo, string subject, bool onlyInternalRecipientsAllowedNgDp, bool onlyInternalRecipientsAllowedMitdk, List<string> mainDocumentList, Tuple<string, MailAddressType>[] initialReceivers = null, IOutlookRecipientSync recipientSync = null,
            bool rmsEncryptionActive = false, string rmsEncryptionLabelName = null, IRecipientSuggestionSource suggestionSource = null)
        {
            MainWindow window = new MainWindow();

            window._access = dataAccess;
            window._uiStringProvider = uiStringProvider;
            window._searchProvider = searchProvider;
            // Passes the window itself into the ViewModel next to the services.
            window._viewModel = new ViewModel(version, dataAccess, uiStringProvider, searchProvider, validator, sendersTask, ngDpLookup, ngDpMessageHeaderInfo, mitdkLookup, mitdkMessageHeaderInfo, subject, onlyInternalRecipientsAllowedNgDp, onlyInternalRecipientsAllowedMitdk, window, mainDocumentList, initialReceivers, rmsEncryptionActive, rmsEncryptionLabelName, true, suggestionSource);
            window._viewModel.RecipientSync = recipientSync;
            window.DataContext = window._viewModel;
            // AdjustView reads the NgDp, Mitdk and Eboks visibility from the view model, so it
            // runs only after WaitOnInitializeDone has returned.
            window._viewModel.WaitOnInitializeDone();
            window.AdjustView();

            return window;
        }

        /// <summary>
        /// Restores the saved layout, and changes nothing when no usable ViewInfo.json exists. The
        /// saved NgDp or Mitdk tab is used only if that tab is visible. Otherwise the first visible
        /// tab in the order NgDp, Mitdk, Eboks is chosen. Example: the saved tab is Mitdk, Mitdk is
        /// hidden and NgDp is visible, so NgDp is selected. Any exception is logged and the window
        /// keeps its XAML layout.
        /// </summary>
        public void AdjustView()
        {
            try
            {
                // Read window size and tab from file ViewInfo.json if it exists
                var viewInfo = GetViewInfo();
                if (viewInfo != null)
                {
                    // Height and width are set through the view model, while state and position
                    // are set directly on the window.
                    _viewModel.WindowHight = viewInfo.Height;
                    _viewModel.WindowWidth = viewInfo.Width;
                    // GetLiveViewInfo stored the state as the int value of WindowState, and it is
                    // cast back here.
                    this.WindowState = (WindowState)viewInfo.State;
                    this.Top = viewInfo.Top;
                    this.Left = viewInfo.Left;
                    bool ngDpVisible = _viewModel.NgDpViewModel?.NgDpVisible ?? false;
                    bool mitdkVisible = _viewModel.MitdkViewModel?.MitdkVisible ?? false;
                    if (ngDpVisible && viewInfo.NgDpTabSelected)
                    {
                        tabCtrl.SelectedItem = tabNgDp;
                        ScrollNgDpViewToTop();
                    }
                    else if (mitdkVisible && viewInfo.MitdkTabSelected)
                    {
                        tabCtrl.SelectedItem = tabMitdk;
                        ScrollMitdkViewToTop();
                    }
                    else if (ngDpVisible)
                    {
                        tabCtrl.SelectedItem = tabNgDp;
                        ScrollNgDpViewToTop();
                    }
                    else if (mitdkVisible)
                    {
                        tabCtrl.SelectedItem = tabMitdk;
                        ScrollMitdkViewToTop();
                    }
                    else if (_viewModel.EboksVisible)
                    {
                        tabCtrl.SelectedItem = tabEboks;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to adjust view");
            }
        }

        /// <summary>
        /// Keeps the current tab if it is NgDp or Mitdk and still visible, and only scrolls it to
        /// the top. Otherwise it falls back to the first visible tab in the order NgDp, Mitdk,
        /// Eboks. Example: with Eboks selected and NgDp visible, the selection moves to NgDp. If no
        /// tab is visible, the selection is left alone.
        /// </summary>
        public void AdjustTabs()
        {
            bool ngDpVisible = _viewModel.NgDpViewModel?.NgDpVisible ?? false;
            bool mitdkVisible = _viewModel.MitdkViewModel?.MitdkVisible ?? false;
            if (tabCtrl.SelectedItem == tabNgDp && ngDpVisible)
            {
                ScrollNgDpViewToTop();
                return;
            }
            if (tabCtrl.SelectedItem == tabMitdk && mitdkVisible)
            {
                ScrollMitdkViewToTop();
                return;
            }
            if (ngDpVisible)
            {
                tabCtrl.SelectedItem = tabNgDp;
                ScrollNgDpViewToTop();
            }
            else if (mitdkVisible)
            {
                tabCtrl.SelectedItem = tabMitdk;
                ScrollMitdkViewToTop();
            }
            else if (_viewModel.EboksVisible)
            {
                tabCtrl.SelectedItem = tabEboks;
            }
        }

        /// <summary>
        /// Queues the scroll at Loaded priority so it runs after pending layout work. A tab that
        /// was just selected can then build its content before it is scrolled.
        /// </summary>
        public void ScrollNgDpViewToTop()
        {
            scrollViewerNgDp.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                scrollViewerNgDp.ScrollToTop();
            }));
        }

        /// <summary>
        /// Same deferred scroll as ScrollNgDpViewToTop, for the Mitdk tab.
        /// </summary>
        public void ScrollMitdkViewToTop()
        {
            scrollViewerMitdk.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                scrollViewerMitdk.ScrollToTop();
            }));
        }

        /// <summary>
        /// Null unless a main document is selected. An empty or whitespace-only selection also
        /// gives null.
        /// </summary>
        public EboksHeaderInfo EboksHeaderInfo
        {
            get { 
                if(!string.IsNullOrWhiteSpace(_viewModel.SelectedMainDocument)) {
                    return new EboksHeaderInfo() { MainDocumentFile = _viewModel.SelectedMainDocument };
                }
                return null;
            }
        }
        public MainWindow()
        {
            InitializeComponent();
            // Default result, so the window reports Cancel unless a button handler replaces it.
            _result = ValidationForm.DialogResult.Cancel;
        }

        /// <summary>
        /// OK handler. It runs the checks in a fixed order and stops at the first failure with an
        /// information box, which leaves the dialog open. Only when every check passes does it
        /// remember the sender and latest contact points and close with OK.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedSender == null)
            {
                // .Result blocks until the localized text is available.
                MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!_viewModel.AllAddressesHaveBeenValidated())
            {
                MessageBox.Show(_uiStringProvider.GetString("msg_info_validation_required").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            
            if (!_viewModel.MinimumOneAddressIsSpecified())
            {
                MessageBox.Show(_uiStringProvider.GetString("msg_info_receivers").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // When a signature is requested, at most ten DP receivers are accepted. Eleven shows
            // the limit message.
            if (_viewModel.RequestEboksSignature && _viewModel.ReceiversDP.Length>10)
            {
                MessageBox.Show(_uiStringProvider.GetString("msg_max_dpsignaturereceivers").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // An empty or whitespace message means the NgDp data passed. Any other text is shown
            // to the user unchanged.
            var ngDpValidationError = _viewModel.ValidateNgDP();
            if (!string.IsNullOrWhiteSpace(ngDpValidationError))
            {
                MessageBox.Show(ngDpValidationError, "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var mitdkValidationError = _viewModel.ValidateMitdk();
            if (!string.IsNullOrWhiteSpace(mitdkValidationError))
            {
                MessageBox.Show(mitdkValidationError, "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Check before store last sender, to avoid storing sender if external addresses are not validated
            var externalValidationError = _viewModel.ValidateAllExternalMailAdressesAreChecked();
            if (!string.IsNullOrWhiteSpace(externalValidationError))
            {
                MessageBox.Show(externalValidationError, "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Reached only after every check has passed, so the sender and contact points are
            // stored only for a send that goes ahead.
            _viewModel.RememberSender();
            _viewModel.NgDpViewModel?.NgDpRememberLatestSenderContactPointId();
            _viewModel.MitdkViewModel?.MitdkRememberLatestSenderContactPointId();
            _result = ValidationForm.DialogResult.OK;
            // Setting DialogResult on a window opened with ShowDialog closes it. _result is set
            // first so that ShowForResult returns OK.
            this.DialogResult = true;
            // Every closing button saves the layout, so the next window opens with this size,
            // position and tab.
            StoreViewInfo();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            _result = ValidationForm.DialogResult.Cancel;
            this.DialogResult = false;
            StoreViewInfo();
        }

        /// <summary>
        /// Closes with SaveAndReturn after checking only that a sender is chosen. It skips
        /// recipient validation and the NgDp, Mitdk and external checks, and it does not remember
        /// contact points.
        /// </summary>
        private void Button_SaveAndReturn_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedSender == null)
            {
                MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            _viewModel.RememberSender();
            _result = ValidationForm.DialogResult.SaveAndReturn;
            this.DialogResult = true;
            StoreViewInfo();
        }

        /// <summary>
        /// A sender must be chosen before a contact check starts.
        /// </summary>
        private void Button_NgDpCheck_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedSender == null)
            {
                MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            _viewModel.NgDpViewModel?.NgDpCheckContact();
        }

        private void Button_MitdkCheck_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedSender == null)
            {
                MessageBox.Show(_uiStringProvider.GetString("msg_info_sender").Result,
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            _viewModel.MitdkViewModel?.MitdkCheckContact();
        }

        private void Button_NgDpAdd_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no contact point is selected. A missing NgDp view model also ends
            // here.
            if (_viewModel.NgDpViewModel?.NgDpSelectedContactPoint == null)
            {
                return;
            }

            _viewModel.NgDpViewModel?.NgDpAddContact();
        }

        private void Button_MitdkAdd_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.MitdkViewModel?.MitdkSelectedContactPoint == null)
            {
                return;
            }

            _viewModel.MitdkViewModel?.MitdkAddContact();
        }

        private void Button_MitdkRemove_Click(object sender, RoutedEventArgs e)
        {
            // Removal needs an accepted contact point to be selected, and a missing Mitdk view
            // model ends here too.
            if (_viewModel.MitdkViewModel?.MitdkSelectedAcceptedContactPoint == null)
            {
                return;
            }

            _viewModel.MitdkViewModel?.MitdkRemoveContact();
        }

        private void Button_NgDpRemove_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.NgDpViewModel?.NgDpSelectedAcceptedContactPoint == null)
            {
                return;
            }

            _viewModel.NgDpViewModel?.NgDpRemoveContact();
        }

        private void Button_NgDpSubjectAsCaseId_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.NgDpViewModel?.NgDpSetSubjectAsCaseId();
        }

        private void Button_MitdkSubjectAsCaseId_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.MitdkViewModel?.MitdkSetSubjectAsCaseId();
        }

        /// <summary>
        /// The sender combo box selection cast to SecureMailBox, or null when nothing is selected.
        /// </summary>
        public SecureMailBox SelectedSender
        {
            get
            {
                if (comboSenders.SelectedItem != null)
                {
                    return (SecureMailBox)comboSenders.SelectedItem;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Recipient data is read from the view model at the moment it is requested, normally after
        /// the dialog has closed.
        /// </summary>
        public Tuple<string, MailAddressType, MailInfo>[] ReceiversSM
        {
            get
            {
                return _viewModel.ReceiversSM;
            }
        }
        
        public Tuple<string, MailAddressType, MailInfo>[] ReceiversDP
        {
            get
            {
                return _viewModel.ReceiversDP;
            }
        }

        public MailWrapper[] MailAddressListIfExternalApprovalIsMissing
        {
            get
            {
                return _viewModel.MailAddressListIfExternalApprovalIsMissing;
            }
        }

        public NgDpMessageHeaderInfo NgDpMessageHeaderInfo
        {
            get
            {
                return _viewModel.NgDpViewModel?.NgDpMessageHeaderInfo;
            }
        }

        /// <summary>
        /// Null when there is no NgDp view model, no selected sender contact point, or no item
        /// behind it.
        /// </summary>
        public string NgDpSenderSecureMailbox
        {
            get
            {
                return _viewModel.NgDpViewModel?.NgDpSelectedSenderContactPoint?.Item?.SecureMailBoxMailAddress;
            }
        }

        public MitdkMessageHeaderInfo MitdkMessageHeaderInfo
        {
            get
            {
                return _viewModel.MitdkViewModel?.MitdkMessageHeaderInfo;
            }
        }


        /// <summary>
        /// Overwrites ViewInfo.json with an indented UTF-8 JSON snapshot from GetLiveViewInfo. A
        /// write failure is logged and not rethrown, so closing the dialog does not fail here.
        /// </summary>
        public void StoreViewInfo()
        {
            var viewInfo = GetLiveViewInfo();
            string path = Path.Combine(GetViewInfoPath(), "ViewInfo.json");
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(viewInfo, Formatting.Indented), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to store ViewInfo in " + path);
            }
        }

        /// <summary>
        /// Returns the saved layout. It returns null when the file is missing, blank or unreadable,
        /// or was saved under a different virtual screen size. Example: a file saved at 3840x1080
        /// and read at 1920x1080 is deleted and null is returned, so the window is not placed where
        /// no screen exists. Blank files are kept. Parse failures are logged and also leave the
        /// file in place.
        /// </summary>
        public static ViewInfo GetViewInfo()
        {
            // Truncated to int to match the int screen fields that GetLiveViewInfo writes.
            int currentVirtualScreenHeight = (int)SystemParameters.VirtualScreenHeight;
            int currentVirtualScreenWidth = (int)SystemParameters.VirtualScreenWidth;
            string path = Path.Combine(GetViewInfoPath(), "ViewInfo.json");
            try
            {
                if (File.Exists(path))
                {
                    string input = File.ReadAllText(path, Encoding.UTF8);
                    if (!String.IsNullOrWhiteSpace(input))
                    {
                        var viewInfo = JsonConvert.DeserializeObject<ViewInfo>(input);
                        if (viewInfo == null 
                            || viewInfo.VirtualScreenHeight != currentVirtualScreenHeight
                            || viewInfo.VirtualScreenWidth != currentVirtualScreenWidth)
                        {
                            Log.Information("ViewInfo.json was saved when the system had another screen resolution. The ViewInfo.json is deleted and not used!");
                            File.Delete(path);
                            return null;
                        }

                        return viewInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to retrieve ViewInfo from " + path);
            }

            return null;
        }

        /// <summary>
        /// Creates the folder under local application data when it is missing. If creation fails,
        /// the error is logged and the path is still returned. A later read then finds no file, and
        /// a later write fails and is logged by StoreViewInfo.
        /// </summary>
        public static string GetViewInfoPath()
        {
            string semiPermPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Calvevel\\IxnebexAddIn\\ViewInfo");
            if (!Directory.Exists(semiPermPath))
            {
                try
                {
                    Directory.CreateDirectory(semiPermPath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to create cache folder " + semiPermPath);
                }
            }

            return semiPermPath;
        }

        /// <summary>
        /// Snapshot of the current layout. Size falls back to 800 by 675 when there is no view
        /// model. Both tab flags are false when the Eboks tab or no tab is selected, which makes
        /// AdjustView fall back to the first visible tab.
        /// </summary>
        public ViewInfo GetLiveViewInfo()
        {
            return new ViewInfo()
            {
                Top = this.Top,
                Left = this.Left,
                Height = _viewModel?.WindowHight ?? 675,
                Width = _viewModel?.WindowWidth ?? 800,
                State = (int)this.WindowState,
                NgDpTabSelected = tabCtrl.SelectedItem == tabNgDp,
                MitdkTabSelected = tabCtrl.SelectedItem == tabMitdk,
                VirtualScreenHeight = (int)SystemParameters.VirtualScreenHeight,
                VirtualScreenWidth = (int)SystemParameters.VirtualScreenWidth
            };
        }

        /// <summary>
        /// The reorder buttons act on the selected accepted Mitdk contact point and do nothing
        /// without a Mitdk view model.
        /// </summary>
        private void MitdkSelectedAcceptedContactPoinsMoveUpButton(object sender, RoutedEventArgs e)
        {
            _viewModel.MitdkViewModel?.MitdkSelectedAcceptedContactPointMoveUp();
        }

        private void MitdkSelectedAcceptedContactPoinsMoveDownButton(object sender, RoutedEventArgs e)
        {
            _viewModel.MitdkViewModel?.MitdkSelectedAcceptedContactPointMoveDown();
        }
    }
}
