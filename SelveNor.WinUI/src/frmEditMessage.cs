/*
 * Collects the recipients, subject, HTML body and attachment settings for an email, and closes
 * with DialogResult.OK only after DoSend's checks pass. Callers run Init to apply the current
 * server settings and UpdateFiles to list attachments, then read the public properties once the
 * dialog returns. SecureOptions needs Init to have run first, because that is where the option
 * selector is created. When a To, Cc or Bcc box is validated, a BackgroundWorker checks the merged
 * address list and shows any errors in the error panel. If the addresses changed while it ran, the
 * completion handler starts the worker again.
 */
using SelveNor.HtmlEditor;
using SelveNor.WinUI;
using SelveNor.WinUI.Skins;
using System.Linq;
using Combo = System.Windows.Forms.ComboBox;
using Schedule = Infragistics.Win.UltraWinSchedule;
using Edit = Infragistics.Win.UltraWinEditors;

namespace SelveNor 
{

	/// <summary>
	/// frmEditMessage contains a HTML editor which is used
	/// to create a html email with the specified attachments.
	/// </summary>
    public partial class frmEditMessage : System.Windows.Forms.Form {
        /// <summary>
        /// Created once, by the first Init call, and reused by later calls; it is null until then.
        /// </summary>
        private SkinListSelectorSecureOptions skinSelector;

        public frmEditMessage() 
        {
            InitializeComponent();
            FormUtils.FixDpi(this);
        }

		// Overridden to localize resources.
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The To box gets focus first, so the user can start typing recipients straight away.
            this.ActiveControl = this.txtTo;
            this.Text = MigrationUtils.Instance.CurrentSettings.ApplyBranding(this.Text);
            this.ApplyResources();
            
        }

        /// <summary>
        /// Reapplies localized resources to each control through a helper that is disposed once the
        /// block ends.
        /// </summary>
        private void ApplyResources() {

            using (var controlHelper = FormUtils.Localize(this)) {
                var localization = controlHelper.ControlLocalization;
                localization.SetPropertyProviders(toolTip);

                localization.ApplyResources(pnlTop, "pnlTop");
                localization.ApplyResources(tblPanel, "tblPanel");
                localization.ApplyResources(txtAttachments, "txtAttachments");

                localization.ApplyResources(chkSendSecure, "chkSendSecure");
                localization.ApplyResources(cmdSelectSecure, "cmdSelectSecure");
                localization.ApplyResources(lblFilesExpire, "lblFilesExpire");
                localization.ApplyResources(lblAccessRestriction, "lblAccessRestriction");
                localization.ApplyResources(dtSelect, "dtSelect");
                localization.ApplyResources(lblDownloads, "lblDownloads");

                localization.ApplyResources(numDownloads, "numDownloads");
                localization.ApplyResources(txtSubject, "txtSubject");
                localization.ApplyResources(lblSubject, "lblSubject");
                localization.ApplyResources(txtBCC, "txtBCC");
                localization.ApplyResources(lblBcc, "lblBcc");
                localization.ApplyResources(txtCC, "txtCC");
                localization.ApplyResources(lblCc, "lblCc");
                localization.ApplyResources(txtTo, "txtTo");
                localization.ApplyResources(lblTo, "lblTo");
                localization.ApplyResources(cmdSend, "cmdSend");
                localization.ApplyResources(pnlError, "pnlError");
                localization.ApplyResources(lblError, "lblError");
                localization.ApplyResources(htmlEditorBody, "htmlEditorBody");

                // These captions are set after the control resources above, so they replace
                // whatever text those resources gave the same controls.
                chkSendSecure.Text = ButtonCaptions.SecureSendCaption;
                toolTip.SetToolTip(chkSendSecure, ButtonCaptions.SecureSendScreenTip);
                lblFilesExpire.Text = ButtonCaptions.LabelFilesExpire;
                lblAccessRestriction.Text = ButtonCaptions.LabelAccessRestriction;
                lblDownloads.Text = ButtonCaptions.LabelNumberOfDownloadsShort;
                cmdSend.Text = ButtonCaptions.ButtonSendCaption;

                localization.ApplyResources(this, "$this");
            }
        }

