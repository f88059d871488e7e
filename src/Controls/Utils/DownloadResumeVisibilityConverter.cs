/*
 * Converts an ApplicationState into a Visibility for XAML bindings. The result is Visible only
 * while downloading or paused, and Collapsed otherwise, including for null. ConvertBack returns
 * null, so the converter is one-way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Belrezo.Common.Objects;

namespace Belrezo.AvenueClient.Controls.Utils
{
  [ValueConversion(typeof(ApplicationState), typeof(Visibility))]
  public class DownloadResumeVisibilityConverter: IValueConverter
  {
    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      if (value == null)
        return Visibility.Collapsed;

      // A non-null value that is not an ApplicationState throws an InvalidCastException here.
      var appState = (ApplicationState)value;

      switch (appState)
      {
        case ApplicationState.DownloadPaused:
        case ApplicationState.Downloading:
        {
            return Visibility.Visible;
        }
        default:
        {
          return Visibility.Collapsed;
        }
      }
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
