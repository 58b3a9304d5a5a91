/*
 * Layout provider for the web-view UI that reports layout from ModernWebViewLayout and ignores
 * requests to adjust the view or tabs.
 */
using Model;

namespace ValidationForm.ModernUi
{
    internal sealed class ModernLiveViewInfo : ILiveViewInfo
    {
        public ViewInfo GetLiveViewInfo()
        {
            return ModernWebViewLayout.CreateViewInfo();
        }

        public void AdjustView()
        {
        }

        public void AdjustTabs()
        {
        }
    }
}
