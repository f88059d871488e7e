/*
 * Login page that collects a username and password and passes them to subscribers through the
 * Login event, or raises LoginCancelled when the user cancels. Both events are raised only through
 * the virtual On methods, which derived classes can override.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Belrezo.AvenueClient.Base;
using Belrezo.AvenueClient.EventHandlers;

namespace Belrezo.AvenueClient.Controls.SignUp
{
	public partial class UserLoginCheck : AVPageBase
	{
		public event LoginEventHandler Login;
		public event LoginCancelledEventHandler LoginCancelled;
		public delegate void LoginEventHandler(object sender, UserLoginCheckEventArgs e);
		public delegate void LoginCancelledEventHandler(object sender, EventArgs e);

		public string Email
		{
			get { return txtUserName.Text; }
			set { txtUserName.Text = value; }
		}

		public UserLoginCheck()
		{
			this.InitializeComponent();
			// Puts the caret in the username box once InitializeComponent has created the
			// controls.
			txtUserName.Focus();
		}

		#region Event Handlers
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// If either field is empty, a message is shown and the method returns without raising
			// Login.
			if (string.IsNullOrEmpty(txtUserName.Text) || string.IsNullOrEmpty(pbPassword.Password))
			{
				ShowMessageDialog("Login Validation Error", "You must provide both a username and password.");
				return;
			}

			OnLogin(new UserLoginCheckEventArgs(txtUserName.Text, pbPassword.Password));
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			OnLoginCancelled(EventArgs.Empty);
		}
		#endregion

		#region Event Methods
		/// <summary>
		/// Does nothing when no handler is attached; the same holds for OnLoginCancelled.
		/// </summary>
		protected virtual void OnLogin(UserLoginCheckEventArgs e)
		{
			if (this.Login != null)
				this.Login(this, e);
		}

		protected virtual void OnLoginCancelled(EventArgs e)
		{
			if (this.LoginCancelled != null)
				this.LoginCancelled(this, e);
		}
		#endregion
	}
}