		/// <summary>
		/// In an email-client environment the getter always returns Nothing and the setter does
		/// nothing. Otherwise the checkbox decides: checked gives AllRecipients and unchecked gives
		/// SenderOnly. Setting any value other than AllRecipients unchecks the box.
		/// </summary>
		public NotifyRecipientMode NotifyRecipientMode { 
			get { 
				if (Utils.EnvironmentInfo.IsEmailClient )
					return NotifyRecipientMode.Nothing;
				return chkSendSecure.Checked ? NotifyRecipientMode.AllRecipients : NotifyRecipientMode.SenderOnly; 
			} 
			set {
				if (Utils.EnvironmentInfo.IsEmailClient == false) {
					chkSendSecure.Checked = value == NotifyRecipientMode.AllRecipients;
				}
			}
		}

		/// <summary>
		/// Initialize server settings that change the behavior of the form 
		/// </summary>
		public void Init() {
            var settings = MigrationUtils.Instance.CurrentSettings;

			// Only the first call creates the selector; repeated calls just re-initialise it with
			// the new settings.
			if (this.skinSelector == null) {
                ISkinListSelector cmdSecureSelector;
                SkinFactory.Instance.Create(this.cmdSelectSecure, out cmdSecureSelector);
                this.skinSelector = new SkinListSelectorSecureOptions(cmdSecureSelector);
			}
			this.skinSelector.Init(settings);

			System.DateTime today = System.DateTime.Today;
            // Hiding and unchecking the box here also makes PrivateMessage false and the mode
            // SenderOnly, outside an email client.
            if (settings.IsFeatureSupported(SelveNorServerFeature.ShowSecureDownloads) == false || 
                Utils.EnvironmentInfo.IsEmailClient) {
				this.chkSendSecure.Visible = false;
				this.chkSendSecure.Checked = false;
			}
			// The default expiry is today plus DefaultDaysExpiration; for example, 7 gives the
			// date a week from today. The maximum is also counted from today, and it is only
			// changed when a value is configured.
			this.dtSelect.Value = today.AddDays(settings.DefaultDaysExpiration);
            if (settings.MaxDateExpiration.HasValue)
                this.dtSelect.CalendarInfo.MaxDate = today.AddDays(settings.MaxDateExpiration.Value);

			// MinDate is today, so a past expiry date cannot be picked.
			this.dtSelect.CalendarInfo.MinDate = System.DateTime.Today;
			this.dtSelect.Enabled = settings.AllowChangeAttachmentDateExpiration;

			if (settings.DisableSetDownloadCount) {
				this.lblDownloads.Visible = false;
				this.numDownloads.Visible = false;
			} else {
				this.lblDownloads.Visible = true;
				this.numDownloads.Visible = true;
			}

			// A limit of zero or less leaves the control's existing MaxValue in place.
			if (settings.MaxExpirationDownloadCount > 0) {
				this.numDownloads.MaxValue = settings.MaxExpirationDownloadCount;
			}
			numDownloads.MinValue = 0;
			// Clamps the default download count into [MinValue, MaxValue]. For example, with a max
			// of 10 and a default of 25 the result is 10; a default of -3 becomes 0. A result of 0
			// leaves the editor empty, so ExpirationCount then returns null.
			int downloadCountValue = System.Math.Min((int)this.numDownloads.MaxValue, System.Math.Max((int)numDownloads.MinValue, settings.DefaultExpirationDownloadCountResolved));
			if (downloadCountValue > 0) {
				numDownloads.Value = downloadCountValue;
			} else {
				numDownloads.Value = null;
			}
		}
		
		/// <summary>
		/// Informs the dialog about the selected files.
		/// </summary>
		/// <param name="items">A list of filealiases</param>
		public void UpdateFiles(FileItem[] items) {
			// A null or empty array shows the no-attachments message. Otherwise the aliases are
			// joined with the localized separator, which is only added once something has been
			// written: a, b, c become a·b·c with the separator in place of each dot.
			this.txtAttachments.Visible = true;
			if (items == null || items.Length == 0) {
				this.txtAttachments.Text = Messages.NO_ATTACHMENTS;
			} else {
				var sb = new System.Text.StringBuilder();
				foreach (var item in items) {
					if (sb.Length > 0)
						sb.Append(Utils.LocalizeString(FormatString.AttachmentSeparator));
					sb.Append(item.Alias);
				}
				this.txtAttachments.Text = sb.ToString();
			}
		}

