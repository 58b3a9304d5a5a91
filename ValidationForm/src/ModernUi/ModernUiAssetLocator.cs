/*
 * Finds where the web UI is loaded from. A development server URL in the add-in's registry key
 * takes precedence, and otherwise the code looks for a built asset folder containing index.html
 * near the executing assembly. BuildAppUrl combines these into the start address with a "surface"
 * query parameter, or returns null when neither source is available.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Serilog;

namespace ValidationForm.ModernUi
{
    internal static class ModernUiAssetLocator
    {
        private const string VirtualHostName = "ixnebex.modern";
        private const string DevServerRegistryValue = "ModernUiDevServerUrl";

        public static string VirtualHost => VirtualHostName;

        public static string TryGetDevServerUrl()
        {
            try
            {
                // The key is read from HKEY_LOCAL_MACHINE, so it applies to all users of the
                // machine.
                using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Calvevel\\IXNEBEXAddIn"))
                {
                    // A missing key, a missing value or a non-string value each give null.
                    return key?.GetValue(DevServerRegistryValue) as string;
                }
            }
            catch
            {
                // Any failure while reading the registry, including missing access rights, means
                // there is no dev server.
                return null;
            }
        }

        public static string ResolveAssetFolder()
        {
            string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(assemblyDir))
            {
                return null;
            }

            // Candidates are tried in order: a "modern-ui" folder beside the assembly, then
            // "modern-ui/dist" four levels up, then three levels up. The first one that contains
            // index.html wins.
            string[] candidates =
            {
                Path.Combine(assemblyDir, "modern-ui"),
                Path.GetFullPath(Path.Combine(assemblyDir, "..", "..", "..", "..", "modern-ui", "dist")),
                Path.GetFullPath(Path.Combine(assemblyDir, "..", "..", "..", "modern-ui", "dist"))
            };

            foreach (string candidate in candidates)
            {
                if (File.Exists(Path.Combine(candidate, "index.html")))
                {
                    return candidate;
                }
            }

            Log.Warning("Modern UI assets were not found next to {AssemblyDir}", assemblyDir);
            return null;
        }

        public static string BuildAppUrl(string surfaceName, string devServerUrl, string assetFolder)
        {
            string surface = "surface=" + Uri.EscapeDataString(surfaceName ?? "MainWindow");
            if (!string.IsNullOrWhiteSpace(devServerUrl))
            {
                // A trailing slash is trimmed first, so a dev URL ending in "/" becomes
                // ".../?surface=MainWindow" without a double slash.
                return devServerUrl.TrimEnd('/') + "/?" + surface;
            }

            if (!string.IsNullOrWhiteSpace(assetFolder))
            {
                // The folder path itself is not part of the URL; the page is addressed through the
                // virtual host name.
                return $"https://{VirtualHostName}/index.html?{surface}";
            }

            return null;
        }
    }
}
