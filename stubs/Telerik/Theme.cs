// Stand-in for Telerik's Theme (third-party WPF library, not served by any registry): a named
// theme value that the stand-in controls do not apply.

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A Telerik theme, identified by name only.
    /// </summary>
    public class Theme
    {
        public Theme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