        /// <summary>
        /// Expiration date for attachments.
        /// </summary>
		public System.DateTime DateExpiration { 
			get { return (System.DateTime)this.dtSelect.Value; } 
		}

		public int? ExpirationCount {
			get { 
				// Anything other than a boxed int, including an empty editor, comes back as null.
				if (this.numDownloads.Value is int) {
					return (int)this.numDownloads.Value;
				}
				return null;
			}
		}
		/// <summary>
		/// A string array of email adresses.
		/// </summary>
		public string[] GetEmailsTo() {
			return ClassFactory.Instance.EmailParser.ParseEmails(this.txtTo.Text);
		}
		public SecureOption SecureOptions { get { return this.skinSelector.GetSelectedOption().Value; } }

		public bool PrivateMessage { get { return chkSendSecure.Checked; } }
		public string[] GetEmailsCc() {
            return ClassFactory.Instance.EmailParser.ParseEmails(this.txtCC.Text);
		}
		public string[] GetEmailsBcc() {
            return ClassFactory.Instance.EmailParser.ParseEmails(this.txtBCC.Text);
		}
		public string EmailSubject { get { return this.txtSubject.Text; } set { this.txtSubject.Text = value; } }
		public string EmailHtml {
			get {
				return this.htmlEditorBody.FullHtml;
			}
		}

		#region Event handlers

        private void cmdSend_Click(object sender, System.EventArgs e)
        {
            DoSend();
        }

		/// <summary>
		/// Parses all three boxes on every call, so the result always reflects their current text.
		/// </summary>
		Emails GetEmails() {
			return new Emails() { To = this.GetEmailsTo(), Cc = this.GetEmailsCc(), Bcc = this.GetEmailsBcc() };
		}

		/// <summary>
		/// Each call opens its own Uploader and disposes it afterwards. The result holds the
		/// addresses reported as invalid. This method is called both on the UI thread by DoSend and
		/// on the worker thread.
		/// </summary>
		static string[] ValidateRecipients(string[] emails) {
            using (var uploader = new FTA.Uploader(ClassFactory.Instance)) {
                return uploader.ValidateRecipients(emails);
            }
        }

		/// <summary>
		/// The checks run in order: at least one recipient, a subject or the user's confirmation to
		/// send without one, a non-blank body, then server validation of the addresses. Each
		/// failure focuses the relevant control or shows a message and returns, leaving the dialog
		/// open.
		/// </summary>
		void DoSend() {
			var allEmails = this.GetEmails();
            var recipients = allEmails.GetAllAddresses();

            if (recipients.Length == 0) {
                txtTo.Focus();
                FormUtils.ShowWarning(this, Utils.LocalizeString(Messages.Error_EnterAtLeastOneEmailAddress));
                return;
            }
            if (string.IsNullOrEmpty(this.EmailSubject)) {
                if (FormUtils.ShowOkCancel(this, Utils.LocalizeString(Messages.SendEmailWithoutSubject)) == false) {
                    txtSubject.Focus();
                    return;
                }
            }
            if (string.IsNullOrWhiteSpace(this.EmailHtml)) {
                htmlEditorBody.Focus();
                FormUtils.ShowEx(this, Utils.LocalizeString(Messages.Error_EnterValue));
                return;
            }
            // Runs synchronously even if the background check already covered these addresses, so
            // the UI waits for the result.
            var invalidEmails = frmEditMessage.ValidateRecipients(recipients);
            if (invalidEmails != null && invalidEmails.Length > 0) {
                FormUtils.ShowWarning(this, string.Join(System.Environment.NewLine, invalidEmails));
                return;
            }
            // Setting DialogResult before Close is what tells the caller to read the message
            // properties.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
		}

		// Switch between HTML editor and send button as accept button
		private void htmlEditorBody_Enter(object sender, System.EventArgs e)
		{
			// While the editor has focus there is no AcceptButton, so Enter stays in the editor
			// instead of pressing Send. Leave restores the button.
			this.AcceptButton = null;
		}

		private void htmlEditorBody_Leave(object sender, System.EventArgs e)
		{
			this.AcceptButton = this.cmdSend;
		}

