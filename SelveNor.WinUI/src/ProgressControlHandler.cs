/*
 * Connects a progress-panel skin to a list of files being uploaded. CreateSkin builds the skin,
 * wires its events and applies settings through UpdateSkin. Files enter through AddAttachments or
 * the AddFile overloads, which marshal onto the thread that built the handler. Each entry is keyed
 * by its ElementId in a shared dictionary guarded by a lock. Cancelling calls the uploader service
 * on a background task, then removes the item on the UI thread. The custom-draw handler paints
 * each row as a coloured progress bar, and GetTotalInfo sums progress for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;

using System.Windows.Forms;
using System.Drawing;
using SelveNor.WinUI.Skins;
using SelveNor.WinUI.Skins.Controls;
using Infragistics.Win.UltraWinTabControl;
using SelveNor.WCF;
using Ionic.Zip;
using System.Threading.Tasks;

namespace SelveNor
{
	sealed class ProgressControlHandler : IDisposable, IProgressWindowHandler, IUploadStateHandler
	{
		/// <summary>
		/// Captured when the handler is constructed; ExecuteAddFile treats this thread as the UI
		/// thread and marshals work from any other thread.
		/// </summary>
		readonly Thread contextThread = Thread.CurrentThread;
		readonly Dictionary<Guid, FileItem> allItems = new Dictionary<Guid, FileItem>();
		readonly object _allItemsLock = new object();
		IProgressControlSkin _skin;
		/// <summary>
		/// Held weakly, so the handler does not keep the hosting control alive; Parent and the
		/// culture handler return or do nothing once the target is collected.
		/// </summary>
		WeakReference _surface;
		SkinListSelectorSecureOptions secureOptionSelector;
		SharedSettings _useSettings;
		/// <summary>
		/// Stays true until the first complete UpdateSkin pass, so defaults from settings are
		/// applied once and later refreshes keep what the user chose.
		/// </summary>
		bool firstInit = true;

		/// <summary>
		/// Wraps the skin's security selector only on first use; if the skin has no selector, the
		/// wrapper stays null and the call does nothing.
		/// </summary>
		void UpdateSecurityModeSelectorItems(SharedSettings settings)
		{
			if (secureOptionSelector == null)
			{
				var sel = Skin.SecurityModeSelector;
				if (sel != null)
					secureOptionSelector = new SkinListSelectorSecureOptions(sel);
			}

			if (secureOptionSelector != null)
				secureOptionSelector.Init(settings);
		}

		/// <summary>
		/// Null until UpdateSecurityModeSelectorItems has found a selector on the skin.
		/// </summary>
		public SecureOption? SelectedSecureOption
		{
			get
			{
				return secureOptionSelector == null ? null : secureOptionSelector.GetSelectedOption();
			}
		}

		/// <summary>
		/// Files are expanded through EnumerateFiles and added one by one, and each may start
		/// uploading. Resend entries are matched by AttachmentId against Files and are added only
		/// when absent. Their ids are returned in either case, so the result lists every requested
		/// attachment.
		/// </summary>
		public string[] AddAttachments(FileSourceInfo[] files, ResendFileInfo[] resendAttachments, bool? zipFile)
		{
			if (files == null && resendAttachments == null)
				throw new ArgumentNullException("files", "Specify files to send or resend");

			var p = this.Parent;
			if (p == null)
				throw new InvalidOperationException();

			// Set before any file is added, so the zip choice is already in place when an upload
			// starts.
			if (zipFile.HasValue)
				p.SessionController.ZipFiles = zipFile.Value;

			var ids = new List<string>();

			if (files != null)
			{
				foreach (FileSourceInfo file in files)
				{
					foreach (FileInfo fi in file.EnumerateFiles())
					{
						var newItem = AddFile(fi, false);
						ids.Add(newItem.AttachmentId);
					}
				}
			}

			if (resendAttachments != null)
			{
				foreach (ResendFileInfo a in resendAttachments)
				{
					bool exists = false;

					foreach (FileItem x in this.Files)
						if (x.AttachmentId == a.AttachmentId)
						{
							exists = true;
							break;
						}

					if (!exists)
					{
						var newItem = new FileItem(a);
						newItem.SpecialTooltip = Utils.Format(Messages.ResendingFile, a.Alias);
						AddFile(newItem);
					}

					ids.Add(a.AttachmentId);
				}
			}

			return ids.ToArray();
		}

		/// <summary>
		/// Loops until the selector reports no items, because each pass removes what it cancels and
		/// items may be added while it runs.
		/// </summary>
		public void CancelUpload()
		{
			while (true)
			{
				object[] items = Skin.ItemsSelector.GetItems();
				if (items.Length == 0)
					break;

				foreach (object item in items)
					CancelUpload(item);
			}
		}

		/// <summary>
		/// Unlike the private FileItem overload, this removes the row from the selector immediately
		/// instead of waiting for the service callback.
		/// </summary>
		public void CancelUpload(object item)
		{
			CancelUpload(((FileItem)item).ElementId);
			Skin.ItemsSelector.RemoveItem(item);
		}

		/// <summary>
		/// Runs only while the surface control is alive and a skin exists; falls back to the
		/// current settings when the sender is not a SharedSettings. A failure while reapplying
		/// resources is traced, not thrown.
		/// </summary>
		void SharedSettings_CultureChanged(object sender, EventArgs e)
		{
			var surface = this._surface.Target as Control;
			if (surface != null && !surface.IsDisposed && this.Skin != null)
			{
				var s = sender as SharedSettings ?? MigrationUtils.Instance.CurrentSettings;
				this.UpdateSecurityModeSelectorItems(s);

				try
				{
					this.Skin.ReapplyUiResources();
				}
				catch (Exception ex)
				{
					Utils.TraceError(ex.ToString());
				}
			}
		}

		public IProgressControlSkin Skin
		{
			get { return _skin; }
		}

		/// <summary>
		/// Releases only the culture subscription made in HookEvents; the skin events stay attached
		/// to the skin.
		/// </summary>
		public void Dispose()
		{
			MigrationUtils.Instance.CultureChanged -= SharedSettings_CultureChanged;
		}

		/// <summary>
		/// Must run on the UI thread (see ExecuteAddFile). It registers the item, refreshes the
		/// total size label and starts uploading at once unless the control has DelayedUpload set.
		/// </summary>
		FileItem AddFile(FileSystemInfo fi, bool isTemp, bool isZip, bool uniqueFolder)
		{
			FileItem fi2 = new FileItem(fi);
			if (uniqueFolder)
				fi2.UniqueFolder = true;
			fi2.TempFile = isTemp;
			fi2.IsDirectZip = isZip;
			AddFile(fi2);

			var control = this._surface.Target as ProgressControl;

			this.UpdateProgressDialog();

			if (!control.DelayedUpload)
				control.StartUpload();

			return fi2;
		}

		/// <summary>
		/// The send box is enabled only while at least one row is selected, and the same answer is
		/// returned.
		/// </summary>
		public Boolean CanSend()
		{
			var selectedItems = Skin.ItemsSelector.GetSelectedItems();
			var canSend = selectedItems.Length != 0;

			if (this.Skin.SendBox != null) 
				Skin.SendBox.SetEnabled(canSend);
			return canSend;
		}

		/// <summary>
		/// Only rows whose ElementId is still in allItems are painted. The bar width is the
		/// uploaded fraction of the row: with a width of 200, BytesTotal 1000 and 250 bytes
		/// uploaded, the bar is 50 pixels wide.
		/// </summary>
		void ItemsSelector_ItemCustomDraw(object sender, ItemDrawEventArgs e)
		{
			FileItem item = e.Item as FileItem;
			if (item != null && allItems.ContainsKey(item.ElementId))
			{
				if ((e.Phases & DrawPhase.BeforeDrawFocus) == DrawPhase.BeforeDrawFocus)
					e.Graphics.DrawRectangle(Pens.Blue, e.Bounds);

				if ((e.Phases & DrawPhase.BeforeDrawBackground) == DrawPhase.BeforeDrawBackground)
				{
					Brush br;

					long num=item.BytesUploaded;
					// The values just drawn are recorded on the item, so a later pass can compare
					// against them.
					item.LastBytesUploaded=num;
					// A non-empty error message overrides the item's own State.
					if (!String.IsNullOrEmpty(item.ErrorMessage))
						item.LastState = UploadingState.Error;
					else
						item.LastState=item.State;

					switch (item.LastState)
					{
						case UploadingState.Uploaded:
							if (UploadQueueLogic.NeedUpdateInfo(this.Settings) && !item.UploadStatus.IsFinalized)
								br = Brushes.YellowGreen;
							else if (item.UploadFinished.HasValue && (num <= 0l) && (item.BytesTotal > 0l))
								br = Brushes.LightSeaGreen;
							else
								br = Brushes.LightGreen;
							// A finished item is drawn at full width, whatever BytesUploaded now
							// holds.
							num=item.BytesTotal;
							break;
						case UploadingState.Pending:
							br = Brushes.CornflowerBlue;
							break;
						case UploadingState.Error:
							br = Brushes.Red;
							break;
						default:
							br = Brushes.Aqua;
							break;
					}

					// A row with unknown or zero size, or one in error, is filled completely, so
					// it never divides by zero.
					int width = (int)(e.Bounds.Width * (item.BytesTotal <= 0 || item.IsError ? 1 : (double)num / item.BytesTotal));
					e.Graphics.FillRectangle(br, new Rectangle(e.Bounds.Left, e.Bounds.Top, width, e.Bounds.Height));
				}

				e.Handled = true;
			}
		}

		/// <summary>
		/// Needs _skin to be set; CreateSkin assigns it just before calling this.
		/// </summary>
		void HookEvents()
		{
			MigrationUtils.Instance.CultureChanged += SharedSettings_CultureChanged;

			if (this.Skin.ItemsSelector != null)
			{
				this.Skin.ItemsSelector.EnableCustomDraw = true;
				this.Skin.ItemsSelector.ItemCustomDraw += new EventHandler<ItemDrawEventArgs>(ItemsSelector_ItemCustomDraw);
			}

			this.Skin.DoOpen += new EventHandler(this.DoOpen_Action);
			this.Skin.DoDelete += new EventHandler(this.DoDelete_Action);
		}

		/// <summary>
		/// Returns null if a skin already exists or if setup fails; failures are traced rather than
		/// thrown.
		/// </summary>
		public Control CreateSkin(Control surface)
		{
			if (this.Skin != null)
				return null;

			try
			{
				_surface = new WeakReference(surface);

				try
				{
					FormUtils.Install();
					MigrationUtils.Instance.CurrentSettings.GetType();
				}
				catch
				{
				}

				// The surface's existing children are hidden and shrunk to 1x1 so the new docked
				// skin covers the whole area.
				foreach (Control control1 in surface.Controls)
				{
					control1.Visible = false;
					control1.Dock = DockStyle.None;
					control1.Size = new Size(1, 1);
				}

				Control control;

				control = null;
				try
				{
					// The skin type can be chosen in settings by its type name; if it cannot be
					// loaded or created, the built-in ProgressControlSkin is used.
					if (!String.IsNullOrEmpty(Properties.Settings.Default.ProgressControlSkinType))
					{
						Type type = Type.GetType(Properties.Settings.Default.ProgressControlSkinType, false);

						if (type != null)
							control = (Control)Activator.CreateInstance(type);
						else
							Trace.TraceError("Unable to get handle of type {0}", Properties.Settings.Default.ProgressControlSkinType);
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError(ex.ToString());
				}

				if (control == null)
					control = new ProgressControlSkin();

				// If wiring fails, the new control is disposed and the exception is rethrown to
				// the outer handler, which traces it and returns null.
				try
				{
					control.Dock = DockStyle.Fill;
					_skin = (IProgressControlSkin)control;

					HookEvents();

					surface.BackColor = SystemColors.Window;

					// Runs after _surface is set, because UpdateSkin reads Parent from it; the
					// skin is added to the surface only after that.
					this.UpdateSkin();

					surface.Controls.Add(control);

					return control;
				}
				catch
				{
					control.Dispose();
					throw;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
				return null;
			}
		}

		public bool AutoUploadAllFiles { get; set; }

		/// <summary>
		/// A second item with the same non-empty FullFileName is ignored. The selector row is added
		/// outside the lock, and the dictionary entry is then written under it, replacing any entry
		/// with the same ElementId.
		/// </summary>
		public void AddFile(FileItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			lock (_allItemsLock)
			{
				// Test for duplicates
				foreach (FileItem fi in allItems.Values)
				{
					if (!String.IsNullOrEmpty(fi.FullFileName) && String.Equals(fi.FullFileName, item.FullFileName))
						return;
				}
			}

			Skin.ItemsSelector.AddItem(item.ToString(), item.SpecialTooltip, item, item.CreateImage);

			bool old;

			lock (_allItemsLock)
			{
				old = false;
				allItems[item.ElementId] = item;
				// old ends up true when any stored item is a plain file, that is, neither a resend
				// nor a dynamic zip.
				foreach (FileItem i in allItems.Values)
				{
					if (!i.IsResending && !i.IsDynamicZip)
					{
						old = true;
						break;
					}
				}
			};

			// Adding a plain file resets both progress bars and shows the panel.
			if (!item.IsResending && !item.IsDynamicZip)
			{
				if (Skin.ProgressTotal != null)
					this.Skin.ProgressTotal.SetProgress(0, null);

				if (Skin.ProgressCurrent != null)
					this.Skin.ProgressCurrent.SetProgress(0, null);

				Skin.ProgressPanelVisible = true;
			}


			// If only resend or dynamic-zip items are present, the panel stays hidden.
			if (!old)
				Skin.ProgressPanelVisible = false;
		}

		public FileItem AddFileFromUniqueFolder(FileInfo fi)
		{
			return ExecuteAddFile(fi, true, false, true);
		}

		public FileItem AddFile(FileSystemInfo fi, bool isTemp)
		{
			return ExecuteAddFile(fi, isTemp, fi is DirectoryInfo, false);
		}

		/// <summary>
		/// On the context thread the add runs directly. Otherwise the delegate goes to
		/// FormUtils.SendToUiThread, and result holds whatever the delegate assigned by the time
		/// that call returns.
		/// </summary>
		FileItem ExecuteAddFile(FileSystemInfo fi, bool isTemp, bool isZip, bool isUniqueFolder)
		{
			FileItem result = null;

			SendOrPostCallback cb;

			cb = delegate(object state)
			{
				result = this.AddFile(fi, isTemp, isZip, isUniqueFolder);
			};

			if (Thread.CurrentThread == this.contextThread)
				cb(null);
			else
				FormUtils.SendToUiThread(cb, null);

			return result;
		}
		/// <summary>
		/// A cancelled item has its State set to Error by UpdateAsCancelUpload and is left out
		/// here; an item in Error is listed only when IsError is true.
		/// </summary>
		public IEnumerable<FileItem> Files
		{
			get
			{
				foreach (FileItem i in allItems.Values)
				{
					if (i.State != UploadingState.Error || i.IsError)
						yield return i;
				}
			}
		}

		/// <summary>
		/// Temp files are checked on the UI thread first, and a missing one stops the action. More
		/// than one file needs confirmation. The files are then opened through the shell on a
		/// background task, and the first failure is shown and skips the remaining files.
		/// </summary>
		void DoOpen_Action(object sender, EventArgs e)
		{
			try
			{
				var sel = this.Skin.ItemsSelector.GetSelectedItems();

				var items = new List<FileItem>();

				foreach (var item in sel)
				{
					var sel1 = item as FileItem;
					if (sel1 != null)
					{
						if (sel1.TempFile && !File.Exists(sel1.FullFileName))
						{
							FormUtils.ShowEx(Utils.Format(Messages.CannotOpenTempFile, sel1.Alias));
							return;
						}

						items.Add(sel1);
					}
				}

				if (items.Count > 1)
					if (!FormUtils.ShowOkCancel(Parent, Utils.Format(Messages.OpenMultipleFiles, items.Count), true))
						return;

				Task.Factory.StartNew(
					() => 
					{
						foreach (FileItem item in items)
						{
							try
							{
								if (!File.Exists(item.FullFileName))
								{
									if (item.TempFile)
										throw new InvalidOperationException(Utils.Format(Messages.CannotOpenTempFile, item.Alias));
									else
										throw new FileNotFoundException(Utils.Format(Messages.FileDoesNotExists, item.Alias));
								}

								var psi = new ProcessStartInfo();
								psi.FileName = item.FullFileName;
								psi.UseShellExecute = true;

								using (Process.Start(psi))
								{
								}
							}
							catch (Exception ex)
							{
								FormUtils.ShowEx(ex);
								break;
							}

						}
					}
				);
			}
			catch (Exception ex)
			{
				FormUtils.ShowEx(ex);
			}
		}

		/// <summary>
		/// Asks for confirmation when more than one row is selected. Each row is only deselected
		/// here; it leaves the list when the service callback reaches OnAfterAttachmentDeleted.
		/// </summary>
		void DoDelete_Action(object sender, EventArgs e)
		{
			try
			{
				var pc = this.Parent;
				if (pc == null)
					return;

				var sel = this.Skin.ItemsSelector.GetSelectedItems();

				if (sel.Length > 1)
				{
					if (!FormUtils.ShowOkCancel(pc, Utils.Format(Messages.DeleteMultipleFiles, sel.Length), true))
						return;
				}

				foreach (var item in sel)
					CancelUpload((FileItem)item);
			}
			catch (Exception ex)
			{
				FormUtils.ShowEx(ex);
			}
		}

		private void CancelUpload(FileItem item)
		{
			CancelUpload(item.ElementId);
			if (Skin != null)
				if (this.Skin.ItemsSelector != null)
					this.Skin.ItemsSelector.SetSelected(item, false);
		}

		public static bool IsRibbonInterface
		{
			get { return !Utils.EnvironmentInfo.ModeOutlook2003; }
		}

		/// <summary>
		/// Sums BytesTotal over Files, so cancelled items are excluded. An item whose size throws
		/// IOException is left out of the sum rather than aborting the label update.
		/// </summary>
		public void UpdateProgressDialog()
		{
			long totalLength = 0;

			foreach (FileItem item in Files)
			{
				try
				{
					totalLength += item.BytesTotal;
				}
				catch (IOException)
				{
				}
			}

			Skin.SetProgressTotal(Utils.Format(Messages.LabelTotalFormat, Utils.GetFileSize(totalLength)));
		}

		/// <summary>
		/// Unboxes the key so the Guid overload can be scheduled through ExecuteOnUiThread.
		/// </summary>
		void OnAfterAttachmentDeleted(object key)
		{
			this.OnAfterAttachmentDeleted((Guid)key);
		}

		/// <summary>
		/// Removes the attachment on the service, drops the matching row from the selector, then
		/// drops the dictionary entry. Once no items are left, auto-upload is switched off and the
		/// panel is hidden.
		/// </summary>
		void OnAfterAttachmentDeleted(Guid key)
		{
			try
			{
				lock (allItems)
				{
					if (allItems.ContainsKey(key))
						UpdateAsCancelUpload(allItems[key]);

					List<FileItem> toBeRemoved = new List<FileItem>();
					foreach (FileItem item in Skin.ItemsSelector.GetItems())
					{
						if (item.ElementId == key)
						{
							toBeRemoved.Add(item);
							break;
						}
					}

					foreach (FileItem item in toBeRemoved)
					{
						this.Skin.ItemsSelector.RemoveItem(item);
					}

					allItems.Remove(key);

					if (!allItems.Any())
					{
						var parent = this.Parent;
						if (parent != null)
						{
							parent.UploadStateHandler.AutoUploadAllFiles = false;
							parent.HidePanel();
						}
					}
				}
			}
			catch (Exception ex)
			{
				FormUtils.ShowEx(ex);
			}
		}

		/// <summary>
		/// The service cancel and the UI-side removal run on a background task. If cancelling
		/// throws, the error is shown and the item stays listed, but the total label is still
		/// refreshed.
		/// </summary>
		public void CancelUpload(Guid key)
		{
			try
			{
				Task.Factory.StartNew(
					() =>
					{
						try
						{
							MigrationUtils.Instance.ActOnUploaderService(
								s =>
								{
									s.CancelUpload(new Guid[] { key });
								}
							);

							FormUtils.ExecuteOnUiThread(this.OnAfterAttachmentDeleted, key);
						}
						catch (Exception ex)
						{
							FormUtils.ShowEx(ex);
						}

						FormUtils.ExecuteOnUiThread(this.UpdateProgressDialog);
					}
				);
			}
			catch
			{

			}
		}

		/// <summary>
		/// Server-side removal is requested only for an item that has an AttachmentId and is not a
		/// resend. The id is then cleared and State set to Error, which hides the item from Files.
		/// </summary>
		static void UpdateAsCancelUpload(FileItem item)
		{
			if (!String.IsNullOrEmpty(item.AttachmentId))
			{
				if (!item.IsResending)
				{
					MigrationUtils.Instance.ActOnUploaderService(
						s =>
						{
							s.RemoveAttachments(null, new string[] { item.AttachmentId });
						}
					);
				}

				item.AttachmentId = null;
			}

			item.State = UploadingState.Error;
		}

		private ProgressControl Parent
		{
			get
			{
				if (this._surface != null)
					return this._surface.Target as ProgressControl;
				else
					return null;
			}
		}

		/// <summary>
		/// An explicitly assigned instance wins; assigning null falls back to the current shared
		/// settings.
		/// </summary>
		public SharedSettings Settings
		{
			get { return this._useSettings ?? MigrationUtils.Instance.CurrentSettings; }
			set { this._useSettings = value; }
		}


		/// <summary>
		/// Toggling re-runs UpdateSkin only when the value actually changes.
		/// </summary>
		bool showControls;
		[System.ComponentModel.DefaultValue(false)]
		public bool ShowControls
		{
			get { return this.showControls; }
			set
			{
				if (value != this.showControls)
				{
					this.showControls = value;
					this.UpdateSkin();
				}
			}
		}

		/// <summary>
		/// Does nothing until both the parent control and the skin exist. Layout is suspended for
		/// the whole pass, and firstInit is cleared only at the end.
		/// </summary>
		public void UpdateSkin()
		{
			var c = this.Parent;
			if (c != null)
			{
				if (this.Skin != null)
				{
					c.SuspendLayout();

					var s = this.Settings;

					var upd = new UpdateVisibilityWorker(s);

					this.UpdateSecurityModeSelectorItems(s);

					if (this.Skin.SendBox != null)
						this.Skin.SendBox.SetVisible(!this.Parent.HideSend);

					if (this.Skin.SecurityModeSelector != null)
					{
						this.Skin.SecurityModeSelector.SetVisible(s.AllowChangeSecureOptions);

						// firstInit is true only on the first pass, so defaults are applied once
						// and later refreshes keep the user's choices.
						if (this.firstInit)
							this.secureOptionSelector.SelectOption(s.DefaultSecureOptions);
					}

					if (this.Skin.PrivateMessageBox != null)
					{
						var visible = s.PrivateMessageModeResolved == PrivateMessageMode.Choice;

						this.Skin.PrivateMessageBox.SetVisible(visible);

						if (this.firstInit && visible)
						{
							this.Skin.PrivateMessageBox.Selected = s.ApiDefaultPrivateMessage;
							this.Skin.PrivateMessageBox.SetEnabled(s.ApiCanChangePrivateMessage);
						}
					}

					if (this.Skin.SecureSendBox != null)
						this.Skin.SecureSendBox.SetVisible(this.showControls && this.Parent.ShowSecureSend && upd.GetVisibility(JaldeTroUiCommand.SecureSend));

					if (this.Skin.OptionsBox != null)
						this.Skin.OptionsBox.SetVisible(this.showControls && upd.GetVisibility(JaldeTroUiCommand.Options));

					if (this.Skin.SecureAttachBox != null)
						this.Skin.SecureAttachBox.SetVisible(this.showControls  && upd.GetVisibility(JaldeTroUiCommand.AttachFile));

					if (this.Skin.SecureAttachFolderBox != null)
						this.Skin.SecureAttachFolderBox.SetVisible(this.showControls && upd.GetVisibility(JaldeTroUiCommand.AttachFolder));

					if (this.Skin.ResendFilesBox != null)
						this.Skin.ResendFilesBox.SetVisible(this.showControls && upd.GetVisibility(JaldeTroUiCommand.Resend));

					if (this.Skin.AutoStartSend != null)
					{
						// A pending delayedUpload value on the parent is applied once, then
						// cleared so later refreshes do not overwrite the checkbox.
						if (c.delayedUpload.HasValue)
						{
							this.Skin.AutoStartSend.Selected = c.delayedUpload.Value;
							c.delayedUpload = null;
						}
					}

					if (Skin.ClosePanel != null)
						Skin.ClosePanel.SetVisible(!this.Parent.SessionController.HideClosePanel);

					if (this.Skin.ExpirationDate != null)
					{
						this.Skin.ExpirationDate.MinValue = DateTime.Today;

						if (this.firstInit)
							this.Skin.ExpirationDate.SelectedDate = DateTime.Today.AddDays(s.DefaultDaysExpiration);

						this.Skin.ExpirationDate.SetVisible(s.AllowChangeAttachmentDateExpiration);

						// The maximum date never falls below the chosen date. With
						// MaxDateExpiration 30 and a selected date 45 days ahead, the maximum
						// becomes that selected date.
						if (s.MaxDateExpiration.HasValue)
						{
							var max = DateTime.Today.AddDays(s.MaxDateExpiration.Value);

							if (max < this.Skin.ExpirationDate.SelectedDate)
								max = this.Skin.ExpirationDate.SelectedDate;

							this.Skin.ExpirationDate.MaxValue = max;
						}
					}

					if (this.Skin.ExpirationCount != null)
					{
						this.Skin.ExpirationCount.SetVisible(!s.DisableSetDownloadCount);
						// Reset to 0 on every pass, and raised to 1 only when a positive maximum
						// exists and a download count is required.
						this.Skin.ExpirationCount.MinValue = 0;

						if (s.MaxExpirationDownloadCount > 0)
						{
							// The server doesn't accept count=0 if RequireExpirationDownload=yes, so the min value is set to 1 when required

							this.Skin.ExpirationCount.MaxValue = s.MaxExpirationDownloadCount;
							if (s.RequireExpirationDownload)
								this.Skin.ExpirationCount.MinValue = 1;
						}

						if (this.firstInit)
							try
							{
								var val = s.DefaultExpirationDownloadCountResolved;

								// A resolved default of 0 or less clears the field, unless a count
								// is required, in which case the field is left as it is.
								if (val > 0)
									this.Skin.ExpirationCount.Value = val;
								else if (!s.RequireExpirationDownload)
								{
									Utils.TraceVerbose("Removing ExpirationCount because RequireExpirationDownload policy is set to false");
									this.Skin.ExpirationCount.Value = null;
								}
							}
							catch
							{
							}

					}

					c.ResumeLayout();

					firstInit = false;
				}
			}
		}

		/// <summary>
		/// Adds into the caller's ref totals without resetting them, so the caller must start them
		/// at zero. With no id given, the first item in Uploading state is chosen; value1 is its
		/// percentage, so 300 of 1200 bytes gives 25, capped at 100.
		/// </summary>
		public void GetTotalInfo(ref Guid? id, ref long totalLength, ref long totalUploaded, ref int value1)
		{
			lock (this._allItemsLock)
			{
				foreach (var item in this.Files)
				{
					if (item.State == UploadingState.Uploading && !id.HasValue ||
					   (id.HasValue && id.Value == item.ElementId))
					{
						id = item.ElementId;
						value1 = item.BytesUploaded > 0 && item.BytesTotal > 0 ? Math.Min((int)((item.BytesUploaded * 100) / item.BytesTotal), 100) : 0;
					}

					totalLength += item.BytesTotal;
					totalUploaded += item.BytesUploaded;
				}
			}
		}
	}
}
