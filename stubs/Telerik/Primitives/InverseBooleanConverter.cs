// Part of the stand-in for Telerik RadControls for WPF (third-party WPF controls, not served by
// any registry): the client imports Telerik.Windows.Controls.Primitives, so the namespace must
// exist. It holds this helper of the stand-in's own templates.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>
    /// Converts a bool to its negation, both ways; anything that is not true counts as false.
    /// </summary>
    internal sealed class InverseBooleanConverter : IValueConverter
    {
        public static readonly InverseBooleanConverter Instance = new InverseBooleanConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }
    }
}
