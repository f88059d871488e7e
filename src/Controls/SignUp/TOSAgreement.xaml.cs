/*
 * Shows the license agreement, terms of service or privacy policy in a rich text box, reading the
 * chosen file from a Docs folder under the application's startup path. The Agree button raises
 * LicenseOk for the host to handle, and the Ok button closes the hosting window.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Belrezo.AvenueClient.Base;
using Belrezo.Util.Logging;

namespace Belrezo.AvenueClient.Controls.SignUp
{
	/// <summary>
	/// Interaction logic for TOSAgreement.xaml
	/// </summary>
	public partial class TOSAgreement : AVPageBase
	{
		#region Delegates

		public delegate void LicenseOkEventHandler(object sender, EventArgs e);

		#endregion

		#region Events

		/// <summary>
		/// Raised only by the Agree button; what agreeing leads to is left to the subscriber.
		/// </summary>
		public event LicenseOkEventHandler LicenseOk;

		#endregion
		
		#region Vars

		private const string DOC_LICENSE_AGREEMENT = "Docs/LicenseAgreement.txt";
		private const string DOC_TERMS_OF_SERVICE = "Docs/TermsOfService.rtf";
		private const string DOC_PRIVACY_POLICY = "Docs/PrivacyPolicy.rtf";

		#endregion

		#region Constructors

		public TOSAgreement(DocumentType docType)
		{
			InitializeComponent();
			ReadLicenseAgreement(docType);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// An unlisted document type falls back to the license agreement. Read or parse errors are
		/// logged and leave the text box empty.
		/// </summary>
		private void ReadLicenseAgreement(DocumentType docType)
		{
			try
			{
				string docString;
				string _currentPath = System.Windows.Forms.Application.StartupPath;

				switch (docType)
				{
					case DocumentType.LicenseAgreement:
						docString = File.ReadAllText(Path.Combine(_currentPath, DOC_LICENSE_AGREEMENT));
						break;
					case DocumentType.TermsOfService:
						docString = File.ReadAllText(Path.Combine(_currentPath, DOC_TERMS_OF_SERVICE));
						break;
					case DocumentType.PrivacyPolicy:
						docString = File.ReadAllText(Path.Combine(_currentPath, DOC_PRIVACY_POLICY));
						break;
					default:
						docString = File.ReadAllText(Path.Combine(_currentPath, DOC_LICENSE_AGREEMENT));
						break;
				}

				// The text is re-encoded with the system default code page and parsed as RTF even
				// for the .txt license, so content that is not RTF fails to load and is logged.
				MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(docString));
				rtbLicense.Selection.Load(ms, System.Windows.DataFormats.Rtf);
			}
			catch (Exception ex)
			{
				EventLogger.LogException(ex, "An error occurred while trying to read the license agreement.");
			}
		}

		private void btnAgree_Click(object sender, RoutedEventArgs e)
		{
			OnLicenseOk(EventArgs.Empty);
		}

		protected virtual void OnLicenseOk(EventArgs e)
		{
			if (LicenseOk != null)
				LicenseOk(this, e);
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
		}

		#endregion
	}
}
