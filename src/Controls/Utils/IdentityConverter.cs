/*
 * Binding converter that returns its value unchanged in both directions, ignoring the target type,
 * parameter and culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Belrezo.AvenueClient.Controls.Utils
{
	public class IdentityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		#endregion IValueConverter Members
	}
}
