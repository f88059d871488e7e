// Stand-in for Telerik's ThemeManager (third-party WPF library, not served by any registry): only
// the member the client uses.

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Looks up themes by name.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>Returns a theme carrying the given name (for example "Windows7").</summary>
        public static Theme FromName(string name)
        {
            return new Theme(name);
        }
    }
}
