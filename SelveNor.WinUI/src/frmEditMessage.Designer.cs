namespace SelveNor {
    partial class frmEditMessage {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditMessage));
            Infragistics.Win.UltraWinSchedule.CalendarCombo.DateButton dateButton1 = new Infragistics.Win.UltraWinSchedule.CalendarCombo.DateButton();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.tblPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.txtAttachments = new System.Windows.Forms.TextBox();
            this.chkSendSecure = new System.Windows.Forms.CheckBox();
            this.cmdSelectSecure = new System.Windows.Forms.ComboBox();
            this.lblFilesExpire = new System.Windows.Forms.Label();
            this.dtSelect = new Infragistics.Win.UltraWinSchedule.UltraCalendarCombo();
            this.lblDownloads = new System.Windows.Forms.Label();
            this.numDownloads = new Infragistics.Win.UltraWinEditors.UltraNumericEditor();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.txtBCC = new System.Windows.Forms.TextBox();
            this.lblBcc = new System.Windows.Forms.Label();
            this.txtCC = new System.Windows.Forms.TextBox();
            this.lblCc = new System.Windows.Forms.Label();
            this.txtTo = new System.Windows.Forms.TextBox();
            this.lblTo = new System.Windows.Forms.Label();
            this.cmdSend = new System.Windows.Forms.Button();
            this.tmrSend = new System.Windows.Forms.Timer(this.components);
            this.bgCheckEmails = new System.ComponentModel.BackgroundWorker();
            this.pnlError = new System.Windows.Forms.Panel();
            this.lblError = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.htmlEditorBody = new SelveNor.HtmlEditor.HtmlEditor();
            this.lblAccessRestriction = new System.Windows.Forms.Label();
            this.pnlTop.SuspendLayout();
            this.tblPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dtSelect)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDownloads)).BeginInit();
            this.pnlError.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            resources.ApplyResources(this.pnlTop, "pnlTop");
            this.pnlTop.Controls.Add(this.tblPanel);
            this.pnlTop.Controls.Add(this.txtSubject);
            this.pnlTop.Controls.Add(this.lblSubject);
            this.pnlTop.Controls.Add(this.txtBCC);
            this.pnlTop.Controls.Add(this.lblBcc);
            this.pnlTop.Controls.Add(this.txtCC);
            this.pnlTop.Controls.Add(this.lblCc);
            this.pnlTop.Controls.Add(this.txtTo);
            this.pnlTop.Controls.Add(this.lblTo);
            this.pnlTop.Controls.Add(this.cmdSend);
            this.pnlTop.Name = "pnlTop";
            // 
            // tblPanel
            // 
            resources.ApplyResources(this.tblPanel, "tblPanel");
            this.tblPanel.Controls.Add(this.txtAttachments);
            this.tblPanel.Controls.Add(this.chkSendSecure);
            this.tblPanel.Controls.Add(this.lblAccessRestriction);
            this.tblPanel.Controls.Add(this.cmdSelectSecure);
            this.tblPanel.Controls.Add(this.lblFilesExpire);
            this.tblPanel.Controls.Add(this.dtSelect);
            this.tblPanel.Controls.Add(this.lblDownloads);
            this.tblPanel.Controls.Add(this.numDownloads);
            this.tblPanel.Name = "tblPanel";
            // 
            // txtAttachments
            // 
            resources.ApplyResources(this.txtAttachments, "txtAttachments");
            this.txtAttachments.Name = "txtAttachments";
            this.txtAttachments.ReadOnly = true;
            this.txtAttachments.TabStop = false;
            // 
            // chkSendSecure
            // 
            resources.ApplyResources(this.chkSendSecure, "chkSendSecure");
            this.chkSendSecure.Name = "chkSendSecure";
            this.chkSendSecure.UseVisualStyleBackColor = true;
            // 
            // cmdSelectSecure
            // 
            resources.ApplyResources(this.cmdSelectSecure, "cmdSelectSecure");
            this.cmdSelectSecure.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmdSelectSecure.DropDownWidth = 160;
            this.cmdSelectSecure.FormattingEnabled = true;
            this.cmdSelectSecure.Name = "cmdSelectSecure";
            // 
            // lblFilesExpire
            // 
            resources.ApplyResources(this.lblFilesExpire, "lblFilesExpire");
            this.lblFilesExpire.Name = "lblFilesExpire";
            // 
            // dtSelect
            // 
            resources.ApplyResources(this.dtSelect, "dtSelect");
            this.dtSelect.DateButtons.Add(dateButton1);
            this.dtSelect.Name = "dtSelect";
            this.dtSelect.NonAutoSizeHeight = 21;
            this.dtSelect.Value = new System.DateTime(2013, 11, 21, 0, 0, 0, 0);
            // 
            // lblDownloads
            // 
            resources.ApplyResources(this.lblDownloads, "lblDownloads");
            this.lblDownloads.Name = "lblDownloads";
            // 
            // numDownloads
            // 
            this.numDownloads.FormatString = "#";
            resources.ApplyResources(this.numDownloads, "numDownloads");
            this.numDownloads.MaskClipMode = Infragistics.Win.UltraWinMaskedEdit.MaskMode.Raw;
            this.numDownloads.MaskDisplayMode = Infragistics.Win.UltraWinMaskedEdit.MaskMode.Raw;
            this.numDownloads.MaskInput = "nnnnnnnnn";
            this.numDownloads.Name = "numDownloads";
            this.numDownloads.Nullable = true;
            this.numDownloads.PromptChar = ' ';
            // 
            // txtSubject
            // 
            resources.ApplyResources(this.txtSubject, "txtSubject");
            this.txtSubject.Name = "txtSubject";
            // 
            // lblSubject
            // 
            resources.ApplyResources(this.lblSubject, "lblSubject");
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Tag = "";
            // 
            // txtBCC
            // 
            resources.ApplyResources(this.txtBCC, "txtBCC");
            this.txtBCC.Name = "txtBCC";
            this.txtBCC.TextChanged += new System.EventHandler(this.txtTo_TextChanged);
            this.txtBCC.Validated += new System.EventHandler(this.txtTo_Validated);
            // 
            // lblBcc
            // 
            resources.ApplyResources(this.lblBcc, "lblBcc");
            this.lblBcc.Name = "lblBcc";
            // 
            // txtCC
            // 
            resources.ApplyResources(this.txtCC, "txtCC");
            this.txtCC.Name = "txtCC";
            this.txtCC.TextChanged += new System.EventHandler(this.txtTo_TextChanged);
            this.txtCC.Validated += new System.EventHandler(this.txtTo_Validated);
            // 
            // lblCc
            // 
            resources.ApplyResources(this.lblCc, "lblCc");
            this.lblCc.Name = "lblCc";
            // 
            // txtTo
            // 
            resources.ApplyResources(this.txtTo, "txtTo");
            this.txtTo.Name = "txtTo";
            this.txtTo.TextChanged += new System.EventHandler(this.txtTo_TextChanged);
            this.txtTo.Validated += new System.EventHandler(this.txtTo_Validated);
            // 
            // lblTo
            // 
            resources.ApplyResources(this.lblTo, "lblTo");
            this.lblTo.Name = "lblTo";
            // 
            // cmdSend
            // 
            this.cmdSend.Image = global::SelveNor.Properties.Resources.mail;
            resources.ApplyResources(this.cmdSend, "cmdSend");
            this.cmdSend.Name = "cmdSend";
            this.cmdSend.UseVisualStyleBackColor = true;
            this.cmdSend.ClientSizeChanged += new System.EventHandler(this.cmdSend_ClientSizeChanged);
            this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
            // 
            // tmrSend
            // 
            this.tmrSend.Interval = 300;
            this.tmrSend.Tick += new System.EventHandler(this.tmrSend_Tick);
            // 
            // bgCheckEmails
            // 
            this.bgCheckEmails.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgCheckEmails_DoWork);
            this.bgCheckEmails.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgCheckEmails_RunWorkerCompleted);
            // 
            // pnlError
            // 
            this.pnlError.Controls.Add(this.lblError);
            resources.ApplyResources(this.pnlError, "pnlError");
            this.pnlError.Name = "pnlError";
            // 
            // lblError
            // 
            resources.ApplyResources(this.lblError, "lblError");
            this.lblError.Name = "lblError";
            // 
            // htmlEditorBody
            // 
            resources.ApplyResources(this.htmlEditorBody, "htmlEditorBody");
            this.htmlEditorBody.Name = "htmlEditorBody";
            this.htmlEditorBody.Enter += new System.EventHandler(this.htmlEditorBody_Enter);
            this.htmlEditorBody.KeyDown += new System.Windows.Forms.KeyEventHandler(this.htmlEditorBody_KeyDown);
            this.htmlEditorBody.Leave += new System.EventHandler(this.htmlEditorBody_Leave);
            this.htmlEditorBody.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.htmlEditorBody_PreviewKeyDown);
            // 
            // lblAccessRestriction
            // 
            resources.ApplyResources(this.lblAccessRestriction, "lblAccessRestriction");
            this.lblAccessRestriction.Name = "lblAccessRestriction";
            // 
            // frmEditMessage
            // 
            this.AcceptButton = this.cmdSend;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.htmlEditorBody);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlError);
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "frmEditMessage";
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmEditMessage_KeyDown);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.tblPanel.ResumeLayout(false);
            this.tblPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dtSelect)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDownloads)).EndInit();
            this.pnlError.ResumeLayout(false);
            this.pnlError.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Button cmdSend;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.TextBox txtBCC;
        private System.Windows.Forms.Label lblBcc;
        private System.Windows.Forms.TextBox txtCC;
        private System.Windows.Forms.Label lblCc;
        private System.Windows.Forms.TextBox txtTo;
        private System.Windows.Forms.Label lblTo;
        private SelveNor.HtmlEditor.HtmlEditor htmlEditorBody;
        private System.Windows.Forms.Timer tmrSend;
        private System.Windows.Forms.Label lblFilesExpire;
        private System.Windows.Forms.ComboBox cmdSelectSecure;
        private System.Windows.Forms.TextBox txtAttachments;
        private System.ComponentModel.BackgroundWorker bgCheckEmails;
        private System.Windows.Forms.Panel pnlError;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.FlowLayoutPanel tblPanel;
        private System.Windows.Forms.CheckBox chkSendSecure;
        private System.Windows.Forms.ToolTip toolTip;
        private Infragistics.Win.UltraWinSchedule.UltraCalendarCombo dtSelect;
        private System.Windows.Forms.Label lblDownloads;
        private Infragistics.Win.UltraWinEditors.UltraNumericEditor numDownloads;
        private System.Windows.Forms.Label lblAccessRestriction;
    }
}
