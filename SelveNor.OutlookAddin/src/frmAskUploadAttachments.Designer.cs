namespace SelveNor
{
    partial class frmAskUploadAttachments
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
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.lblPrompt = new System.Windows.Forms.Label();
            this.lstAttachments = new System.Windows.Forms.CheckedListBox();
            this.lblTotal = new System.Windows.Forms.Label();
            this.lnkSettings = new System.Windows.Forms.LinkLabel();
            this.grpSettings = new System.Windows.Forms.GroupBox();
            this.optNever = new System.Windows.Forms.RadioButton();
            this.optAsk = new System.Windows.Forms.RadioButton();
            this.numDisplayKb = new System.Windows.Forms.NumericUpDown();
            this.lblDisplayKb = new System.Windows.Forms.Label();
            this.optAutomatic = new System.Windows.Forms.RadioButton();
            this.numAutoSendKb = new System.Windows.Forms.NumericUpDown();
            this.lblAutoSendKb = new System.Windows.Forms.Label();
            this.btnCancelSend = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDisplayKb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoSendKb)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPrompt
            // 
            this.lblPrompt.Location = new System.Drawing.Point(12, 12);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.Size = new System.Drawing.Size(416, 20);
            this.lblPrompt.Text = "Select the attachments to upload securely:";
            // 
            // lstAttachments
            // 
            this.lstAttachments.CheckOnClick = true;
            this.lstAttachments.IntegralHeight = false;
            this.lstAttachments.Location = new System.Drawing.Point(12, 36);
            this.lstAttachments.Name = "lstAttachments";
            this.lstAttachments.Size = new System.Drawing.Size(416, 130);
            this.lstAttachments.TabIndex = 0;
            this.lstAttachments.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstAttachments_ItemCheck);
            // 
            // lblTotal
            // 
            this.lblTotal.Location = new System.Drawing.Point(12, 172);
            this.lblTotal.Name = "lblTotal";
            this.lblTotal.Size = new System.Drawing.Size(290, 20);
            // 
            // lnkSettings
            // 
            this.lnkSettings.Location = new System.Drawing.Point(368, 172);
            this.lnkSettings.Name = "lnkSettings";
            this.lnkSettings.Size = new System.Drawing.Size(60, 20);
            this.lnkSettings.TabIndex = 1;
            this.lnkSettings.TabStop = true;
            this.lnkSettings.Text = "Settings";
            this.lnkSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSettings_LinkClicked);
            // 
            // grpSettings
            // 
            this.grpSettings.Controls.Add(this.optNever);
            this.grpSettings.Controls.Add(this.optAsk);
            this.grpSettings.Controls.Add(this.numDisplayKb);
            this.grpSettings.Controls.Add(this.lblDisplayKb);
            this.grpSettings.Controls.Add(this.optAutomatic);
            this.grpSettings.Controls.Add(this.numAutoSendKb);
            this.grpSettings.Controls.Add(this.lblAutoSendKb);
            this.grpSettings.Location = new System.Drawing.Point(12, 198);
            this.grpSettings.Name = "grpSettings";
            this.grpSettings.Size = new System.Drawing.Size(416, 104);
            this.grpSettings.TabIndex = 2;
            this.grpSettings.TabStop = false;
            this.grpSettings.Text = "When a message with attachments is sent";
            this.grpSettings.Visible = false;
            // 
            // optNever
            // 
            this.optNever.Location = new System.Drawing.Point(10, 22);
            this.optNever.Name = "optNever";
            this.optNever.Size = new System.Drawing.Size(396, 20);
            this.optNever.TabIndex = 0;
            this.optNever.Text = "Do not upload the attachments";
            this.optNever.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // optAsk
            // 
            this.optAsk.Location = new System.Drawing.Point(10, 46);
            this.optAsk.Name = "optAsk";
            this.optAsk.Size = new System.Drawing.Size(290, 20);
            this.optAsk.TabIndex = 1;
            this.optAsk.Text = "Ask me when they are larger than";
            this.optAsk.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // numDisplayKb
            // 
            this.numDisplayKb.Location = new System.Drawing.Point(304, 45);
            this.numDisplayKb.Maximum = new decimal(new int[] { 2000000, 0, 0, 0 });
            this.numDisplayKb.Name = "numDisplayKb";
            this.numDisplayKb.Size = new System.Drawing.Size(76, 20);
            this.numDisplayKb.TabIndex = 2;
            this.numDisplayKb.ValueChanged += new System.EventHandler(this.settings_Changed);
            // 
            // lblDisplayKb
            // 
            this.lblDisplayKb.Location = new System.Drawing.Point(382, 48);
            this.lblDisplayKb.Name = "lblDisplayKb";
            this.lblDisplayKb.Size = new System.Drawing.Size(28, 18);
            this.lblDisplayKb.Text = "KB";
            // 
            // optAutomatic
            // 
            this.optAutomatic.Location = new System.Drawing.Point(10, 72);
            this.optAutomatic.Name = "optAutomatic";
            this.optAutomatic.Size = new System.Drawing.Size(290, 20);
            this.optAutomatic.TabIndex = 3;
            this.optAutomatic.Text = "Upload them without asking when larger than";
            this.optAutomatic.CheckedChanged += new System.EventHandler(this.settings_Changed);
            // 
            // numAutoSendKb
            // 
            this.numAutoSendKb.Location = new System.Drawing.Point(304, 71);
            this.numAutoSendKb.Maximum = new decimal(new int[] { 2000000, 0, 0, 0 });
            this.numAutoSendKb.Name = "numAutoSendKb";
            this.numAutoSendKb.Size = new System.Drawing.Size(76, 20);
            this.numAutoSendKb.TabIndex = 4;
            this.numAutoSendKb.ValueChanged += new System.EventHandler(this.settings_Changed);
            // 
            // lblAutoSendKb
            // 
            this.lblAutoSendKb.Location = new System.Drawing.Point(382, 74);
            this.lblAutoSendKb.Name = "lblAutoSendKb";
            this.lblAutoSendKb.Size = new System.Drawing.Size(28, 18);
            this.lblAutoSendKb.Text = "KB";
            // 
            // btnCancelSend
            // 
            this.btnCancelSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancelSend.Location = new System.Drawing.Point(12, 206);
            this.btnCancelSend.Name = "btnCancelSend";
            this.btnCancelSend.Size = new System.Drawing.Size(110, 26);
            this.btnCancelSend.TabIndex = 5;
            this.btnCancelSend.Text = "Cancel Send";
            this.btnCancelSend.UseVisualStyleBackColor = true;
            this.btnCancelSend.Visible = false;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(268, 206);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(76, 26);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(352, 206);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 26);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmAskUploadAttachments
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(440, 244);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.lstAttachments);
            this.Controls.Add(this.lblTotal);
            this.Controls.Add(this.lnkSettings);
            this.Controls.Add(this.grpSettings);
            this.Controls.Add(this.btnCancelSend);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAskUploadAttachments";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Secure Attachments";
            this.grpSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numDisplayKb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoSendKb)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.CheckedListBox lstAttachments;
        private System.Windows.Forms.Label lblTotal;
        private System.Windows.Forms.LinkLabel lnkSettings;
        private System.Windows.Forms.GroupBox grpSettings;
        private System.Windows.Forms.RadioButton optNever;
        private System.Windows.Forms.RadioButton optAsk;
        private System.Windows.Forms.NumericUpDown numDisplayKb;
        private System.Windows.Forms.Label lblDisplayKb;
        private System.Windows.Forms.RadioButton optAutomatic;
        private System.Windows.Forms.NumericUpDown numAutoSendKb;
        private System.Windows.Forms.Label lblAutoSendKb;
        private System.Windows.Forms.Button btnCancelSend;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
    }
}
