/*
 * Hosts a web page in a WebView2 control and bridges it to an IModernUiHost. On load it maps the
 * built asset folder to a virtual host, or uses a configured dev server URL, and navigates to the
 * host's surface. The page sends JSON "invoke" messages carrying an id, method and params. Each is
 * passed to the host and answered with a "result" message echoing the id, then either a
 * "stateChanged" event or closing of the window once the host reports itself closed. Window
 * placement goes through ModernWebViewLayout: applied at construction, kept right-docked on
 * resize, saved on close.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Serilog;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValidationForm.ModernUi;

namespace ValidationForm
{
    public partial class ModernWebViewWindow : Window
    {
        private readonly IModernUiHost _host;
        private readonly string _assetFolder;
        private readonly string _devServerUrl;
        /// <summary>
        /// Ensures only one close is queued after the host reports IsClosed.
        /// </summary>
        private bool _closeRequested;
        /// <summary>
        /// Set while layout code resizes the window so the SizeChanged it raises does not re-enter
        /// KeepRightDocked.
        /// </summary>
        private bool _isApplyingLayout;

        public ModernWebViewWindow(IModernUiHost host)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _devServerUrl = ModernUiAssetLocator.TryGetDevServerUrl();
            // The asset folder is resolved only when no dev server URL is set; otherwise it stays
            // null and no virtual host is mapped.
            _assetFolder = string.IsNullOrWhiteSpace(_devServerUrl)
                ? ModernUiAssetLocator.ResolveAssetFolder()
                : null;

            InitializeComponent();
            Title = host.WindowTitle ?? "IXNEBEX Add-In";

            _isApplyingLayout = true;
            ModernWebViewLayout.ApplyToWindow(this);
            _isApplyingLayout = false;

            Loaded += ModernWebViewWindow_Loaded;
            SizeChanged += ModernWebViewWindow_SizeChanged;
            Closed += ModernWebViewWindow_Closed;
        }

        private void ModernWebViewWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isApplyingLayout)
            {
                return;
            }

            _isApplyingLayout = true;
            ModernWebViewLayout.KeepRightDocked(this);
            _isApplyingLayout = false;
        }

        private void ModernWebViewWindow_Closed(object sender, EventArgs e)
        {
            ModernWebViewLayout.SaveWindowLayout(this);
        }

        private async void ModernWebViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A creation failure lands in the catch below, which hides the web view and shows
                // the message in errorText instead.
                await webView.EnsureCoreWebView2Async();
                CoreWebView2 core = webView.CoreWebView2;
                core.WebMessageReceived += CoreWebView2_WebMessageReceived;

                if (!string.IsNullOrWhiteSpace(_assetFolder))
                {
                    core.SetVirtualHostNameToFolderMapping(
                        ModernUiAssetLocator.VirtualHost,
                        _assetFolder,
                        CoreWebView2HostResourceAccessKind.Allow);
                }

                // A blank URL is treated as missing assets and reported through the same catch.
                string appUrl = ModernUiAssetLocator.BuildAppUrl(_host.SurfaceName, _devServerUrl, _assetFolder);
                if (string.IsNullOrWhiteSpace(appUrl))
                {
                    throw new FileNotFoundException("Modern UI assets were not found. Build modern-ui or set ModernUiDevServerUrl.");
                }

                core.Navigate(appUrl);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Modern UI WebView2 failed for surface {Surface}", _host.SurfaceName);
                webView.Visibility = Visibility.Collapsed;
                errorText.Text = "Modern UI (WebView2) could not start. Install Microsoft Edge WebView2 Runtime, build the React app, or set AddInUiTheme to Legacy."
                    + Environment.NewLine + Environment.NewLine + ex.Message;
                errorText.Visibility = Visibility.Visible;
            }
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                string json = e.TryGetWebMessageAsString();
                if (string.IsNullOrWhiteSpace(json))
                {
                    return;
                }

                JObject message = JObject.Parse(json);
                // Only messages whose type is "invoke", in any case, are handled; others are
                // dropped without a reply.
                if (!string.Equals(message.Value<string>("type"), "invoke", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                string id = message.Value<string>("id");
                string method = message.Value<string>("method");
                // Missing or non-object params become an empty object, so the host never receives
                // null.
                JObject parameters = message["params"] as JObject ?? new JObject();

                if (string.Equals(method, "searchRecipients", StringComparison.OrdinalIgnoreCase))
                {
                    // Not awaited, so the search runs without holding up this handler; its own
                    // try/catch posts either the result or the error.
                    _ = HandleSearchRecipientsAsync(id, parameters);
                    return;
                }

                object result;
                try
                {
                    // A host exception goes back to the page as an error reply under the same id.
                    result = _host.Invoke(method, parameters);
                }
                catch (Exception ex)
                {
                    PostResult(id, null, ex.Message);
                    return;
                }

                PostResult(id, result, null);

                // The close is deferred with BeginInvoke so the reply is already posted and this
                // handler returns first; DialogResult is true unless the host's result is Cancel.
                if (_host.IsClosed && !_closeRequested)
                {
                    _closeRequested = true;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DialogResult = _host.DialogResult != ValidationForm.DialogResult.Cancel;
                        Close();
                    }));
                }
                else if (result != null)
                {
                    // A non-null result is also broadcast as "stateChanged" for page listeners.
                    PostEvent("stateChanged", result);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to process modern UI message");
            }
        }

        private async Task HandleSearchRecipientsAsync(string id, JObject parameters)
        {
            try
            {
                object result;
                // Only ModernMainWindowHost can search; other hosts answer with an empty array.
                if (_host is ModernMainWindowHost mainHost)
                {
                    string query = parameters?.Value<string>("query");
                    result = await mainHost.SearchRecipientsAsync(query);
                }
                else
                {
                    result = Array.Empty<object>();
                }

                PostResult(id, result, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Recipient typeahead search failed in modern UI");
                PostResult(id, null, ex.Message);
            }
        }

        private void PostResult(string id, object result, string error)
        {
            // Replies are skipped when the WebView2 core never started.
            if (webView?.CoreWebView2 == null)
            {
                return;
            }

            JObject envelope = new JObject
            {
                ["type"] = "result",
                ["id"] = id,
            };

            // An error and a result are exclusive: a non-blank error sends only "error".
            if (!string.IsNullOrWhiteSpace(error))
            {
                envelope["error"] = error;
            }
            else
            {
                // Results and event payloads share ModernUiJson.Serializer, so both use the same
                // JSON settings.
                envelope["result"] = result == null ? null : JToken.FromObject(result, ModernUiJson.Serializer);
            }

            webView.CoreWebView2.PostWebMessageAsJson(envelope.ToString(Formatting.None));
        }

        private void PostEvent(string name, object payload)
        {
            if (webView?.CoreWebView2 == null)
            {
                return;
            }

            JObject envelope = new JObject
            {
                ["type"] = "event",
                ["name"] = name,
                ["payload"] = payload == null ? null : JToken.FromObject(payload, ModernUiJson.Serializer),
            };

            webView.CoreWebView2.PostWebMessageAsJson(envelope.ToString(Formatting.None));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The host learns of the cancel before the window closes with DialogResult false.
            _host.RequestClose(ValidationForm.DialogResult.Cancel);
            DialogResult = false;
            Close();
        }
    }
}
