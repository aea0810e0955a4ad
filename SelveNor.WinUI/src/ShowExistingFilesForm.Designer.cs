namespace SelveNor {
    public partial class ShowExistingFilesForm {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShowExistingFilesForm));
            this.pnlTop = new System.Windows.Forms.TableLayoutPanel();
            this.lnkRefresh = new System.Windows.Forms.LinkLabel();
            this.btnOk = new System.Windows.Forms.Button();
            this.lblSentTitle = new System.Windows.Forms.Label();
            this.flowLayoutPanelTop = new System.Windows.Forms.FlowLayoutPanel();
            this.showHeader = new SelveNor.ShowExistingFilesElement();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.pnlContainer = new System.Windows.Forms.TableLayoutPanel();
            this.pnlTopContainer = new System.Windows.Forms.Panel();
            this.pnlScrollHelper = new System.Windows.Forms.Panel();
            this.pnlTop.SuspendLayout();
            this.flowLayoutPanelTop.SuspendLayout();
            this.pnlTopContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.btnOk, 1, 0);
            this.pnlTop.Controls.Add(this.flowLayoutPanelTop, 0, 0);
            resources.ApplyResources(this.pnlTop, "pnlTop");
            this.pnlTop.Name = "pnlTop";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // flowLayoutPanelTop
            // 
            resources.ApplyResources(this.flowLayoutPanelTop, "flowLayoutPanelTop");
            this.flowLayoutPanelTop.Controls.Add(this.lblSentTitle);
            this.flowLayoutPanelTop.Controls.Add(this.lnkRefresh);
            this.flowLayoutPanelTop.Name = "flowLayoutPanelTop";
            // 
            // lblSentTitle
            // 
            resources.ApplyResources(this.lblSentTitle, "lblSentTitle");
            this.lblSentTitle.Name = "lblSentTitle";
            // 
            // lnkRefresh
            // 
            resources.ApplyResources(this.lnkRefresh, "lnkRefresh");
            this.lnkRefresh.Name = "lnkRefresh";
            this.lnkRefresh.TabStop = true;
            this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
            // 
            // bgWorker
            // 
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // pnlContainer
            // 
            resources.ApplyResources(this.pnlContainer, "pnlContainer");
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Resize += new System.EventHandler(this.pnlContainer_Resize);
            // 
            // pnlTopContainer
            // 
            resources.ApplyResources(this.pnlTopContainer, "pnlTopContainer");
            this.pnlTopContainer.Controls.Add(this.pnlScrollHelper);
            this.pnlTopContainer.Controls.Add(this.pnlContainer);
            this.pnlTopContainer.Name = "pnlTopContainer";
            // 
            // pnlScrollHelper
            // 
            resources.ApplyResources(this.pnlScrollHelper, "pnlScrollHelper");
            this.pnlScrollHelper.Name = "pnlScrollHelper";
            // 
            // showHeader
            // 
            resources.ApplyResources(this.showHeader, "showHeader");
            this.showHeader.Name = "showHeader";
            // 
            // ShowExistingFilesForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.CancelButton = this.btnOk;
            this.Controls.Add(this.pnlTopContainer);
            this.Controls.Add(this.showHeader);
            this.Controls.Add(this.pnlTop);
            this.Name = "ShowExistingFilesForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ShowExistingFilesForm_Load);
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.flowLayoutPanelTop.ResumeLayout(false);
            this.flowLayoutPanelTop.PerformLayout();
            this.pnlTopContainer.ResumeLayout(false);
            this.pnlTopContainer.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel pnlTop;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lblSentTitle;
        private ShowExistingFilesElement showHeader;
        private System.Windows.Forms.LinkLabel lnkRefresh;
		private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelTop;
        private System.Windows.Forms.TableLayoutPanel pnlContainer;
        private System.Windows.Forms.Panel pnlTopContainer;
        private System.Windows.Forms.Panel pnlScrollHelper;
    }
}
