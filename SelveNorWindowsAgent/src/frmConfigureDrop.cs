/*
 * Lets the user review dropped file and folder paths before upload. Create starts bgLookForFiles,
 * and DoWork feeds each path to one CollectLogic. CollectLogic sends growing snapshots of the
 * files it has found through ReportProgress, and ProgressChanged merges them into the list view.
 * Files with a blocked extension go into a disabled group, and the rest go into the upload group,
 * checked. The totals labels and the OK button follow the checked uploadable items, and OK passes
 * their paths and the session to frmViewQueue.UploadAttachments.
 */
namespace SelveNor
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Windows.Forms;
  using SelveNor.WinUI;
  using SelveNor.WinUI.Localization;

  public partial class frmConfigureDrop : Form
  {
    private WCF.SessionInfo sessionInfo;
    /// <summary>
    /// Set while ProgressChanged adds a batch of items, so UpdateTotals returns early for any check
    /// events the adds raise and runs only once after the batch.
    /// </summary>
    private bool isLoading;

    public frmConfigureDrop()
    {
      this.InitializeComponent();
      FormUtils.FixDpi(this);
      this.ReapplyUiResources();
    }

    public void ReapplyUiResources()
    {
      using (ControlLocalizationHelper helper = AgentUtils.Localize(this))
      {
        ILocalization loc = helper.ControlLocalization;
        loc.ApplyResources(this.panelFooter, "panelFooter");
        loc.ApplyResources(this.lblChecked, "lblChecked");
        loc.ApplyResources(this.lblDiscovered, "lblDiscovered");
        loc.ApplyResources(this.lblCheckedItems, "lblCheckedItems");
        loc.ApplyResources(this.lblDiscoveredItems, "lblDiscoveredItems");
        loc.ApplyResources(this.btnCancel, "btnCancel", ButtonCaptions.ButtonCancelCaption);
        loc.ApplyResources(this.btnOK, "btnOK", ButtonCaptions.ButtonOkCaption);
        loc.ApplyResources(this.chkZIP, "chkZIP");
        loc.ApplyResources(this.listView, "listView");
        loc.ApplyResources(this.listView.Groups["lgUpload"], "lgUpload");
        loc.ApplyResources(this.listView.Groups["lgDisabled"], "lgDisabled");
        loc.ApplyResources(this.columnHeaderFileName, "columnHeaderFileName");
        loc.ApplyResources(this.columnHeaderLastModified, "columnHeaderLastModified");
        loc.ApplyResources(this.columnHeaderFileSize, "columnHeaderFileSize");
        // The form-level "$this" resources are applied after the child controls and groups.
        loc.ApplyResources(this, "$this");
      }
    }

    private void bgLookForFiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        this.EnableOkButton();
      }
      catch (Exception err)
      {
        Utils.Trace(err);
      }
    }

    private void EnableOkButton()
    {
      // The completion event can arrive after the form has been closed and disposed, so nothing is
      // touched then.
      if (this.IsDisposed)
      {
        return;
      }

      // OK stays disabled while scanning, and afterwards only if GetFiles(true) yields an item;
      // the loop stops at the first one instead of enumerating everything.
      bool bOk = !this.bgLookForFiles.IsBusy;
      if (bOk)
      {
        bool bFoundOne = false;
        foreach (ItemInfo x in this.GetFiles(true))
        {
          bFoundOne = true;
          break;
        }

        if (!bFoundOne)
        {
          bOk = false;
        }
      }

      this.btnOK.Enabled = bOk;
    }

    public static frmConfigureDrop Create(string[] files, WCF.SessionInfo sessionInfo)
    {
      frmConfigureDrop f;
      // Returns null for a null or empty path array, so callers must check before showing the
      // form.
      if (files == null || files.Length == 0)
      {
        return null;
      }

      f = new frmConfigureDrop();
      f.sessionInfo = sessionInfo;
      // A null ZipFiles on the session starts the box unchecked.
      f.chkZIP.Checked = sessionInfo.ZipFiles ?? false;

      f.bgLookForFiles.RunWorkerAsync(files);
      return f;
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      try
      {
        // Only a cancel request is sent; DoWork and Collect poll CancellationPending and stop at
        // their next check, and any exception from the request is ignored.
        if (this.bgLookForFiles.IsBusy)
        {
          this.bgLookForFiles.CancelAsync();
        }
      }
      catch
      {
      }

      base.OnFormClosed(e);
    }

    [Serializable]
    private struct ItemInfo
    {
      private readonly string name;
      public readonly string FilePath;
      public readonly long FileLen;
      public DateTime LastEditDate;

      public ItemInfo(FileInfo fi)
      {
        this.FileLen = fi.Length;
        this.FilePath = fi.FullName;
        this.name = Utils.Format(FormatString.FileNameAndFolder, fi.Name, fi.DirectoryName);
        this.LastEditDate = fi.LastWriteTime;
      }

      public override string ToString()
      {
        return this.name;
      }
    }

    private void bgLookForFiles_DoWork(object sender, DoWorkEventArgs e)
    {
      string[] args;
      CollectLogic clMain;

      args = (string[])e.Argument;
      if (args != null)
      {
        // A single CollectLogic serves every dropped path, so the duplicate check and the
        // AgentMaxFilesToDrop limit apply across the whole drop, not per path.
        clMain = new CollectLogic();

        clMain.BgWorker = this.bgLookForFiles;
        foreach (var arg in args)
        {
          if (this.bgLookForFiles.CancellationPending)
          {
            break;
          }

          clMain.Run(arg);
        }
      }
    }

    private void bgLookForFiles_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Each report carries every file collected so far, not just the new ones, so rows are keyed
      // by lowercased path and existing keys are skipped. For example, reports [a,b] and then
      // [a,b,c] add only c the second time.
      ItemInfo[] itemInfos = (ItemInfo[])e.UserState;
      Dictionary<string, ListViewItem> newItems = new Dictionary<string, ListViewItem>();
      foreach (var info in itemInfos)
      {
        string key = info.FilePath.ToLower();
        if (!this.listView.Items.ContainsKey(key))
        {
          ListViewItem lvItem = new ListViewItem();
          lvItem.Name = key;
          lvItem.Tag = info;
          lvItem.Text = info.ToString();
          lvItem.SubItems.Add(info.LastEditDate.ToString("g"));
          lvItem.SubItems.Add(Utils.BytesToString(info.FileLen, 1, 1));
          lvItem.ToolTipText = info.FilePath;
          newItems.Add(key, lvItem);
        }
      }

      var newItemsLeft = new List<string>(newItems.Keys);
      var disabledGroup = this.listView.Groups["lgDisabled"];
      var uploadGroup = this.listView.Groups["lgUpload"];
      var okToUpload = false;
      var blocked = false;

      isLoading = true;
      //put files that cannot be uploaded first
      foreach (var each in MigrationUtils.Instance.CurrentSettings.BlockedByExtension(newItems.Keys))
      {
        ListViewItem lvItem = newItems[each];
        newItemsLeft.Remove(each);
        lvItem.Checked = false;
        lvItem.Group = disabledGroup;
        this.listView.Items.Add(lvItem);
        blocked = true;
      }

      foreach (var each in newItemsLeft)
      {
        ListViewItem lvItem = newItems[each];
        lvItem.Checked = true;
        lvItem.Group = uploadGroup;
        this.listView.Items.Add(lvItem);
        okToUpload = true;
      }

      this.isLoading = false;
      // The checked total changes only when uploadable items were added; the discovered total
      // changes when any item was added.
      if (okToUpload)
      {
        this.UpdateTotals(true);
      }

      if (okToUpload || blocked)
      {
        this.UpdateTotals(false);
      }
    }

    private IEnumerable<ItemInfo> GetFiles(bool checkedOnly)
    {
      IEnumerable ie;

      // With checkedOnly, checked rows are further limited to the upload group; otherwise every
      // row, blocked ones included, is returned. The iterator is lazy and rereads the list view on
      // each enumeration.
      if (checkedOnly)
      {
        ie = this.listView.CheckedItems;
      }
      else
      {
        ie = this.listView.Items;
      }

      foreach (ListViewItem lvItem in ie)
      {
        if (!checkedOnly || OkToUpload(lvItem))
        {
          yield return (ItemInfo)lvItem.Tag;
        }
      }
    }

    private static bool OkToUpload(ListViewItem lvItem)
    {
      return lvItem.Group != null && lvItem.Group.Name == "lgUpload";
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      List<ItemInfo> files = new List<ItemInfo>(this.GetFiles(true));

      // With nothing uploadable checked, the click does nothing and the dialog stays open.
      if (files.Count > 0)
      {
        frmViewQueue.UploadAttachments(files.ConvertAll(item => item.FilePath).ToArray(), this.sessionInfo);
        this.DialogResult = DialogResult.OK;
        this.Close();
      }
    }

    private void listView_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      // disable changes to items that cannot be uploaded
      if (!OkToUpload(this.listView.Items[e.Index]))
      {
        // Rows outside the upload group are forced back to unchecked, so blocked files can never
        // be checked by the user.
        e.NewValue = CheckState.Unchecked;
      }
    }

    private static void UpdateTotals(Label lbl, IEnumerable<ItemInfo> files)
    {
      long totalLen = 0;
      int count = 0;
      foreach (var fi in files)
      {
        totalLen += fi.FileLen;
        count++;
      }

      // The count and summed byte length are placed into the FilesAndSizeFound resource string.
      lbl.Text = Utils.Format(AgentUtils.GetResourceString("FilesAndSizeFound"), count, Utils.BytesToString(totalLen, 1, 1));
    }

    private void UpdateTotals(bool checkedOnly)
    {
      if (isLoading)
      {
        return;
      }

      UpdateTotals(checkedOnly ? this.lblCheckedItems : this.lblDiscoveredItems, this.GetFiles(checkedOnly));
    }

    private void listView_ItemChecked(object sender, ItemCheckedEventArgs e)
    {
      UpdateTotals(true);
      EnableOkButton();
    }

    class CollectLogic
    {
      public BackgroundWorker BgWorker;

      private bool Cancel
      {
        get
        {
          // Checked only by Collect, so a file path dropped directly goes through Add even past
          // the file limit.
          return (this._allFiles.Count >= MigrationUtils.Instance.CurrentSettings.AgentMaxFilesToDrop || this.BgWorker.CancellationPending);
        }
      }

      /// <summary>
      /// The next time a throttled report may be sent; it starts at creation time, so the first
      /// file added usually triggers a report.
      /// </summary>
      private DateTime _dtReportNext = DateTime.Now;
      private readonly List<ItemInfo> _allFiles = new List<ItemInfo>();
      private readonly List<string> _allFilesKey = new List<string>();

      public void Run(string path)
      {
        FileInfo fi;
        DirectoryInfo di;

        fi = new FileInfo(path);
        if (fi.Exists)
        {
          this.Add(fi);
        }
        else
        {
          di = new DirectoryInfo(path);
          if (di.Exists)
          {
            this.Collect(di);
          }
        }

        // One report is sent after each path finishes, so the final state reaches the UI even
        // within the one-second throttle.
        this.ReportProgress();
      }

      private void ReportProgress()
      {
        // ToArray hands the UI thread a separate array, so later additions to _allFiles don't
        // change rows being processed.
        this.BgWorker.ReportProgress(0, _allFiles.ToArray());
      }

      private long _totalLen;

      public long TotalLen { get { return this._totalLen; } }

      private void Add(FileInfo fi)
      {
        try
        {
          string key = fi.FullName.ToLower();
          if (!this._allFilesKey.Contains(key))
          {
            this._allFilesKey.Add(key);
            ItemInfo x = new ItemInfo(fi);
            this._allFiles.Add(x);
            this._totalLen += x.FileLen;
            // Reports at most about once per second during a scan, so a large folder doesn't flood
            // the UI thread.
            if (DateTime.Now > this._dtReportNext)
            {
              this._dtReportNext = DateTime.Now.AddSeconds(1);
              this.ReportProgress();
            }
          }
        }
        catch (UnauthorizedAccessException)
        {
          return;
        }
        catch (IOException)
        {
          return;
        }
      }

      /// <summary>
      /// Recurses depth-first: a folder's files are added before its subfolders. An access or IO
      /// error skips only the files or subfolders of that one folder.
      /// </summary>
      private void Collect(DirectoryInfo di)
      {
        if (this.Cancel)
        {
          return;
        }

        try
        {
          var files = di.GetFiles();
          foreach (FileInfo fi in files)
          {
            if (this.Cancel)
            {
              return;
            }

            this.Add(fi);
          }
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
        }

        try
        {
          DirectoryInfo[] dirs = di.GetDirectories();
          foreach (DirectoryInfo dir in dirs)
          {
            this.Collect(dir);
          }
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
        }
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    private void listView_DrawItem(object sender, DrawListViewItemEventArgs e)
    {
      // Blocked rows draw only their focus rectangle, background and text, so they show no check
      // box.
      if (OkToUpload(e.Item))
      {
        e.DrawDefault = true;
      }
      else
      {
        e.DrawFocusRectangle();
        e.DrawBackground();
        e.DrawText();
      }
    }

    private void chkZIP_CheckedChanged(object sender, EventArgs e)
    {
      // The zip choice is stored on the session as soon as the box changes, before OK or Cancel is
      // pressed.
      this.sessionInfo.ZipFiles = this.chkZIP.Checked;
    }
  }
}
