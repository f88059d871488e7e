// Stand-in for Telerik's StyleManager (third-party WPF library, not served by any registry): only
// the member the client uses. The theme is remembered; the stand-in controls keep the WPF look.

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Application-wide theme setting.
    /// </summary>
    public static class StyleManager
    {
        /// <summary>The theme chosen for the application; it changes no control's look.</summary>
        public static Theme ApplicationTheme { get; set; }
    }
}
