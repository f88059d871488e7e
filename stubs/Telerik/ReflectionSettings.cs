// Stand-in for Telerik's carousel ReflectionSettings (third-party WPF library, not served by any
// registry): only the member the client sets. The stand-in carousel draws no reflections, so the
// setting is kept but has no visible effect.
using System.Windows;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Reflection options of a RadCarousel.
    /// </summary>
    public class ReflectionSettings
    {
        public Visibility Visibility { get; set; } = Visibility.Collapsed;
    }
}
