/*
 * Multi-value converter that picks an image for a slideshow entry from a URL, a MediaType and a
 * host element. Audio and video get fixed small icons. Missing or non-string URLs, unknown types
 * and exceptions fall back to the 128-pixel mark image.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Belrezo.Common.Objects;
using Belrezo.Util;

namespace Belrezo.AvenueClient.Controls.Utils
{
    public class ImageSlideShowConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length <= 0)
                return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.Relative));

            if (!(values[0] is string))
                return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.Relative));

            string url = (string)values[0];
            // Expects the bound values in the order URL, media type, host element.
            MediaType mediaType = (MediaType)values[1];
            FrameworkElement delayParent = (FrameworkElement)values[2];

            if (string.IsNullOrEmpty(url))
                return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.Relative));
            
            try
            {
                switch (mediaType)
                {
                    case MediaType.Image:
                        // For images, the URL goes to ImageAsyncHelper on the host element, and
                        // the converter itself returns null below.
                        ImageAsyncHelper.SetSourceUri(delayParent, new Uri(url, UriKind.RelativeOrAbsolute));
                        break;

                    case MediaType.Audio:
                        return new BitmapImage(new Uri("/Images/16/audio.gif", UriKind.Relative));
                    
                    case MediaType.Video:
                        return new BitmapImage(new Uri("/Images/16/video.gif", UriKind.Relative));
                    
                    default:
                        return new BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
                return new BitmapImage(new System.Uri("/Images/128/Belrezo_Mark.png", UriKind.Relative));
            }

            // Reached only from the Image case.
            return null;
        }

        /// <summary>
        /// One-way converter: nothing is converted back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
