using System.Drawing;
using System.Windows.Forms;
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    /// <summary>
    /// Informational form with which we show an URL reference to the user
    /// </summary>
    public partial class frmShowUrl : Form, IShowUrlDialog
    {
        /// <summary>
        /// One tracker is shared by every instance, so all open link dialogs are positioned
        /// together; each instance must deregister itself on close.
        /// </summary>
        private static readonly NotificationFormTracker formTracker = new NotificationFormTracker();

        /// <summary>
        /// The last exception we got
        /// </summary>
        private System.Exception lastEx;

        /// <summary>
        /// Default contructor we need for designer to work correctly
        /// </summary>
        public frmShowUrl()
        {
            InitializeComponent();

            // DPI is fixed before resources are reapplied, so the localized sizes and captions are
            // laid out at the scaled size.
            this.FixDpi();
            this.ReapplyUiResources();
        }

        private void ReapplyUiResources()
        {
            using (var ph = FormUtils.Localize(this))
            {
                var loc = ph.ControlLocalization;
                
                loc.ApplyResources(this.tblInfoHeader, "tblInfoHeader");
                loc.ApplyResources(this.tblErrorInfo, "tblErrorInfo");

                loc.ApplyResources(this.lblErrorWarning, "lblErrorWarning");
                loc.ApplyResources(this.txtErrorText, "txtErrorText");

                loc.ApplyResources(this.link, "link");
                loc.ApplyResources(this.txtUrl, "txtUrl");
                loc.ApplyResources(this.copyLink, "copyLink");
                loc.ApplyResources(this.btnCancel, "btnCancel", ButtonCaptions.ButtonCancelCaption);
                loc.ApplyResources(this.lnkErrorDescription, "lnkErrorDescription");


                // The form's own resources are applied last, after every child control has its
                // localized values.
                loc.ApplyResources(this, "$this");
            }
        }

        #region Methods...

        /// <summary>
        /// Is called when the form is loaded first time 
        /// </summary>
        /// <param name="e">Parameters for call</param>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The link is copied to the clipboard as soon as the form loads, so the user can paste
            // it without clicking anything.
            this.SetClipboard();
        }

        /// <inheritdoc />
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // The form is removed from the shared tracker only after the base close has run, so
            // later dialogs are no longer placed relative to this one.
            formTracker.OnClose(this);
        }

        /// <inheritdoc />
        public void Adjust(IWin32Window wnd)
        {
            // With a null owner the dialog keeps whatever position it already has.
            if (wnd != null)
            {
                WINDOWPLACEMENT placement = new SelveNor.WINDOWPLACEMENT();

                // The owner's normal (restored) rectangle is preferred, so placement also works
                // when the owner is minimized or maximized.
                if (NativeMethods.GetWindowPlacement(wnd.Handle, ref placement))
                {
                    formTracker.Adjust(this, placement.rcNormalPosition.ToRectangle());
                }
                else
                {
                    // This runs when the placement call fails. The form is then aligned to the
                    // whole screen holding the owner, or to the primary screen.
                    Screen screen = Screen.FromHandle(wnd.Handle) ?? Screen.PrimaryScreen;
                    if (screen != null)
                    {
                        formTracker.Adjust(this, screen.Bounds);
                    }
                }
            }
        }

        /// <inheritdoc />
        void IShowUrlDialog.Show(IWin32Window parentForm)
        {
            this.Show(parentForm);
        }

        /// <summary>
        /// Initializes the form
        /// </summary>
        /// <param name="useUrl">Give the URL to which to the user must go to</param>
        /// <param name="ex">If the url is not valid give reason why</param>
        public void Init(string useUrl, System.Exception ex)
        {
            // Init is expected to run before the form is shown, because OnLoad copies whatever
            // text is in this box at that moment.
            this.txtUrl.Text = useUrl;
            this.txtUrl.SelectionStart = 0;
            if (ex == null)
            {
                this.tblErrorInfo.Visible = false;
                // Without an error the form shrinks to just the header table, with a bottom margin
                // equal to its top margin. For example, Top 8 and Bottom 40 give a client area height of 48.
                this.ClientSize = new Size(this.ClientSize.Width, this.tblInfoHeader.Bottom + tblInfoHeader.Top);
            }
            else
            {
                this.lblErrorWarning.Visible = true;
                this.txtErrorText.Text = ex.Message;
            }

            // The exception is kept so the details link can show it again later; a null value
            // means that link does nothing.
            this.lastEx = ex;
        }

        /// <summary>
        /// Called when user clicks link that shows more info about the error
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void lnkErrorDescription_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (this.lastEx != null)
            {
                this.ShowEx(lastEx);
            }
        }

        private void ShowEx(System.Exception ex)
        {
            MessageBox.Show(
                this,
                ex.Message,
                this.Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Stop
                );
        }

        #endregion

        #region Clipboard part

        /// <summary>
        /// Copies text string into the clipboard and shows exception is something happens
        /// </summary>
        private void SetClipboard()
        {
            // Clipboard access can fail, for example when another process holds the clipboard. The
            // failure is reported to the user instead of being thrown out of OnLoad or the click
            // handler.
            try
            {
                // An empty or null URL leaves the clipboard untouched.
                if (string.IsNullOrEmpty(this.txtUrl.Text) == false)
                {
                    System.Windows.Forms.Clipboard.SetText(this.txtUrl.Text);
                }
            }
            catch(System.Exception ex)
            {
                ShowEx(ex);
            }
        }

        /// <summary>
        /// Called when user clicks the link of copying text into Clipboard
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void copyLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this.SetClipboard();
        }

        #endregion

        #region Command buttons

        /// <summary>
        /// Called when user clicks the cancel button
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        #endregion
    }




    partial class frmShowUrl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShowUrl));
            this.link = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.copyLink = new System.Windows.Forms.LinkLabel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lnkErrorDescription = new System.Windows.Forms.LinkLabel();
            this.tblInfoHeader = new System.Windows.Forms.TableLayoutPanel();
            this.tblErrorInfo = new System.Windows.Forms.TableLayoutPanel();
            this.lblErrorWarning = new System.Windows.Forms.Label();
            this.txtErrorText = new System.Windows.Forms.TextBox();
            this.tblInfoHeader.SuspendLayout();
            this.tblErrorInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // link
            // 
            resources.ApplyResources(this.link, "link");
            this.link.Name = "link";
            // 
            // txtUrl
            // 
            resources.ApplyResources(this.txtUrl, "txtUrl");
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.ReadOnly = true;
            // 
            // copyLink
            // 
            resources.ApplyResources(this.copyLink, "copyLink");
            this.copyLink.Name = "copyLink";
            this.copyLink.TabStop = true;
            this.copyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.copyLink_LinkClicked);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // lnkErrorDescription
            // 
            resources.ApplyResources(this.lnkErrorDescription, "lnkErrorDescription");
            this.lnkErrorDescription.Name = "lnkErrorDescription";
            this.lnkErrorDescription.TabStop = true;
            this.lnkErrorDescription.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkErrorDescription_LinkClicked);
            // 
            // tblInfoHeader
            // 
            resources.ApplyResources(this.tblInfoHeader, "tblInfoHeader");
            this.tblInfoHeader.Controls.Add(this.btnCancel, 3, 0);
            this.tblInfoHeader.Controls.Add(this.link, 0, 0);
            this.tblInfoHeader.Controls.Add(this.copyLink, 2, 0);
            this.tblInfoHeader.Controls.Add(this.txtUrl, 1, 0);
            this.tblInfoHeader.Name = "tblInfoHeader";
            // 
            // tblErrorInfo
            // 
            resources.ApplyResources(this.tblErrorInfo, "tblErrorInfo");
            this.tblErrorInfo.Controls.Add(this.lblErrorWarning, 0, 0);
            this.tblErrorInfo.Controls.Add(this.lnkErrorDescription, 0, 2);
            this.tblErrorInfo.Controls.Add(this.txtErrorText, 0, 1);
            this.tblErrorInfo.Name = "tblErrorInfo";
            // 
            // lblErrorWarning
            // 
            resources.ApplyResources(this.lblErrorWarning, "lblErrorWarning");
            this.lblErrorWarning.Name = "lblErrorWarning";
            // 
            // txtErrorText
            // 
            resources.ApplyResources(this.txtErrorText, "txtErrorText");
            this.txtErrorText.Name = "txtErrorText";
            this.txtErrorText.ReadOnly = true;
            // 
            // frmShowUrl
            // 
            this.AcceptButton = this.copyLink;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tblErrorInfo);
            this.Controls.Add(this.tblInfoHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "frmShowUrl";
            this.TopMost = true;
            this.tblInfoHeader.ResumeLayout(false);
            this.tblInfoHeader.PerformLayout();
            this.tblErrorInfo.ResumeLayout(false);
            this.tblErrorInfo.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label link;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.LinkLabel copyLink;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.LinkLabel lnkErrorDescription;
        private System.Windows.Forms.TableLayoutPanel tblInfoHeader;
        private System.Windows.Forms.TableLayoutPanel tblErrorInfo;
        private System.Windows.Forms.TextBox txtErrorText;
        private System.Windows.Forms.Label lblErrorWarning;
    }
}
