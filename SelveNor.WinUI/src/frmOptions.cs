/*
 * A fixed dialog that shows the server and user from the settings provider and offers sign-out.
 * Init must run before the form is shown, since it fills the labels and stores the provider the
 * sign-out click uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelveNor.WinUI;

namespace SelveNor
{
	/// <summary>
	/// Options shown while the settings are complete: the server and user signed in, and sign-out.
	/// Signing out closes the dialog with Retry, so the caller shows the sign-in dialog next.
	/// </summary>
	public class frmOptions : Form
	{
		private ISettingsProvider settingsProvider;
		private Label lblServer;
		private Label lblUser;
		private Button btnSignOut;
		private Button btnOK;

		public frmOptions()
		{
			InitializeComponent();
			this.btnOK.Text = ButtonCaptions.ButtonOkCaption;
		}

		public void Init(ISettingsProvider provider)
		{
			this.settingsProvider = provider;
			SharedSettings settings = provider.CurrentSettings;
			this.lblServer.Text = settings.DefaultBaseUrl;
			this.lblUser.Text = settings.UserName;
		}

		private void btnSignOut_Click(object sender, EventArgs e)
		{
			this.settingsProvider.CurrentSettings.Logout(false);
			this.settingsProvider.Save();
			// Retry, not OK or Cancel, tells the caller that the user signed out; setting
			// DialogResult closes a modal form.
			this.DialogResult = DialogResult.Retry;
		}

		private void InitializeComponent()
		{
			this.lblServer = new Label { Location = new Point(12, 12), Size = new Size(360, 20) };
			this.lblUser = new Label { Location = new Point(12, 36), Size = new Size(360, 20) };
			this.btnSignOut = new Button { Location = new Point(12, 70), Size = new Size(100, 26), Text = "Sign out" };
			this.btnOK = new Button { Location = new Point(292, 70), Size = new Size(80, 26), DialogResult = DialogResult.OK };
			this.btnSignOut.Click += this.btnSignOut_Click;
			this.Controls.AddRange(new Control[] { this.lblServer, this.lblUser, this.btnSignOut, this.btnOK });
			this.AcceptButton = this.btnOK;
			this.ClientSize = new Size(384, 108);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Options";
		}
	}
}
