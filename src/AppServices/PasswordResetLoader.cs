namespace Belrezo.AvenueClient.AppServices
{
	using System;
	using System.ComponentModel;
	using System.Windows;

	using Belrezo.Common.Objects;

	/// <summary>
	/// Requests a password reset for a user, either directly or in the background.
	/// </summary>
	public class PasswordResetLoader : AVClientInfo
	{
		public event PasswordResetCompleteEventHandler PasswordResetComplete;
		public delegate void PasswordResetCompleteEventHandler(object sender, EventArgs e);

		private BackgroundWorker _worker;

		private string _email;

		/// <summary>
		/// Must be set before DoWork or DoWorkAsync runs, because DoWork sends it as the account to
		/// reset.
		/// </summary>
		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		public PasswordResetLoader()
		{
		}

		#region Events

		/// <summary>
		/// Raise the PasswordResetComplete event
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnPasswordResetComplete(EventArgs e)
		{
			if (PasswordResetComplete != null)
			{
				PasswordResetComplete(this, e);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Thread Worker Event handler - runs DoWork in the background
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			DoWork();
		}

		/// <summary>
		/// Thread Worker Event handler - raises the PasswordResetComplete event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			OnPasswordResetComplete(EventArgs.Empty);

			_worker.Dispose();
			_worker = null;
		}

		/// <summary>
		/// Used when you want to call DoWork on a thread
		/// Launches the DoWork method in the background and when completed, it raises the PasswordResetComplete event.
		/// </summary>
		public void DoWorkAsync()
		{
			_worker = new BackgroundWorker();
			_worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
			_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
			_worker.RunWorkerAsync();
		}

		/// <summary>
		/// Base Do Work method which can be called directly or asynchronously.
		/// </summary>
		public void DoWork()
		{
			// The result and any error message land in the inherited OutSuccess and OutErrorMsg.
			OutSuccess = AVClientManager.User_ResetPassword(Proxy, _email, out OutErrorMsg);
		}

		#endregion
	}
}
