/*
 * WPF binding converter that turns a Product into an image, falling back to a bundled mark image
 * when there is no product or no usable path.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Utils
{
	[ValueConversion(typeof(Product), typeof(System.Windows.Media.ImageSource))]
	public class BannerImageConverter : IValueConverter
	{
		/// <summary>
		/// Converts a product into an image by choosing the largest image 
		/// available in the Product object
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Tries the large banner, then the small banner, the large icon and the small icon,
			// and uses the first non-empty path. For example, with both banner paths empty and
			// IconPathLarge set, the large icon is used.
			try
			{
				Product p = value as Product;

				if (null == p)
					return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));

				if (!string.IsNullOrEmpty(p.BannerPathLarge))
					return new BitmapImage(new Uri(p.BannerPathLarge, UriKind.RelativeOrAbsolute));
				else if (!string.IsNullOrEmpty(p.BannerPathSmall))
					return new BitmapImage(new Uri(p.BannerPathSmall, UriKind.RelativeOrAbsolute));
				else if (!string.IsNullOrEmpty(p.IconPathLarge))
					return new BitmapImage(new Uri(p.IconPathLarge, UriKind.RelativeOrAbsolute));
				else if (!string.IsNullOrEmpty(p.IconPathSmall))
					return new BitmapImage(new Uri(p.IconPathSmall, UriKind.RelativeOrAbsolute));
				else
					return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
			}
			catch (Exception)
			{
				// Any exception raised while building the image, such as a malformed path given to
				// Uri, also yields the fallback mark.
				return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
			}
		}

		/// <summary>
		/// One-way only: converting back always gives null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
