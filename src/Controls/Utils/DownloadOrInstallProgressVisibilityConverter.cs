/*
 * Converts a bound ApplicationState into the visibility of a progress bar. Five states show it,
 * null collapses it, and every other state hides it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Utils
{
    /// <summary>
    /// Simple converter that determines the progress bar visibility base on Application State
    /// </summary>
    [ValueConversion(typeof (ApplicationState), typeof (Visibility))]
    public class DownloadOrInstallProgressVisibilityConverter :
        IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives Collapsed, which frees the bar's layout space. Unlisted states
            // give Hidden, which keeps that space.
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // This unboxing cast throws InvalidCastException if the bound value is not an
            // ApplicationState.
            var appState = (ApplicationState) value;

            switch (appState)
            {
                case ApplicationState.Downloading:
                case ApplicationState.UpdatingAvailable:
                case ApplicationState.Installing:
                case ApplicationState.Uninstalling:
                case ApplicationState.ReInstalling:
                    return Visibility.Visible;
                default:
                    return Visibility.Hidden;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
