/*
 * Contract for a loading indicator: get or set its text, show it with an optional message and
 * spinner, or hide it.
 */
#region Using Area(s)
using Belrezo.Common;
#endregion

namespace Belrezo.AvenueClient.Controls.Spinners
{
    interface ILoaderControl
    {
        string SpinnerText { get; set; }
        void ShowSpinner(bool bShowSpinner);
        void Show();
        void Show(string messageText);
        void Show(string messageText, bool bShowSpinner);
        void Hide();
    }
}