		private void htmlEditorBody_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			
		}

		private void frmEditMessage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			
		}

		
		private void htmlEditorBody_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
			// Ctrl+Enter does not send at once; it starts tmrSend, which calls DoSend on its next
			// tick, after the designer's 300 ms interval.
			if (e.Control && e.KeyCode == System.Windows.Forms.Keys.Return) {
				tmrSend.Enabled = true;
            }
		}

		private void tmrSend_Tick(object sender, System.EventArgs e)
		{
			// The timer is stopped first, so each Ctrl+Enter leads to one DoSend.
			tmrSend.Stop();
			DoSend();
		}

		private void txtTo_TextChanged(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// The latest address list that was asked to be validated; the completion handler compares
		/// its result against this list.
		/// </summary>
		string[] toValidateRecipients;
		/// <summary>
		/// Shared by all three address boxes. A run starts only when the merged list differs from
		/// the last one requested and the worker is idle. If it is busy, the stored list is picked
		/// up when the current run completes.
		/// </summary>
		private void txtTo_Validated(object sender, System.EventArgs e) {
            var allEmails = this.GetEmails();
            var recipients = allEmails.GetAllAddresses();
            if (recipients != null) {
                if (this.toValidateRecipients == null || Utils.IsSame(recipients, this.toValidateRecipients) == false) {
                    this.toValidateRecipients = recipients;
                    if (this.bgCheckEmails.IsBusy == false) {
                        this.bgCheckEmails.RunWorkerAsync(this.toValidateRecipients);
                    }
                }
            } else {
                this.toValidateRecipients = recipients;
            }
		}

        struct Emails {
            public string[] To { get; set; }
            public string[] Cc { get; set; }
            public string[] Bcc { get; set; }

            /// <summary>
            /// Merges To, Cc and Bcc in that order, skipping null lists, null or empty entries and
            /// exact duplicates (compared case-sensitively). For example, To {a, b}, Cc {b, ""} and
            /// a null Bcc give {a, b}.
            /// </summary>
            public string[] GetAllAddresses() {
                var addresses = new System.Collections.Generic.List<string>();
                foreach (var list in new string[][] { To, Cc, Bcc }) {
                    if (list == null)
                        continue;
                    foreach (var address in list) {
                        if (!string.IsNullOrEmpty(address) && !addresses.Contains(address))
                            addresses.Add(address);
                    }
                }
                return addresses.ToArray();
            }
        }

        /// <summary>
        /// Pairs the validated list with its errors, so the completion handler can tell whether the
        /// result is out of date.
        /// </summary>
        [System.Serializable]
        struct ValidateRecipientsResult {
            public string[] Recipients;
            public string[] Errors;
        }
        
        /// <summary>
        /// Runs on the worker thread and touches no controls; the result goes back through
        /// e.Result.
        /// </summary>
        private void bgCheckEmails_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
            var result = new ValidateRecipientsResult() { Recipients = (string[])e.Argument };
            result.Errors = ValidateRecipients(result.Recipients);
            e.Result = result;
        }

        private void bgCheckEmails_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
            try {
                // The form may already be closed when the worker finishes, so nothing is updated
                // then.
                if (this.IsDisposed)
                    return;
                string errors;
                // An exception thrown in DoWork arrives here, and its message is shown as the
                // error.
                if (e.Error != null) {
                    errors = e.Error.Message;
                } else {
                    var output = (ValidateRecipientsResult)e.Result; 
                    if (output.Errors != null && output.Errors.Length > 0)
                        errors = string.Join("; ", output.Errors);
                    else errors = null;

                    // If the addresses changed during the run, the check starts again with the
                    // newest list. Meanwhile the panel still shows the errors for the older list.
                    if (this.toValidateRecipients != null && Utils.IsSame(this.toValidateRecipients, output.Recipients) == false && this.bgCheckEmails.IsBusy == false) 
                        this.bgCheckEmails.RunWorkerAsync(this.toValidateRecipients);
                }

                // No errors hides the panel, so a correction clears any earlier warning.
                if (errors == null) {
                    pnlError.Visible = false;
                } else {
                    pnlError.Visible = true;
                    lblError.Text = Utils.LocalizeString(errors);
                }
            } catch (System.Exception error) {
                // Exceptions are traced and not rethrown, because this handler runs from the
                // worker's completion event.
                Utils.Trace(error);
            }
		}

		#endregion

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		private void cmdSend_ClientSizeChanged(object sender, System.EventArgs e)
		{
		}
	}
}
