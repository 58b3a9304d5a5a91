using Model;

namespace ValidationForm
{
    /// <summary>
    /// Reads the add-in UI theme preference (Modern or Legacy).
    /// </summary>
    public static class AddInUiThemeHelper
    {
        public const string ThemeModern = "Modern";
        public const string ThemeLegacy = "Legacy";

        /// <summary>
        /// Null access or a missing theme value counts as not Modern; the match ignores case, so
        /// "modern" also qualifies.
        /// </summary>
        public static bool IsModern(IDataAccess dataAccess)
        {
            return dataAccess != null
                && (dataAccess.AddInUiTheme ?? string.Empty).Equals(ThemeModern, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the command should still open the WPF validation wizard.
        /// </summary>
        public static bool ShouldUseClassicValidationWindow(IDataAccess dataAccess)
        {
            if (dataAccess == null)
            {
                return true;
            }

            if (!IsModern(dataAccess))
            {
                return true;
            }

            // Even in Modern mode, any of these visibility flags being set keeps the classic WPF
            // wizard.
            return dataAccess.NgDpVisible || dataAccess.MitdkVisible || dataAccess.EboksVisible;
        }
    }
}
