/*
 * Turns a bound collection of file downloaders into a label showing how many downloads there are,
 * for display bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Belrezo.AvenueClient.AppServices;
using System.Windows;
using System.Windows.Controls;
namespace Belrezo.AvenueClient.Controls.Utils
{
    #region File Downloader Converter
    /// <summary>
    /// A converter object to display a download count.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class DownloadCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, such as an unset binding source, shows a count of zero rather than
            // failing.
            if (value == null)
                return "DOWNLOADS (0)";
                
            // Any value that is not this collection type throws an InvalidCastException here.
            ObservableCollection<FileDownloader> list = (ObservableCollection<FileDownloader>)value;

            // A collection holding three downloaders yields "DOWNLOADS (3)".
            return "DOWNLOADS (" + list.Count.ToString() + ")";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    #endregion File Downloader Converter
}
