/*
 * Places the web-view window as a panel docked to the right edge of the primary work area, and
 * persists its size and position as indented JSON under the user's local application data folder.
 * A stored layout is discarded and replaced by the default when it was saved under a different
 * virtual screen size or leaves less than 80 by 80 pixels visible. The default is 240 wide and
 * full height, and it is written back to the file. ApplyLayout ignores the stored Left and
 * recomputes it from the work area's right edge. Read and write errors are logged and treated as
 * if no layout exists.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Model;
using Newtonsoft.Json;
using Serilog;

namespace ValidationForm.ModernUi
{
    public static class ModernWebViewLayout
    {
        public const int DefaultWidth = 240;
        public const int MinWidth = 240;
        public const int MinHeight = 200;
        /// <summary>
        /// The minimum width and height of the overlap with the work area for a layout to count as
        /// visible.
        /// </summary>
        private const int MinVisiblePixels = 80;
        private const string LayoutFileName = "ModernViewInfo.json";

        public static void ApplyToWindow(Window window)
        {
            // A missing, empty or unreadable file falls back to the default layout.
            ModernViewInfo layout = LoadValidatedLayout() ?? CreateDefaultLayout();
            ApplyLayout(window, layout);
        }

        public static void KeepRightDocked(Window window)
        {
            var workArea = SystemParameters.WorkArea;
            // Uses the rendered size when there is one, otherwise the requested size, and clamps
            // it between MinWidth and the work area width.
            int width = Clamp(window.ActualWidth > 0 ? window.ActualWidth : window.Width, MinWidth, (int)workArea.Width);
            if (Math.Abs(window.Width - width) > 0.5)
            {
                window.Width = width;
            }

            // The left edge is recomputed after any width change so the right edge sits on the
            // work area's right edge.
            window.Left = workArea.Right - (window.ActualWidth > 0 ? window.ActualWidth : window.Width);

            int height = Clamp(window.ActualHeight > 0 ? window.ActualHeight : window.Height, MinHeight, (int)workArea.Height);
            if (Math.Abs(window.Height - height) > 0.5)
            {
                window.Height = height;
            }

            // The bottom is checked before the top, so a window taller than the work area ends up
            // aligned to the top.
            if (window.Top + window.ActualHeight > workArea.Bottom)
            {
                window.Top = workArea.Bottom - window.ActualHeight;
            }

            if (window.Top < workArea.Top)
            {
                window.Top = workArea.Top;
            }
        }

        public static void SaveWindowLayout(Window window)
        {
            if (window == null)
            {
                return;
            }

            ModernViewInfo layout = CreateLayoutFromWindow(window);
            // A window that was dragged mostly off screen is snapped back to the default before
            // saving, so the next start does not restore an invisible window.
            if (!IsLayoutVisible(layout))
            {
                layout = CreateDefaultLayout();
                ApplyLayout(window, layout);
            }

            StoreLayout(layout);
        }

        public static ViewInfo CreateViewInfo()
        {
            // The stored Left is copied unchanged here, unlike in ApplyLayout.
            ModernViewInfo layout = LoadValidatedLayout() ?? CreateDefaultLayout();
            return new ViewInfo
            {
                Left = layout.Left,
                Top = layout.Top,
                Width = layout.Width,
                Height = layout.Height,
                State = (int)WindowState.Normal,
                VirtualScreenHeight = layout.VirtualScreenHeight,
                VirtualScreenWidth = layout.VirtualScreenWidth
            };
        }

        private static ModernViewInfo CreateDefaultLayout()
        {
            var workArea = SystemParameters.WorkArea;
            int width = DefaultWidth;
            // Example: with a work area spanning 0 to 1920 horizontally and 0 to 1040 vertically,
            // the default is 240 by 1040 at Left 1680, Top 0.
            int height = (int)workArea.Height;

            return new ModernViewInfo
            {
                Width = width,
                Height = height,
                Left = workArea.Right - width,
                Top = workArea.Top,
                VirtualScreenWidth = (int)SystemParameters.VirtualScreenWidth,
                VirtualScreenHeight = (int)SystemParameters.VirtualScreenHeight
            };
        }

        private static ModernViewInfo CreateLayoutFromWindow(Window window)
        {
            return new ModernViewInfo
            {
                Left = window.Left,
                Top = window.Top,
                Width = (int)Math.Round(window.ActualWidth > 0 ? window.ActualWidth : window.Width),
                Height = (int)Math.Round(window.ActualHeight > 0 ? window.ActualHeight : window.Height),
                VirtualScreenWidth = (int)SystemParameters.VirtualScreenWidth,
                VirtualScreenHeight = (int)SystemParameters.VirtualScreenHeight
            };
        }

        private static void ApplyLayout(Window window, ModernViewInfo layout)
        {
            var workArea = SystemParameters.WorkArea;

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.ResizeMode = ResizeMode.CanResize;
            window.MinWidth = MinWidth;
            window.MinHeight = MinHeight;
            window.MaxWidth = workArea.Width;
            window.MaxHeight = workArea.Height;
            // Example: a stored width of 1500 on a 1280-wide work area becomes 1280, and a stored
            // width of 100 becomes 240.
            window.Width = Clamp(layout.Width, MinWidth, (int)workArea.Width);
            window.Height = Clamp(layout.Height, MinHeight, (int)workArea.Height);
            window.WindowState = WindowState.Normal;
            // Top is clamped so the whole window height fits in the work area; this uses the
            // double overload of Clamp.
            window.Top = Clamp(layout.Top, workArea.Top, workArea.Bottom - window.Height);
            window.Left = workArea.Right - window.Width;
        }

        private static ModernViewInfo LoadValidatedLayout()
        {
            var layout = TryLoadLayout();
            if (layout == null)
            {
                return null;
            }

            int virtualScreenWidth = (int)SystemParameters.VirtualScreenWidth;
            int virtualScreenHeight = (int)SystemParameters.VirtualScreenHeight;
            // Any change in virtual screen size, such as a monitor being added or removed, resets
            // the layout and overwrites the file.
            if (layout.VirtualScreenWidth != virtualScreenWidth || layout.VirtualScreenHeight != virtualScreenHeight)
            {
                Log.Information("ModernViewInfo.json was saved on another screen layout. Resetting to default.");
                var defaultLayout = CreateDefaultLayout();
                StoreLayout(defaultLayout);
                return defaultLayout;
            }

            if (!IsLayoutVisible(layout))
            {
                Log.Information("ModernViewInfo.json placed the window outside the visible work area. Resetting to default.");
                var defaultLayout = CreateDefaultLayout();
                StoreLayout(defaultLayout);
                return defaultLayout;
            }

            return layout;
        }

        private static ModernViewInfo TryLoadLayout()
        {
            string layoutFilePath = GetLayoutFilePath();
            try
            {
                if (!File.Exists(layoutFilePath))
                {
                    return null;
                }

                string json = File.ReadAllText(layoutFilePath, Encoding.UTF8);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                // Malformed JSON throws inside the try block, so it is logged and treated like a
                // missing file.
                return JsonConvert.DeserializeObject<ModernViewInfo>(json);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read modern UI layout from {File}", layoutFilePath);
                return null;
            }
        }

        private static void StoreLayout(ModernViewInfo layout)
        {
            string layoutFilePath = GetLayoutFilePath();
            try
            {
                string directory = Path.GetDirectoryName(layoutFilePath);
                // The folder is created on first save; an empty directory name skips creation.
                if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(layoutFilePath,
                    JsonConvert.SerializeObject(layout, Formatting.Indented),
                    Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to store modern UI layout in {File}", layoutFilePath);
            }
        }

        private static string GetLayoutFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Calvevel\\IxnebexAddIn\\ViewInfo",
                LayoutFileName);
        }

        private static bool IsLayoutVisible(ModernViewInfo layout)
        {
            // Sizes below the minimums count as invisible even if the window is fully on screen.
            if (layout == null || layout.Width < MinWidth || layout.Height < MinHeight)
            {
                return false;
            }

            var requestedRect = new Rect(layout.Left, layout.Top, layout.Width, layout.Height);
            var workArea = SystemParameters.WorkArea;
            var intersection = Rect.Intersect(requestedRect, workArea);
            // Example: Left 1900 with width 240 on a 1920-wide work area overlaps by only 20
            // pixels, which is below 80, so the layout is rejected.
            return !intersection.IsEmpty && intersection.Width >= MinVisiblePixels && intersection.Height >= MinVisiblePixels;
        }

        private static int Clamp(double value, int min, int max)
        {
            // Rounds before comparing. Example: 239.6 rounds to 240 and passes a minimum of 240,
            // while 239.4 becomes 239 and is raised to 240.
            int roundedValue = (int)Math.Round(value);
            if (roundedValue < min)
            {
                return min;
            }

            if (roundedValue > max)
            {
                return max;
            }

            return roundedValue;
        }

        /// <summary>
        /// Unlike the int overload, this one does not round; if min is greater than max, min wins.
        /// </summary>
        private static double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }
    }
}
