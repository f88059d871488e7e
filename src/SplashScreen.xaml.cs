using System;
using System.Windows;
using Belrezo.AvenueClient.Base;
using Belrezo.Util.Logging;


namespace Belrezo.AvenueClient
{
    /// <summary>
    /// The application splash screen.
    /// </summary>
    public partial class SplashScreen : AVWindowBase
    {
        #region default constructor

        /// <summary>
        /// Initializes a new instance of the SplashScreen class.
        /// </summary>
        public SplashScreen()
        {
            this.InitializeComponent();
            // The end year is taken from the local clock when the window is built, so the notice
            // stays current without edits.
            this.tbCopy.Text = "Copyright © 2010 - " + DateTime.Today.Year.ToString() + " Belrezo. All Rights Reserved.";
        }

        #endregion default constructor

        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetStatus(string text)
        {
            // Sets a WPF element directly, so it must be called on the UI thread that created this
            // window.
            this.lblStatus.Text = text;
        }
    }
}
