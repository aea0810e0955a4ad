namespace SelveNor
{
    partial class frmResolveErrors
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmResolveErrors));
            this.lvItems = new System.Windows.Forms.ListView();
            this.columnFileName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnSize = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnError = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBoxOption = new System.Windows.Forms.GroupBox();
            this.optionIgnore = new System.Windows.Forms.RadioButton();
            this.optionDelete = new System.Windows.Forms.RadioButton();
            this.optionResolve = new System.Windows.Forms.RadioButton();
            this.lnkLastError = new System.Windows.Forms.LinkLabel();
            this.contextMenuStrip.SuspendLayout();
            this.groupBoxOption.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvItems
            // 
            resources.ApplyResources(this.lvItems, "lvItems");
            this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnFileName,
            this.columnSize,
            this.columnError});
            this.lvItems.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            ((System.Windows.Forms.ListViewGroup)(resources.GetObject("lvItems.Groups"))),
            ((System.Windows.Forms.ListViewGroup)(resources.GetObject("lvItems.Groups1")))});
            this.lvItems.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(resources.GetObject("lvItems.Items")))});
            this.lvItems.Name = "lvItems";
            this.lvItems.SmallImageList = this.imageList16;
            this.lvItems.UseCompatibleStateImageBehavior = false;
            this.lvItems.View = System.Windows.Forms.View.Details;
            this.lvItems.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.lvItems_ColumnWidthChanged);
            this.lvItems.Resize += new System.EventHandler(this.lvItems_Resize);
            // 
            // columnFileName
            // 
            resources.ApplyResources(this.columnFileName, "columnFileName");
            // 
            // columnSize
            // 
            resources.ApplyResources(this.columnSize, "columnSize");
            // 
            // columnError
            // 
            resources.ApplyResources(this.columnError, "columnError");
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "MC-191051748-2.png");
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.deleteToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            // 
            // groupBoxOption
            // 
            resources.ApplyResources(this.groupBoxOption, "groupBoxOption");
            this.groupBoxOption.Controls.Add(this.optionIgnore);
            this.groupBoxOption.Controls.Add(this.optionDelete);
            this.groupBoxOption.Controls.Add(this.optionResolve);
            this.groupBoxOption.Name = "groupBoxOption";
            this.groupBoxOption.TabStop = false;
            // 
            // optionIgnore
            // 
            resources.ApplyResources(this.optionIgnore, "optionIgnore");
            this.optionIgnore.Name = "optionIgnore";
            this.optionIgnore.TabStop = true;
            this.optionIgnore.UseVisualStyleBackColor = true;
            this.optionIgnore.CheckedChanged += new System.EventHandler(this.optionResolve_CheckedChanged);
            // 
            // optionDelete
            // 
            resources.ApplyResources(this.optionDelete, "optionDelete");
            this.optionDelete.Name = "optionDelete";
            this.optionDelete.TabStop = true;
            this.optionDelete.UseVisualStyleBackColor = true;
            this.optionDelete.CheckedChanged += new System.EventHandler(this.optionResolve_CheckedChanged);
            // 
            // optionResolve
            // 
            resources.ApplyResources(this.optionResolve, "optionResolve");
            this.optionResolve.Name = "optionResolve";
            this.optionResolve.TabStop = true;
            this.optionResolve.UseVisualStyleBackColor = true;
            this.optionResolve.CheckedChanged += new System.EventHandler(this.optionResolve_CheckedChanged);
            // 
            // lnkLastError
            // 
            resources.ApplyResources(this.lnkLastError, "lnkLastError");
            this.lnkLastError.Name = "lnkLastError";
            this.lnkLastError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLastError_LinkClicked);
            // 
            // frmResolveErrors
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lnkLastError);
            this.Controls.Add(this.groupBoxOption);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lvItems);
            this.Name = "frmResolveErrors";
            this.contextMenuStrip.ResumeLayout(false);
            this.groupBoxOption.ResumeLayout(false);
            this.groupBoxOption.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lvItems;
        private System.Windows.Forms.ColumnHeader columnFileName;
        private System.Windows.Forms.ColumnHeader columnSize;
        private System.Windows.Forms.ColumnHeader columnError;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ImageList imageList16;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBoxOption;
        private System.Windows.Forms.RadioButton optionIgnore;
        private System.Windows.Forms.RadioButton optionDelete;
        private System.Windows.Forms.RadioButton optionResolve;
        private System.Windows.Forms.LinkLabel lnkLastError;
    }
}
