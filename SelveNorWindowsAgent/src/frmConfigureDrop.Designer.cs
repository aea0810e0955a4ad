namespace SelveNor
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  public partial class frmConfigureDrop
  {
    private IContainer components;
    private Panel panelFooter;
    private CheckBox chkZIP;
    private Button btnCancel;
    private Button btnOK;
    private Label lblDiscoveredItems;
    private ListView listView;
    private ColumnHeader columnHeaderFileName;
    private ColumnHeader columnHeaderLastModified;
    private ColumnHeader columnHeaderFileSize;
    private BackgroundWorker bgLookForFiles;
    private Label lblChecked;
    private Label lblDiscovered;
    private Label lblCheckedItems;

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(frmConfigureDrop));
      this.panelFooter = new Panel();
      this.lblChecked = new Label();
      this.lblDiscovered = new Label();
      this.lblCheckedItems = new Label();
      this.lblDiscoveredItems = new Label();
      this.btnCancel = new Button();
      this.btnOK = new Button();
      this.chkZIP = new CheckBox();
      this.listView = new ListView();
      this.columnHeaderFileName = new ColumnHeader();
      this.columnHeaderLastModified = new ColumnHeader();
      this.columnHeaderFileSize = new ColumnHeader();
      this.bgLookForFiles = new BackgroundWorker();
      this.panelFooter.SuspendLayout();
      this.SuspendLayout();

      this.panelFooter.Controls.Add(this.lblChecked);
      this.panelFooter.Controls.Add(this.lblDiscovered);
      this.panelFooter.Controls.Add(this.lblCheckedItems);
      this.panelFooter.Controls.Add(this.lblDiscoveredItems);
      this.panelFooter.Controls.Add(this.btnCancel);
      this.panelFooter.Controls.Add(this.btnOK);
      this.panelFooter.Controls.Add(this.chkZIP);
      resources.ApplyResources(this.panelFooter, "panelFooter");
      this.panelFooter.Name = "panelFooter";

      resources.ApplyResources(this.lblChecked, "lblChecked");
      this.lblChecked.Name = "lblChecked";

      resources.ApplyResources(this.lblDiscovered, "lblDiscovered");
      this.lblDiscovered.Name = "lblDiscovered";

      resources.ApplyResources(this.lblCheckedItems, "lblCheckedItems");
      this.lblCheckedItems.Name = "lblCheckedItems";

      resources.ApplyResources(this.lblDiscoveredItems, "lblDiscoveredItems");
      this.lblDiscoveredItems.Name = "lblDiscoveredItems";

      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.Name = "btnOK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new EventHandler(this.btnOK_Click);

      resources.ApplyResources(this.chkZIP, "chkZIP");
      this.chkZIP.Name = "chkZIP";
      this.chkZIP.UseVisualStyleBackColor = true;
      this.chkZIP.CheckedChanged += new EventHandler(this.chkZIP_CheckedChanged);

      this.listView.CheckBoxes = true;
      this.listView.Columns.AddRange(new ColumnHeader[] { this.columnHeaderFileName, this.columnHeaderLastModified, this.columnHeaderFileSize });
      resources.ApplyResources(this.listView, "listView");
      this.listView.GridLines = true;
      this.listView.Groups.AddRange(new ListViewGroup[] { (ListViewGroup)resources.GetObject("listView.Groups"), (ListViewGroup)resources.GetObject("listView.Groups1") });
      this.listView.Name = "listView";
      this.listView.OwnerDraw = true;
      this.listView.Sorting = SortOrder.Ascending;
      this.listView.UseCompatibleStateImageBehavior = false;
      this.listView.View = View.Details;
      this.listView.DrawItem += new DrawListViewItemEventHandler(this.listView_DrawItem);
      this.listView.ItemCheck += new ItemCheckEventHandler(this.listView_ItemCheck);
      this.listView.ItemChecked += new ItemCheckedEventHandler(this.listView_ItemChecked);

      resources.ApplyResources(this.columnHeaderFileName, "columnHeaderFileName");
      resources.ApplyResources(this.columnHeaderLastModified, "columnHeaderLastModified");
      resources.ApplyResources(this.columnHeaderFileSize, "columnHeaderFileSize");

      this.bgLookForFiles.WorkerReportsProgress = true;
      this.bgLookForFiles.DoWork += new DoWorkEventHandler(this.bgLookForFiles_DoWork);
      this.bgLookForFiles.ProgressChanged += new ProgressChangedEventHandler(this.bgLookForFiles_ProgressChanged);
      this.bgLookForFiles.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgLookForFiles_RunWorkerCompleted);

      this.AcceptButton = this.btnOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.AutoScaleDimensions = new SizeF(96F, 96F);
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.listView);
      this.Controls.Add(this.panelFooter);
      this.Name = "frmConfigureDrop";
      this.TopMost = true;
      this.panelFooter.ResumeLayout(false);
      this.panelFooter.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
