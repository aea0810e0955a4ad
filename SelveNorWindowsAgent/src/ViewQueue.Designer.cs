namespace SelveNor
{
    partial class ViewQueue
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Panel pnlTopContainer;
        private System.Windows.Forms.ImageList imageList;
        private FileSelector fileSelector;
        private System.Windows.Forms.Panel pnlContent;
        private System.Windows.Forms.FlowLayoutPanel pnlTop;
        private System.Windows.Forms.Button cmdSecureAttach;
        private System.Windows.Forms.Button cmdSecureAttachFolder;
        private System.Windows.Forms.Button cmdResendFiles;
        private System.Windows.Forms.CheckBox chkZip;
        private System.Windows.Forms.Button cmdFileLink;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewQueue));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.pnlTopContainer = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.FlowLayoutPanel();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.chkZip = new System.Windows.Forms.CheckBox();
            this.pnlContent = new System.Windows.Forms.Panel();
            this.fileSelector = new FileSelector();
            this.cmdFileLink = new System.Windows.Forms.Button();
            this.cmdSecureAttach = new System.Windows.Forms.Button();
            this.cmdSecureAttachFolder = new System.Windows.Forms.Button();
            this.cmdResendFiles = new System.Windows.Forms.Button();
            this.pnlTopContainer.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 250;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 200;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // pnlTopContainer
            // 
            resources.ApplyResources(this.pnlTopContainer, "pnlTopContainer");
            this.pnlTopContainer.Controls.Add(this.pnlTop);
            this.pnlTopContainer.Name = "pnlTopContainer";
            // 
            // pnlTop
            // 
            resources.ApplyResources(this.pnlTop, "pnlTop");
            this.pnlTop.Controls.Add(this.cmdFileLink);
            this.pnlTop.Controls.Add(this.cmdSecureAttach);
            this.pnlTop.Controls.Add(this.cmdSecureAttachFolder);
            this.pnlTop.Controls.Add(this.cmdResendFiles);
            this.pnlTop.Controls.Add(this.chkZip);
            this.pnlTop.Name = "pnlTop";
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "paperclip_delete.png");
            this.imageList.Images.SetKeyName(3, "safe_delete.png");
            this.imageList.Images.SetKeyName(4, "delete.png");
            this.imageList.Images.SetKeyName(5, "paperclip_add.png");
            this.imageList.Images.SetKeyName(6, "folder_add.png");
            this.imageList.Images.SetKeyName(7, "mail_sealed.ico");
            this.imageList.Images.SetKeyName(8, "cabinet_open.ico");
            this.imageList.Images.SetKeyName(9, "link_add.ico");
            // 
            // chkZip
            // 
            resources.ApplyResources(this.chkZip, "chkZip");
            this.chkZip.Name = "chkZip";
            this.chkZip.UseVisualStyleBackColor = true;
            // 
            // pnlContent
            // 
            resources.ApplyResources(this.pnlContent, "pnlContent");
            this.pnlContent.Name = "pnlContent";
            // 
            // cmdFileLink
            // 
            resources.ApplyResources(this.cmdFileLink, "cmdFileLink");
            this.cmdFileLink.ImageList = this.imageList;
            this.cmdFileLink.Name = "cmdFileLink";
            this.cmdFileLink.UseVisualStyleBackColor = true;
            this.cmdFileLink.Click += new System.EventHandler(this.cmdFileLink_Click);
            // 
            // cmdSecureAttach
            // 
            resources.ApplyResources(this.cmdSecureAttach, "cmdSecureAttach");
            this.cmdSecureAttach.ImageList = this.imageList;
            this.cmdSecureAttach.Name = "cmdSecureAttach";
            this.cmdSecureAttach.UseVisualStyleBackColor = true;
            this.cmdSecureAttach.Click += new System.EventHandler(this.cmdSecureAttach_Click);
            // 
            // cmdSecureAttachFolder
            // 
            resources.ApplyResources(this.cmdSecureAttachFolder, "cmdSecureAttachFolder");
            this.cmdSecureAttachFolder.ImageList = this.imageList;
            this.cmdSecureAttachFolder.Name = "cmdSecureAttachFolder";
            this.cmdSecureAttachFolder.UseVisualStyleBackColor = true;
            this.cmdSecureAttachFolder.Click += new System.EventHandler(this.cmdSecureAttachFolder_Click);
            // 
            // cmdResendFiles
            // 
            resources.ApplyResources(this.cmdResendFiles, "cmdResendFiles");
            this.cmdResendFiles.ImageList = this.imageList;
            this.cmdResendFiles.Name = "cmdResendFiles";
            this.cmdResendFiles.UseVisualStyleBackColor = true;
            this.cmdResendFiles.Click += new System.EventHandler(this.cmdResendFiles_Click);
            // 
            // ViewQueue
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.pnlTopContainer);
            this.Name = "ViewQueue";
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ViewQueue_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.ViewQueue_DragOver);
            this.pnlTopContainer.ResumeLayout(false);
            this.pnlTopContainer.PerformLayout();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
