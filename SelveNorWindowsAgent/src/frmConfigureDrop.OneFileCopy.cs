/*
 * Dialog that expands files and folders dropped on the agent into a checkable list of files and
 * starts their upload. Create starts a BackgroundWorker that walks each path on a worker thread
 * through CollectLogic, which sends snapshots of everything found so far by ReportProgress. The
 * ProgressChanged handler, on the UI thread, adds only the rows not yet listed and puts
 * extension-blocked files in a disabled group. The footer labels show the count and size of all
 * rows and of the checked uploadable rows. OK stays disabled until the walk ends and at least one
 * uploadable row is checked, and it then passes the checked paths and the session info to the
 * queue window.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using SelveNor.WCF;

namespace SelveNor
{
	public class frmConfigureDrop : Form
	{
		/// <summary>
		/// Set by Create. OK passes it on with the paths, and the ZIP check box writes its
		/// ZipFiles.
		/// </summary>
		private SessionInfo sessionInfo;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panelFooter;
		private System.Windows.Forms.CheckBox chkZIP;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblDiscoveredItems;
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ColumnHeader columnHeaderFileName;
		private System.Windows.Forms.ColumnHeader columnHeaderLastModified;
		private System.Windows.Forms.ColumnHeader columnHeaderFileSize;
		private System.ComponentModel.BackgroundWorker bgLookForFiles;
		private System.Windows.Forms.Label lblChecked;
		private System.Windows.Forms.Label lblDiscovered;
		private System.Windows.Forms.Label lblCheckedItems;

		#region Logic

		/// <summary>
		/// True while ProgressChanged adds a batch of rows. It makes UpdateTotals skip recounts
		/// raised during the batch, so the totals are counted once afterwards.
		/// </summary>
		private bool isLoading;
		/// <summary>
		/// Runs on the worker thread. One instance lives for the whole DoWork, so the duplicate
		/// check and the file cap cover all dropped paths together.
		/// </summary>
		private class CollectLogic
		{
			public System.ComponentModel.BackgroundWorker BgWorker;
			long _totalLen;
			/// <summary>
			/// A file path is added directly, a folder is walked recursively, and a path that is
			/// neither is ignored. Each call ends with a report, so the results of every path reach
			/// the UI even when the one-second throttle held them back.
			/// </summary>
			public void Run(string path)
			{
				var fi = new System.IO.FileInfo(path);
				if (fi.Exists)
				{
					Add(fi);
				}
				else
				{
					var di = new System.IO.DirectoryInfo(path);
					if (di.Exists)
					{
						Collect(di);
					}
				}
				ReportProgress();
			}

			private void ReportProgress()
			{
				// Sends a copy of the whole list rather than only the new files, because this list
				// keeps growing while the UI thread reads the copy.
				BgWorker.ReportProgress(0, _allFiles.ToArray());
			}

			private bool Cancel
			{
				// Stops the walk once the count reaches the AgentMaxFilesToDrop setting or the
				// form has asked to cancel. Collect checks this before every file and folder.
				get { return ((_allFiles.Count >= MigrationUtils.Instance.CurrentSettings.AgentMaxFilesToDrop) || BgWorker.CancellationPending); }
			}

			public long TotalLen { get { return _totalLen; } }

			/// <summary>
			/// Starts at construction time, so the first file found triggers a report.
			/// </summary>
			DateTime _dtReportNext = DateTime.Now;
			readonly List<ItemInfo> _allFiles = new List<ItemInfo>();
			/// <summary>
			/// Lower-cased full paths, so a file reached twice, or spelled with different case, is
			/// added only once.
			/// </summary>
			readonly List<string> _allFilesKey = new List<string>();

			private void Add(System.IO.FileInfo fi)
			{
				// Reading the file's size or times can fail for a file that is locked or gone.
				// Such a file is skipped and the walk continues.
				try
				{
					var key = fi.FullName.ToLower();
					if (!_allFilesKey.Contains(key))
					{
						_allFilesKey.Add(key);
						var itemInfo = new ItemInfo(fi);
						_allFiles.Add(itemInfo);
						_totalLen += itemInfo.FileLen;
						// Sends at most about one intermediate report per second.
						if (DateTime.Now > _dtReportNext)
						{
							_dtReportNext = DateTime.Now.AddSeconds(1.0);
							ReportProgress();
						}
					}
				}
				catch (System.UnauthorizedAccessException)
				{
					// skip
				}
				catch (System.IO.IOException)
				{
					// skip
				}
			}

			private void Collect(System.IO.DirectoryInfo di)
			{
				if (Cancel) { return; }

				try
				{
					// A folder's files are added before its subfolders are walked.
					foreach (var fi in di.GetFiles())
					{
						if (Cancel) { return; }
						Add(fi);
					}
				}
				catch (System.UnauthorizedAccessException)
				{
					// skip
				}
				catch (System.IO.IOException)
				{
					// skip
				}
				// Kept in a separate try, so a folder whose files cannot be listed still has its
				// subfolders walked.
				try
				{
					foreach (var d in di.GetDirectories())
					{
						Collect(d);
					}
				}
				catch (System.UnauthorizedAccessException)
				{
					// skip
				}
				catch (System.IO.IOException)
				{
					// skip
				}
			}
		}
		#endregion Logic

		#region Data classes

		/// <summary>
		/// Snapshot of a file's path, size and write time, taken when it was found. It travels from
		/// the worker to the UI inside the progress arrays and is stored as each row's Tag.
		/// </summary>
		[Serializable]
		struct ItemInfo
		{
			readonly string name;        // displayed name
			public readonly string FilePath;        // full path
			public readonly long FileLen;
			public DateTime LastEditDate;

			public ItemInfo(System.IO.FileInfo fi)
			{
				FileLen = fi.Length;
				FilePath = fi.FullName;
				name = Utils.Format(FormatString.FileNameAndFolder, fi.Name, fi.DirectoryName);
				LastEditDate = fi.LastWriteTime;
			}

			public override string ToString()
			{
				return name;
			}
		}
		#endregion

		#region Basic stuff
		public frmConfigureDrop()
		{
			InitializeComponent();
			FormUtils.FixDpi(this);
			// Runs after InitializeComponent because it needs the controls and the list groups
			// that method creates.
			ReapplyUiResources();
		}

		public void ReapplyUiResources()
		{
			using (var helper = AgentUtils.Localize(this))
			{
				var loc = helper.ControlLocalization;
				loc.ApplyResources(panelFooter, "panelFooter");

				loc.ApplyResources(lblChecked, "lblChecked");
				loc.ApplyResources(lblDiscovered, "lblDiscovered");
				loc.ApplyResources(lblCheckedItems, "lblCheckedItems");
				loc.ApplyResources(lblDiscoveredItems, "lblDiscoveredItems");

				loc.ApplyResources(btnCancel, "btnCancel", WinUI.ButtonCaptions.ButtonCancelCaption);
				loc.ApplyResources(btnOK, "btnOK", WinUI.ButtonCaptions.ButtonOkCaption);

				loc.ApplyResources(chkZIP, "chkZIP");

				loc.ApplyResources(listView, "listView");
				loc.ApplyResources(listView.Groups["lgUpload"],   "lgUpload");
				loc.ApplyResources(listView.Groups["lgDisabled"], "lgDisabled");

				loc.ApplyResources(columnHeaderFileName,    "columnHeaderFileName");
				loc.ApplyResources(columnHeaderLastModified,"columnHeaderLastModified");
				loc.ApplyResources(columnHeaderFileSize,    "columnHeaderFileSize");

				loc.ApplyResources(this, "$this");
			}
		}
		#endregion

		private void bgLookForFiles_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// We run this procedure even if lg.BgWorker.CancellationPending 
			// because it may contain results to display.
			try
			{
				EnableOkButton();
			}
			catch (Exception err)
			{
				Utils.Trace(err);
			}
		}

		private void EnableOkButton()
		{
			// The worker can finish after the form has been closed and disposed.
			if (IsDisposed)
				return;

			var ok = !bgLookForFiles.IsBusy;
			if (ok)
			{
				var filesChecked = false;
				// Stops at the first checked uploadable row, since only its existence matters.
				foreach (var itemInfo in GetFiles(true))
				{
					filesChecked = true;
					break;
				}
				if (!filesChecked) ok = false;
			}

			btnOK.Enabled = ok;
		}

		public static frmConfigureDrop Create(string[] files, SessionInfo sessionInfo)
		{
			// Returns null for no files, so the caller must handle a missing form.
			if ((files == null) || (files.Length <= 0))
				return null;

			var frm = new frmConfigureDrop
			{
				sessionInfo = sessionInfo
			};
			// The walk starts before the form is shown. BackgroundWorker raises progress and
			// completion events on the thread that called Create.
			frm.bgLookForFiles.RunWorkerAsync(files);

			return frm;
		}

		protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
		{
			try
			{
				// CancelAsync only sets a flag, which CollectLogic checks between files and
				// folders. Any error here is ignored so that closing always continues.
				if (bgLookForFiles.IsBusy)
				{
					bgLookForFiles.CancelAsync();
				}
			}
			catch { }
			base.OnFormClosed(e);
		}

		private void bgLookForFiles_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			if (e.Argument is string[] files)
			{
				var lg = new CollectLogic { BgWorker = bgLookForFiles };
				foreach (var file in files)
				{
					// Also checked between dropped paths, so remaining paths are not walked after
					// cancelling.
					if (bgLookForFiles.CancellationPending) { break; }
					lg.Run(file);
				}
			}
		}

		private void bgLookForFiles_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			// Snapshot of everything found so far. Rows already listed are recognised by their
			// lower-cased path, stored as the item Name, and skipped.
			var fileSet = (ItemInfo[])e.UserState;

			var newItems = new Dictionary<string, ListViewItem>();
			foreach (var itemInfo in fileSet)
			{
				var theKey = itemInfo.FilePath.ToLower();
				if (!listView.Items.ContainsKey(theKey))
				{
					var lvItem = new ListViewItem();
					lvItem.Name = theKey;
					lvItem.Tag = itemInfo;
					lvItem.Text = itemInfo.ToString();
					lvItem.SubItems.Add(itemInfo.LastEditDate.ToString("g"));
					lvItem.SubItems.Add(Utils.BytesToString(itemInfo.FileLen, 1, 1));
					lvItem.ToolTipText = itemInfo.FilePath;
					newItems.Add(theKey, lvItem);
				}
			}

			var newKeys = new List<string>(newItems.Keys);
			var lgDisabled = listView.Groups["lgDisabled"];
			var lgUpload = listView.Groups["lgUpload"];
			var blocked = false;
			var ok = false;
			isLoading = true;
			// Files the settings block by extension go unchecked into the disabled group. All
			// remaining new files go checked into the upload group.
			foreach (var key in MigrationUtils.Instance.CurrentSettings.BlockedByExtension(newItems.Keys))
			{
				var lvItem = newItems[key];
				newKeys.Remove(key);
				lvItem.Checked = false;
				lvItem.Group = lgDisabled;
				listView.Items.Add(lvItem);
				blocked = true;
			}
			foreach (var key in newKeys)
			{
				var lvItem = newItems[key];
				lvItem.Checked = true;
				lvItem.Group = lgUpload;
				listView.Items.Add(lvItem);
				ok = true;
			}
			isLoading = false;

			// Checked totals change only when uploadable rows were added, while the discovered
			// totals change for both kinds of row.
			if (ok)
			{
				UpdateTotals(true);
			}
			if (ok || blocked)
			{
				UpdateTotals(false);
			}
		}

		private IEnumerable<ItemInfo> GetFiles(bool checkedOnly)
		{
			if (checkedOnly)
			{
				foreach (ListViewItem lvItem in listView.CheckedItems)
				{
					if (OkToUpload(lvItem))
					{
						// A row counts only if it is both checked and in the upload group.
						yield return (ItemInfo)lvItem.Tag;
					}
				}
			}
			else
			{
				foreach (ListViewItem lvItem in listView.Items)
				{
					yield return (ItemInfo)lvItem.Tag;
				}
			}
		}
		/// <summary>
		/// A row not yet given a group is never uploadable.
		/// </summary>
		private static bool OkToUpload(ListViewItem lvItem)
		{
			// Note: unable to get group by name
			return ((lvItem.Group != null) && (lvItem.Group.Name == "lgUpload"));
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Start upload
			var fileNames = new List<ItemInfo>(GetFiles(true)).ConvertAll(a => a.FilePath);
			// When no uploadable row is checked, nothing happens and the dialog stays open.
			if (fileNames.Count > 0)
			{
				frmViewQueue.UploadAttachments(fileNames.ToArray(), sessionInfo);
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void listView1_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			var lvItem = listView.Items[e.Index];
			if (!OkToUpload(lvItem))
			{
				// Vetoes checking any row outside the upload group, so blocked files cannot be
				// selected.
				e.NewValue = CheckState.Unchecked;
			}
		}

		/// <summary>
		/// Counts the files and adds up their sizes in a single pass.
		/// </summary>
		private static void UpdateTotals(System.Windows.Forms.Label lbl, IEnumerable<ItemInfo> files)
		{
			long totalLen = 0;
			var fileCount = 0;
			foreach (var itemInfo in files)
			{
				totalLen += itemInfo.FileLen;
				fileCount++;
			}
			lbl.Text = Utils.Format(AgentUtils.GetResourceString("FilesAndSizeFound"), fileCount, Utils.BytesToString(totalLen, 1, 1));
		}

		private void UpdateTotals(bool checkedOnly)
		{
			// Skipped while a batch is being added. ProgressChanged recounts once the batch is in.
			if (isLoading)
				return;

			var label = checkedOnly ? lblCheckedItems : lblDiscoveredItems;
			UpdateTotals(label, GetFiles(checkedOnly));
		}

		private void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			UpdateTotals(true);
			EnableOkButton();
		}

		private void chkZIP_CheckedChanged(object sender, EventArgs e)
		{
			// Stored on the session info that OK later passes to the upload.
			sessionInfo.ZipFiles = chkZIP.Checked;
		}
		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
		/// <summary>
		/// Rows outside the upload group get only background, focus rectangle and text, instead of
		/// the default drawing.
		/// </summary>
		private void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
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

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer

		/// <summary>
		/// Sets CheckBoxes and OwnerDraw on the list, which ItemCheck and DrawItem depend on. It
		/// also loads the two list groups from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfigureDrop));
			panelFooter = new System.Windows.Forms.Panel();
			lblChecked = new System.Windows.Forms.Label();
			lblDiscovered = new System.Windows.Forms.Label();
			lblCheckedItems = new System.Windows.Forms.Label();
			lblDiscoveredItems = new System.Windows.Forms.Label();
			btnCancel = new System.Windows.Forms.Button();
			btnOK = new System.Windows.Forms.Button();
			chkZIP = new System.Windows.Forms.CheckBox();
			listView = new System.Windows.Forms.ListView();
			columnHeaderFileName = new System.Windows.Forms.ColumnHeader();
			columnHeaderLastModified = new System.Windows.Forms.ColumnHeader();
			columnHeaderFileSize = new System.Windows.Forms.ColumnHeader();
			bgLookForFiles = new System.ComponentModel.BackgroundWorker();
			panelFooter.SuspendLayout();
			SuspendLayout();
			// 
			// panelFooter
			// 
			panelFooter.Controls.Add(lblChecked);
			panelFooter.Controls.Add(lblDiscovered);
			panelFooter.Controls.Add(lblCheckedItems);
			panelFooter.Controls.Add(lblDiscoveredItems);
			panelFooter.Controls.Add(btnCancel);
			panelFooter.Controls.Add(btnOK);
			panelFooter.Controls.Add(chkZIP);
			resources.ApplyResources(panelFooter, "panelFooter");
			panelFooter.Name = "panelFooter";
			// 
			// lblChecked
			// 
			resources.ApplyResources(lblChecked, "lblChecked");
			lblChecked.Name = "lblChecked";
			// 
			// lblDiscovered
			// 
			resources.ApplyResources(lblDiscovered, "lblDiscovered");
			lblDiscovered.Name = "lblDiscovered";
			// 
			// lblCheckedItems
			// 
			resources.ApplyResources(lblCheckedItems, "lblCheckedItems");
			lblCheckedItems.Name = "lblCheckedItems";
			// 
			// lblDiscoveredItems
			// 
			resources.ApplyResources(lblDiscoveredItems, "lblDiscoveredItems");
			lblDiscoveredItems.Name = "lblDiscoveredItems";
			// 
			// btnCancel
			// 
			resources.ApplyResources(btnCancel, "btnCancel");
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Name = "btnCancel";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new System.EventHandler(btnCancel_Click);
			// 
			// btnOK
			// 
			resources.ApplyResources(btnOK, "btnOK");
			btnOK.Name = "btnOK";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new System.EventHandler(btnOK_Click);
			// 
			// chkZIP
			// 
			resources.ApplyResources(chkZIP, "chkZIP");
			chkZIP.Name = "chkZIP";
			chkZIP.UseVisualStyleBackColor = true;
			chkZIP.CheckedChanged += new System.EventHandler(chkZIP_CheckedChanged);
			// 
			// listView
			// 
			listView.CheckBoxes = true;
			listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				columnHeaderFileName,
				columnHeaderLastModified,
				columnHeaderFileSize});
			resources.ApplyResources(listView, "listView");
			listView.GridLines = true;
			listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
				((System.Windows.Forms.ListViewGroup)(resources.GetObject("listView.Groups"))),
				((System.Windows.Forms.ListViewGroup)(resources.GetObject("listView.Groups1")))});
			listView.Name = "listView";
			listView.OwnerDraw = true;
			listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			listView.UseCompatibleStateImageBehavior = false;
			listView.View = System.Windows.Forms.View.Details;
			listView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(listView1_DrawItem);
			listView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(listView1_ItemCheck);
			listView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(listView1_ItemChecked);
			// 
			// columnHeaderFileName
			// 
			resources.ApplyResources(columnHeaderFileName, "columnHeaderFileName");
			// 
			// columnHeaderLastModified
			// 
			resources.ApplyResources(columnHeaderLastModified, "columnHeaderLastModified");
			// 
			// columnHeaderFileSize
			// 
			resources.ApplyResources(columnHeaderFileSize, "columnHeaderFileSize");
			// 
			// bgLookForFiles
			// 
			bgLookForFiles.WorkerReportsProgress = true;
			bgLookForFiles.WorkerSupportsCancellation = true;
			bgLookForFiles.DoWork += new System.ComponentModel.DoWorkEventHandler(bgLookForFiles_DoWork);
			bgLookForFiles.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bgLookForFiles_ProgressChanged);
			bgLookForFiles.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgLookForFiles_RunWorkerCompleted);
			// 
			// frmConfigureDrop
			// 
			AcceptButton = btnOK;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			CancelButton = btnCancel;
			Controls.Add(listView);
			Controls.Add(panelFooter);
			Name = "frmConfigureDrop";
			TopMost = true;
			panelFooter.ResumeLayout(false);
			panelFooter.PerformLayout();
			ResumeLayout(false);
		}

		#endregion

	}
}
