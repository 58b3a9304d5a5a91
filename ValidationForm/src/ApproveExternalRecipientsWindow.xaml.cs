/*
 * Shows a modal dialog in which the user approves external mail recipients, and keeps its size,
 * position and window state between runs in a JSON file. CreateInstance builds the view model,
 * makes it the DataContext and restores the saved layout through AdjustView before the caller
 * opens the dialog with ShowForResult. GetViewInfo reads that layout and rejects any file saved
 * under another virtual screen size. Each of the two buttons sets DialogResult and then writes the
 * live layout through StoreViewInfo. Reads and writes share one file name under
 * MainWindow.GetViewInfoPath().
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Serilog;

namespace ValidationForm
{
    /// <summary>
    /// Interaction logic for ApproveExternalRecipientsWindow.xaml
    /// </summary>
    public partial class ApproveExternalRecipientsWindow : Window
    {
        /// <summary>
        /// Set only by CreateInstance, so windows should be created there: AdjustView, Button_Click
        /// and RemovedTlsRecipeints use it without a null check.
        /// </summary>
        private ApproveExternalRecipientsViewModel _viewModel;

        /// <summary>
        /// Blocks until the dialog closes; Button_Click sets true and Button_Cancel_Click sets
        /// false.
        /// </summary>
        public bool? ShowForResult()
        {
            return ShowDialog();
        }

        public static ApproveExternalRecipientsWindow CreateInstance(
            Model.IDataAccess dataAccess,
            MailWrapper[] addressesToApprove,
            IOutlookRecipientSync recipientSync = null,
            Action<MailWrapper> onRemoveFromParent = null,
            Func<System.Collections.Generic.IReadOnlyList<Tuple<string, MailAddressType, Model.MailInfo>>> getRecipientsForSync = null,
            bool rmsEncryptionActive = false,
            string rmsEncryptionLabelName = null)
        {
            // The view model must exist before DataContext is bound and before AdjustView, which
            // writes its size into it.
            ApproveExternalRecipientsWindow window = new ApproveExternalRecipientsWindow
            {
                _viewModel = new ApproveExternalRecipientsViewModel(
                    dataAccess,
                    addressesToApprove,
                    recipientSync,
                    onRemoveFromParent,
                    getRecipientsForSync,
                    rmsEncryptionActive,
                    rmsEncryptionLabelName),
            };
            window.DataContext = window._viewModel;

            // Runs before the window is returned so the restored layout is in place before the
            // caller shows it.
            window.AdjustView();

            return window;
        }

        public ApproveExternalRecipientsWindow()
        {
            InitializeComponent();
        }

        private void AdjustView()
        {
            var viewInfo = GetViewInfo();
            var mainWindowViewInfo = MainWindow.GetViewInfo();

            // Saved values win; otherwise the view model defaults remain.
            _viewModel.WindowHight = viewInfo?.Height ?? _viewModel.WindowHight;
            _viewModel.WindowWidth = viewInfo?.Width ?? _viewModel.WindowWidth;
            // State is stored as the int value of the enum, so a saved 2 comes back as Maximized.
            WindowState = viewInfo != null ? (WindowState)viewInfo.State : WindowState;
            // Without a saved position the window opens at the main window's saved spot, else
            // where WPF places it.
            Top = viewInfo?.Top ?? mainWindowViewInfo?.Top ?? Top;
            Left = viewInfo?.Left ?? mainWindowViewInfo?.Left ?? Left;
        }

        /// <summary>
        /// Read by the caller after the dialog has closed, since the view model itself is private.
        /// </summary>
        public bool RemovedTlsRecipeints => _viewModel.RemovedTlsRecipeints;

        public void StoreViewInfo()
        {
            var viewInfo = GetLiveViewInfo();
            // Failures to write are logged only, so closing the dialog never fails because of
            // layout storage.
            var filePath = Path.Combine(MainWindow.GetViewInfoPath(), "ViewInfoApproveExternal.json");

            try
            {
                // Overwrites the whole file on each store, so only the latest layout is kept.
                File.WriteAllText(filePath, JsonConvert.SerializeObject(viewInfo, Formatting.Indented), System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to store ViewInfoApproveExternal in {filePath}");
            }
        }

        /// <summary>
        /// The 400 by 600 fallbacks apply only when no view model is set; the virtual screen size
        /// is recorded so GetViewInfo can reject the layout later.
        /// </summary>
        public Model.ViewInfo GetLiveViewInfo()
        {
            return new Model.ViewInfo
            {
                Top = Top,
                Left = Left,
                Height = _viewModel?.WindowHight ?? 400,
                Width = _viewModel?.WindowWidth ?? 600,
                State = (int)WindowState,
                VirtualScreenHeight = (int)SystemParameters.VirtualScreenHeight,
                VirtualScreenWidth = (int)SystemParameters.VirtualScreenWidth,
            };
        }

        public static Model.ViewInfo GetViewInfo()
        {
            // Cast to int so the comparison with the stored ints is exact, e.g. 1920.0 becomes
            // 1920.
            var virtualScreenHeight = (int)SystemParameters.VirtualScreenHeight;
            var virtualScreenWidth = (int)SystemParameters.VirtualScreenWidth;
            var filePath = Path.Combine(MainWindow.GetViewInfoPath(), "ViewInfoApproveExternal.json");

            try
            {
                // A missing file, blank content or any read error all end in null, which leaves
                // AdjustView on its defaults.
                if (File.Exists(filePath))
                {
                    var content = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        var viewInfo = JsonConvert.DeserializeObject<Model.ViewInfo>(content);
                        // A layout saved under another virtual screen size could place the window
                        // off screen, so the file is deleted and defaults are used.
                        if (viewInfo == null || viewInfo.VirtualScreenHeight != virtualScreenHeight || viewInfo.VirtualScreenWidth != virtualScreenWidth)
                        {
                            Log.Information("ViewInfoApproveExternal.json was saved when the system had another screen resolution. The ViewInfo.json is deleted and not used!");
                            // Deletion runs inside the try, so if it fails the error is logged and
                            // null is still returned.
                            File.Delete(filePath);
                            return null;
                        }

                        return viewInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to retrieve ViewInfoApproveExternal from {filePath}");
            }

            return null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Approval is blocked until every external address is checked; the dialog stays open.
            if (!_viewModel.AllExternalAddressesAreChecked())
            {
                MessageBox.Show("Alle eksterne modtagere skal godkendes, før mailen kan sendes.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Setting DialogResult closes the modal dialog; layout is still stored afterwards from
            // the live values.
            DialogResult = true;
            StoreViewInfo();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            StoreViewInfo();
        }
    }
}
