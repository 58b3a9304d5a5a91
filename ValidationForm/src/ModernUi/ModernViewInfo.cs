/*
 * Saved window position and size together with the virtual screen size, without the window state
 * or tab flags that ViewInfo carries.
 */
using System.Windows;

namespace ValidationForm.ModernUi
{
    public sealed class ModernViewInfo
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int VirtualScreenWidth { get; set; }

        public int VirtualScreenHeight { get; set; }
    }
}
