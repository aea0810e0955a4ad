/*
 * Is the agent's main window, minimized and hidden at start, with a tray icon and menu, hosting
 * the queue view control. It applies localized text again whenever the culture changes. A single
 * dropped file that exists is uploaded at once; other drops open the drop-configuration dialog,
 * with zipping forced on when a folder is included. Closing the form exits the application, and
 * since NotificationForm hides on user close, that happens only for shutdown-type reasons.
 */
namespace SelveNor
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	public partial class frmViewQueue : NotificationForm
	{
		readonly ViewQueue innerControl;

		public frmViewQueue()
		{
			this.InitializeComponent();
			FormUtils.FixDpi(this);

			this.innerControl = new ViewQueue();
			this.innerControl.Dock = DockStyle.Fill;
			this.Controls.Add(this.innerControl);

			// Sized to the inner control before FirstInit records the size, so the first show
			// restores this size.
			this.Size = innerControl.Size;

			this.Icon = this.notifyIcon.Icon;

			// Called here so the later OnHandleCreated call does nothing.
			this.FirstInit();

			try
			{
				this.ApplyResources();
			}
			catch
			{ }

			// hide
			if ( MigrationUtils.Instance.CurrentSettings.GetBoolPolicySetting("HideAgentSysTrayIcon").GetValueOrDefault(false) )
			{
				// A missing HideAgentSysTrayIcon policy value counts as false.
				this.notifyIcon.Visible = false;
			}

			MigrationUtils.Instance.CultureChanged += this.SharedSettings_CultureChanged;
		}

		private void SharedSettings_CultureChanged(object sender, EventArgs e)
		{
			// Runs through FormUtils.ExecuteOnUiThread, since the handler runs on whatever thread
			// raises CultureChanged.
			FormUtils.ExecuteOnUiThread(this, this.ApplyResources);
		}

		private void ApplyResources()
		{
			using ( SelveNor.WinUI.ControlLocalizationHelper loc = AgentUtils.Localize(this) )
			{
				SelveNor.WinUI.Localization.ILocalization res = loc.ControlLocalization;

				this.Text = loc.AssemblyLocalization.GetString("AppCaption");

				res.ApplyResources(this, "$this");

				// Read after the "$this" resources apply, so the tray icon and menu get the final
				// caption.
				string text = this.Text;

				this.notifyIcon.Text = text;
				this.contextMenuStrip.Text = text;
				this.notifyIcon.Icon = this.Icon;

				res.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
				res.ApplyResources(this.tsShow, "tsShow");
				res.ApplyResources(this.tsConfigure, "tsConfigure");
				res.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
				res.ApplyResources(this.tsExit, "tsExit");
				res.ApplyResources(this.notifyIcon, "notifyIcon");
				res.ApplyResources(this.btnClose, "btnClose");

				if ( MigrationUtils.Instance.SettingsProvider.CurrentSettings.HideButtonOptions )
				{
					// The Configure item is only ever hidden here, never shown again.
					this.tsConfigure.Visible = false;
				}
			}

			this.innerControl.ApplyResources();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			// Unsubscribing keeps the shared culture event from calling into a closed form before
			// the application exits.
			MigrationUtils.Instance.CultureChanged -= this.SharedSettings_CultureChanged;
			Application.Exit();
		}

		private void tsShow_Click(object sender, EventArgs e)
		{
			this.Show();
		}

		private void tsConfigure_Click(object sender, EventArgs e)
		{
			MigrationUtils.Instance.UiHelper.ShowConfig(MigrationUtils.Instance.SettingsProvider, false, false, false);
		}

		private void tsExit_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.Show();
		}

		private void frmViewQueue_DragOver(object sender, DragEventArgs e)
		{
			GetDroppedFiles(e);
		}

		private void frmViewQueue_DragEnter(object sender, DragEventArgs e)
		{
			GetDroppedFiles(e);
		}

		private void frmViewQueue_DragDrop(object sender, DragEventArgs e)
		{
			string[] files = GetDroppedFiles(e);

			if ( files != null )
			{
				// Example: one existing file is uploaded directly; a single folder, or a single
				// path that throws, falls through to the default case.
				switch ( files.Length )
				{
				case 0:
					break;
				case 1:
					try
					{
						if ( File.Exists(files[0]) )
						{
							UploadAttachments(files, this.innerControl.CreateSessionInfo());
							break;
						}
					}
					catch
					{ }
					goto default;
				default:
					SelveNor.WCF.SessionInfo sessionInfo = this.innerControl.CreateSessionInfo();

					// Zipping is forced only when the session does not already ask for it, and any
					// dropped folder forces it.
					if ( !(sessionInfo.ZipFiles ?? false) )
					{
						try
						{
							foreach ( string s in files )
							{
								if ( Directory.Exists(s) )
								{
									sessionInfo.ZipFiles = true;
									break;
								}
							}
						}
						catch
						{ }
					}

					frmConfigureDrop configureDropForm = frmConfigureDrop.Create(files, sessionInfo);

					// When Create returns null, nothing is shown.
					if (configureDropForm != null )
					{
						FormUtils.SetBottomRightLocation(configureDropForm);
						configureDropForm.Show(this);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Expands each folder to its top-level files only and drops paths that no longer exist.
		/// Example: folder A holding x.txt and sub\y.txt plus file b.txt gives x.txt and b.txt.
		/// </summary>
		private static SelveNor.WCF.FileSourceInfo[] ConvertFiles(string[] files)
		{
			System.Collections.Generic.List<SelveNor.WCF.FileSourceInfo> filteredFiles;
			filteredFiles = new System.Collections.Generic.List<SelveNor.WCF.FileSourceInfo>();

			// Repack "files" to contain only files, no directories
			foreach ( string file in files )
			{
				if ( Directory.Exists(file) )
				{
					foreach ( string f in Directory.GetFiles(file) )
					{
						filteredFiles.Add(new SelveNor.WCF.FileSourceInfo(f));
					}
				}
				else if ( File.Exists(file) )
				{
					filteredFiles.Add(new SelveNor.WCF.FileSourceInfo(file));
				}
			}

			return filteredFiles.ToArray();
		}

		public static void UploadAttachments(string[] files, SelveNor.WCF.SessionInfo sessionInfo)
		{
			// Uses the service Main assigned before the message loop ran.
			Program.UploaderService.UploadAttachments(sessionInfo, ConvertFiles(files), null);
		}

		static string[] GetDroppedFiles(DragEventArgs e)
		{
			// DragEnter and DragOver call this only to set Effect; DragDrop also uses the array.
			string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

			if ( files != null && files.Length > 0 )
			{
				// Copy is masked by AllowedEffect, so a source that forbids copying gets no
				// effect.
				e.Effect = DragDropEffects.Copy & e.AllowedEffect;
			}
			else
			{
				e.Effect = DragDropEffects.None;
				files = null;
			}

			return files;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			// Close counts as a user close, so NotificationForm hides the form instead of closing
			// it.
			this.Close();
		}
	}
}
