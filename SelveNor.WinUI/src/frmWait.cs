/*
 * A wait dialog with a marquee bar and a cancel button. InitCheck starts a timer that polls a
 * function and closes the form with OK once it returns true. A user close asks for confirmation
 * and sets Cancel, while NoCancel makes every such close be refused.
 */
using System.Windows.Forms;

namespace SelveNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmWait : Form
    {
        private System.ComponentModel.IContainer components;
        private ProgressBar pbMarquee;
        private Button btnCancel;
        private Timer tmrCheck;

        public frmWait()
        {
            InitializeComponent();
            FormUtils.FixDpi(this);
            ReapplyUiResources();
        }

        private void ReapplyUiResources()
        {
            using (var resources = FormUtils.Localize(this))
            {
                var localization = resources.ControlLocalization;
                localization.ApplyResources(pbMarquee, "pbMarquee");
                localization.ApplyResources(btnCancel, "btnCancel", WinUI.ButtonCaptions.ButtonAbortCaption);
                localization.ApplyResources(this, "$this");
            }
        }

        private bool noCancel;

        public bool NoCancel
        {
            get
            {
                return noCancel;
            }
            // Hiding the button lets the bar reach the button's right edge. Showing it again
            // leaves a gap equal to the bar's left margin, so with left 10 and button left 300 the
            // width is 280.
            set
            {
                noCancel = value;
                if (value)
                {
                    btnCancel.Visible = false;
                    pbMarquee.Width = btnCancel.Right - pbMarquee.Left;
                }
                else
                {
                    pbMarquee.Width = btnCancel.Left - pbMarquee.Left * 2;
                    btnCancel.Visible = true;
                }
            }
        }

        System.Func<bool> _checkFunction;

        public void InitCheck(System.Func<bool> checkFunction)
        {
            _checkFunction = checkFunction;
            // A null function stops the timer, so polling runs only while a check is set.
            tmrCheck.Enabled = _checkFunction != null;
        }

        private void frmWait_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close while the dialog is visible and not yet OK asks for confirmation; a
            // modal dialog's close has already set Cancel. Closes from the check path have
            // already set OK and hidden the form.
            if (e.CloseReason == CloseReason.UserClosing && Visible && DialogResult != DialogResult.OK)
            {
                // With NoCancel set, no confirmation is shown and the close is always blocked.
                if (!noCancel && FormUtils.ShowOkCancel(this, Messages.CancelUpload))
                {
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // The button's DialogResult is None, so a click goes through Close and the
            // confirmation in FormClosing.
            Close();
        }

        private void tmrCheck_Tick(object sender, System.EventArgs e)
        {
            // The function runs on the UI thread at every tick, so a slow check stalls the dialog.
            if (!IsDisposed && _checkFunction != null && _checkFunction.Invoke())
            {
                // OK is set and the form hidden before Close, so FormClosing skips the
                // confirmation prompt.
                DialogResult = DialogResult.OK;
                Visible = false;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWait));
            pbMarquee = new ProgressBar();
            btnCancel = new Button();
            tmrCheck = new Timer(components);
            SuspendLayout();
            // 
            // pbMarquee
            // 
            resources.ApplyResources(pbMarquee, "pbMarquee");
            pbMarquee.Name = "pbMarquee";
            pbMarquee.Style = ProgressBarStyle.Marquee;
            pbMarquee.Value = 22;
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = DialogResult.None;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // tmrCheck
            // 
            tmrCheck.Tick += new System.EventHandler(tmrCheck_Tick);
            // 
            // frmWait
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            CancelButton = btnCancel;
            Controls.Add(btnCancel);
            Controls.Add(pbMarquee);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "frmWait";
            FormClosing += new FormClosingEventHandler(frmWait_FormClosing);
            ResumeLayout(false);
        }
    }
}
