/*
 * Connects Outlook to the add-in's progress windows and ribbon controls. The constructor reads
 * policy settings that can disable Outlook events or remove the task pane. Ribbon button handlers
 * get a progress window for the current window and pass the selected files or commands to the
 * shared OutlookProcessor. To find that window, the lookup checks the API key, reads the item id
 * from an item container, then tries the registered windows, then the task pane of a known window
 * handle, and finally creates an external host form, registering whatever it finds. ApplyResources
 * pushes branding and captions into every ribbon control, on the UI thread once initialization has
 * finished.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using AddinExpress.MSO;
using AddinExpress.OL;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using SelveNor.Settings;
using SelveNor.WCF;
using System.Reflection;
using SelveNor.Settings.ValueProviders;
using SelveNor.ItemContainers;
using SelveNor.WinUI;
using SelveNor.Collections;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace SelveNor
{
	[ComVisible(true)]
	[Guid("BD7ACC3F-36A6-4587-B48C-6A0E3655A65A")]
	[ProgId("VeltaRel_Admin.AddinModule")]
	public sealed partial class AddinModule : AddinExpress.MSO.ADXAddinModule, IFormPresenter, IAddinHost
	{
		UploaderDaemonStartup uploaderDaemonStartup;


		/// <summary>
		/// Progress windows keyed by item id; Pick looks one up and Register adds one, so a later
		/// lookup for the same item reuses the window instead of searching the task pane again.
		/// </summary>
		readonly ItemIdCollection<IProgressWindowInspector> progressWindows = new ItemIdCollection<IProgressWindowInspector>();
		/// <summary>
		/// Handles of windows already seen; the task pane is searched for a COM window only when
		/// that window's handle is in this queue, otherwise the lookup logs it as unregistered.
		/// </summary>
		Queue<long> lastWindowsProcessed = new Queue<long>();
		OutlookProcessor processor;
		readonly Dictionary<string, byte[]> customPictures = new Dictionary<string, byte[]>();
		/// <summary>
		/// Set when Online mode is first seen, so the Online-mode trace is written once per
		/// instance rather than on every policy override.
		/// </summary>
		private bool warnedAboutExchangeOnlineMode = false;
		private OutlookProcessingLogic processingLogic;

		Dictionary<IntPtr, WindowHookTarget> inspectorsHooked = new Dictionary<IntPtr, WindowHookTarget>();
		List<InlineItemContainerInfo> inlineResponses = new List<InlineItemContainerInfo>();
		AddinLogic hookLogic;
		internal FileSelector logicProcessor;
		SelveNor.Settings.SettingsProviderFile settingsProviderFile;
		private System.ComponentModel.IContainer components;
		static RunningStateEnum _runningState;
		bool _ribbonLoaded;
		private bool taskPaneCreated;
		readonly HashSet<string> reportedErrors = new HashSet<string>();

		static Regex replaceKnownDedupVerbsRegex;

		bool applyResourcesAfterRibbonLoad;

		private bool confirmedAutoUpload;
		const int msoFileDialogOpen = 1;

		/// <summary>
		/// Policy values come from the shared registry root; any failure while reading them is
		/// swallowed so the module is still built with events and task pane left as the designer
		/// set them.
		/// </summary>
		public AddinModule()
		{
			// This call is required by the Win Form/Component Designer.
			InitializeComponent();

			try
			{
				var rootInstance = SelveNor.Settings.ValueProviders.SharedSettingsRegistryValueProvider.RootInstance;
				// Only an explicit true value disables the Outlook events component; any other
				// result leaves it enabled.
				if (SettingsHelper.GetBoolPolicySetting(rootInstance, "DisableOutlookEvents") == true)
				{
					this.adxOutlookEvents.Enabled = false;
				}
				if (SettingsHelper.GetBoolPolicySetting(rootInstance, "NoTaskPane") == true)
					DestroyTaskPane();
			}
			catch
			{
			}

			try
			{
				// Kept in its own try block so a failure here does not depend on, or undo, the
				// policy handling above.
				RegisterForAllUsers = true;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Each read builds a new options object whose expiry is today's date (DateTime.Today) and
		/// whose secure option comes from the current settings.
		/// </summary>
		[ComVisible(false)]
		public SelveNor.WCF.UploadOptions UploadOptions
		{
			get
			{
				return new SelveNor.WCF.UploadOptions
				{
					ExpiresAt = DateTime.Today,
					SecureOptions = MigrationUtils.Instance.CurrentSettings.GetDefaultSecureOption()
				};
			}
		}

		[ComVisible(false)]
		public bool PrivateMessageBoxVisible
		{
			// Reports that no private message box is shown for this host.
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Removes the pane from TaskPanes before disposing it, then clears the field so the null
		/// checks in the progress window lookup and resource code skip it; a second call returns at
		/// once.
		/// </summary>
		void DestroyTaskPane()
		{
			var adxTaskPane = this.adxTaskPane;
			if (adxTaskPane == null)
				return;
			this.TaskPanes.Remove(adxTaskPane);
			adxTaskPane.Dispose();
			this.adxTaskPane = null;
		}

		/// <summary>
		/// Does nothing for this host.
		/// </summary>
		void IFormPresenter.OnSettingsUpdate(SharedSettings settings)
		{
		}

		private void adxCommandBarButton2_Click(object sender)
		{
			// Attach-folder handler: a null window (for example when no API key is set) skips
			// everything, and the panel is shown only after at least one path was picked.
			var progressWindow = ForceGetProgressWindowByInspector(GetProgressWindowMode.CreateAllowExternal);
			if (progressWindow != null)
			{
				var files = this.processor.SelectFolderPath(this.ActiveWindow);
				if (files != null && files.Length > 0)
				{
					this.processor.ShowPanel(progressWindow);
					this.processor.AttachFiles(AttachFilesMode.SecureAttachFolder, progressWindow, files);
				}
			}
		}

		private void adxCommandBarButton1_Click(object sender)
		{
			// Browse to select some files to mail them (attach as link)
			var progressWindow = ForceGetProgressWindowByInspector(GetProgressWindowMode.CreateAllowExternal);
			// A null result, or a dialog closed with no files, leaves the panel hidden and
			// attaches nothing.
			if (progressWindow != null)
			{
				var files = this.processor.SelectFiles(this.ActiveWindow);
				if (files != null && files.Length > 0)
				{
					this.processor.ShowPanel(progressWindow);
					this.processor.AttachFiles(AttachFilesMode.SecureAttach, progressWindow, files);
				}
			}
		}

		private void adxCommandBarButton3_Click(object sender)
		{
			// Resend needs no selection, so the panel is shown and the resend starts as soon as a
			// window is available.
			var progressWindow = ForceGetProgressWindowByInspector(GetProgressWindowMode.CreateAllowExternal);
			if (progressWindow != null)
			{
				this.processor.ShowPanel(progressWindow);
				this.processor.SecureResend(progressWindow);
			}
		}

		/// <summary>
		/// Static handler that acts only in the Initialized state and moves the screen-tip update
		/// onto the UI thread; exceptions are swallowed so a settings change cannot fail the
		/// caller.
		/// </summary>
		private static void OnSettingsUpdated(object sender, EventArgs e)
		{
			try
			{
				if (RunningState == RunningStateEnum.Initialized)
				{
					var instance = CurrentInstance as AddinModule;
					if (instance != null)
						FormUtils.ExecuteOnUiThreadWithDirectOption(instance.UpdateRibbonMaxMbSize);
				}
			}
			catch
			{
			}
		}

		private void UpdateRibbonMaxMbSize(object o)
		{
			try
			{
				// The cast to object lets both branches share a type; for example a MaxMbSize of
				// 25 shows 25, while 0 or a negative value shows Messages.Unlimited.
				this.btnSecureAttach.ScreenTip = Utils.Format(Messages.SecureAttachSize, MigrationUtils.Instance.CurrentSettings.MaxMbSize > 0 ? (object)MigrationUtils.Instance.CurrentSettings.MaxMbSize : Messages.Unlimited);
			}
			catch
			{
			}
		}

		internal OutlookProcessor Processor
		{
			get
			{
				return processor;
			}
		}

		/// <summary>
		/// Explicit interface member that returns the same processor field as the internal
		/// property.
		/// </summary>
		OutlookProcessor IAddinHost.Processor
		{
			get
			{
				return processor;
			}
		}


		/// <summary>
		/// Gets/sets the choice the user made the first time the ribbon button is pressed
		/// </summary>
		/// <remarks>
		/// need to persist this or the user will be forced to make a choice again after Outlook restarts
		/// </remarks>
		static RibbonCommandAction DefaultRibbonAction
		{
			get
			{
				// A null override, or a value that matches no case below, gives Unknown;
				// ShowOptions maps to ShowSetup and SecureMessage maps to PrivateMessage.
				var c = SelveNor.MigrationUtils.Instance.SettingsProvider.CurrentSettings.OverrideDefaultRibbonCommand;
				if (c != null)
					switch (c)
					{
						case JaldeTroRibbonCommand.AttachAll:
							return RibbonCommandAction.AttachAll;
						case JaldeTroRibbonCommand.AttachFile:
							return RibbonCommandAction.AttachFile;
						case JaldeTroRibbonCommand.AttachFolder:
							return RibbonCommandAction.AttachFolder;
						case JaldeTroRibbonCommand.InsertFileRequest:
							return RibbonCommandAction.InsertFileRequest;
						case JaldeTroRibbonCommand.ShowOptions:
							return RibbonCommandAction.ShowSetup;
						case JaldeTroRibbonCommand.Resend:
							return RibbonCommandAction.Resend;
						case JaldeTroRibbonCommand.SecureMessage:
							return RibbonCommandAction.PrivateMessage;
					}
				return RibbonCommandAction.Unknown;
			}
		}

		/// <summary>
		/// Returns the sub-button that a split button runs by default, or null when its first
		/// control is not a menu.
		/// </summary>
		static ADXRibbonButton PickActionButton(ADXRibbonSplitButton button)
		{
			if (button.Controls.Count > 0)
			{
				var menu = button.Controls[0].AsRibbonMenu;
				if (menu != null)
				{
					ADXRibbonButton firstButton = null;
					// Looks up default info by the split button's id; when that id is missing but
					// exactly one entry exists, that entry is used instead.
					var buttonInfo = defaultRibbonButtons.ContainsKey(button.Id) ? defaultRibbonButtons[button.Id] : null;
					if (buttonInfo == null && defaultRibbonButtons.Count == 1)
						buttonInfo = defaultRibbonButtons.First().Value;

					var defaultPrefix = buttonInfo == null
						? null
						: buttonInfo.Item1;
					var defaultAction = DefaultRibbonAction;
					// With no override set, the action is derived from the default prefix, so the
					// loop below can match buttons by action.
					if (defaultAction == RibbonCommandAction.Unknown && !string.IsNullOrEmpty(defaultPrefix))
					{
						defaultAction = GetRibbonAction(defaultPrefix);
					}

					// When the action is still Unknown, a blank prefix returns the first
					// sub-button regardless of visibility, and otherwise only the button whose Id
					// equals the prefix matches. When an action is known, each button's id is
					// mapped to an action and compared; for example, an AttachFolder default picks
					// the folder button even when an AttachFile button comes first.
					for (int i = 0; i < menu.Controls.Count; i++)
					{
						var subButton = menu.Controls[i].AsRibbonButton;
						if (subButton != null)
						{
							// Known command
							if (defaultAction == RibbonCommandAction.Unknown)
							{
								if (string.IsNullOrWhiteSpace(defaultPrefix)
									                || subButton.Id == defaultPrefix)
								{
									return subButton;
								}
							}
							else
							{
								var subAction = GetRibbonAction(GetRibbonId(subButton.Id));
								if (subAction == defaultAction)
								{
									return subButton;
								}
							}

							if (firstButton == null && subButton.Visible)
							{
								firstButton = subButton;
							}
						}
					}

					// Fallback when nothing matched: the first visible sub-button, or null if none
					// is visible.
					return firstButton;
				}
			}
			return null;
		}

		/// <summary>
		/// Queue added outside the UI thread, e.g.:
		/// NewInspectorCommon() => OutlookItemContainerInspector.TryExtractItemData() => ItemNeedsHooking()
		/// </summary>
		private BlockingCollection<Action> updateUiActions = new BlockingCollection<Action>();

		void RaiseConfigurationCommand()
		{
			// Fetches the handler from the component's Events list; with no subscriber nothing is
			// raised.
			var h = (EventHandler)this.Events[ConfigurationCommandEventKey];
			if (h != null)
				h(this, EventArgs.Empty);
		}

		/// <summary>
		/// Get the progress window relative to an Outlook Inspector or Explorer instance
		/// </summary>
		internal IProgressWindowInspector ForceGetProgressWindowByInspector(GetProgressWindowMode allowExternal)
		{
			// Passes null as the inspector, leaving the choice of window to the item container.
			return ForceGetProgressWindowByInspector(null, allowExternal);
		}

		internal IProgressWindowInspector ForceGetProgressWindowByInspector(object inspector, GetProgressWindowMode allowExternal)
		{
			object item;
			// The current item is discarded here, and releaseCurrentItem is true.
			return this.ForceGetProgressWindow(inspector, out item, true, allowExternal);
		}

		internal IProgressWindowInspector ForceGetProgressWindow(object inspector, out object currentItem, bool releaseCurrentItem, GetProgressWindowMode allowExternal)
		{
			// Without a resolved API key no container is created, and both the window and the item
			// come back null.
			if (string.IsNullOrEmpty(this.settingsProviderFile.CurrentSettings.ResolvedApiKey))
			{
				currentItem = null;
				return null;
			}

			using (var itemContainer = new SelveNor.ItemContainers.OutlookItemContainerInspector(this, inspector, releaseCurrentItem))
			{
				// External item ids are requested for every mode except NoCreate and
				// CreateRegisterOnly.
				var id = itemContainer.GetCurrentItemId(allowExternal != GetProgressWindowMode.NoCreate && allowExternal != GetProgressWindowMode.CreateRegisterOnly, null);
				currentItem = itemContainer.CurrentItem;
				return ForceGetProgressWindowByItemId(id, itemContainer, allowExternal);
			}
		}

		/// <summary>
		/// An empty item id returns null. Otherwise the lookup tries the registered window, then
		/// the task pane control for a known window handle, then (only in CreateAllowExternal mode)
		/// a new external host form. Whatever is found for the first time is registered under the
		/// item id.
		/// </summary>
		internal IProgressWindowInspector ForceGetProgressWindowByItemId(ItemId itemId, SelveNor.ItemContainers.OutlookItemContainerBase itemContainer, GetProgressWindowMode allowExternal)
		{
			if (!itemId.IsEmpty)
			{
				var found = progressWindows.Pick(itemId);

				if (found == null)
				{
					var adxTaskPane = this.adxTaskPane;
					object comWindowIfInLastWindowsProcessed = null;
					// The inspector window is preferred and the COM window is the fallback, so the
					// handle check and the task pane index use the same object.
					object comWindow = itemContainer.InspectorWindow ?? itemContainer.ComWindow;
					var windowHandle = GetHandleForObject(comWindow);
					if (this.lastWindowsProcessed.Contains(windowHandle))
					{
						comWindowIfInLastWindowsProcessed = comWindow;
					}
					else
						Trace.WriteLine(
							Utils.Format("Unregistered Inspector handle: 0x{0:X}",
								windowHandle));
					if (comWindowIfInLastWindowsProcessed != null && adxTaskPane != null)
					{
						var taskPane = adxTaskPane[comWindowIfInLastWindowsProcessed];
						if (taskPane != null && taskPane.Control != null)
						{
							var cInspector = taskPane.Control as IContainsProgressWindowInspector;
							// A control that contains an inspector is asked for one, creating it
							// unless the mode is NoCreate; otherwise the control itself is cast to
							// a progress window.
							var paneProgressWindow = (IProgressWindowInspector)
									(cInspector != null
										? cInspector.GetInspector(allowExternal != GetProgressWindowMode.NoCreate)
										: taskPane.Control as IProgressWindowInspector);
							// A disposed progress window is treated as not found, so a fresh one
							// can be created below.
							if (paneProgressWindow != null && paneProgressWindow.IsDisposed) paneProgressWindow = null;
							if (paneProgressWindow != null)
							{
								Trace.TraceInformation("Found Instance {0}/ProgressWindow {1} by ComWindow {2:X}",
									taskPane.GetHashCode(),
									taskPane.Control == null ? 0 : taskPane.Control.GetHashCode(),
									GetHandleForObject(itemContainer.ComWindow));
								found = paneProgressWindow;
							}
							else
							{
								Trace.TraceInformation("NOT Found ProgressWindow by Inspector {0:X}",
									GetHandleForObject(itemContainer.ComWindow));

								// Diagnostic tracing only: it logs the control's project
								// interfaces so a failed cast can be diagnosed.
								if (allowExternal == GetProgressWindowMode.CreateAllowExternal)
								{
									if (cInspector == null)
									{
										Trace.TraceInformation("cInspector is null, but control type is " + taskPane.Control.GetType().FullName);
										foreach (var i in taskPane.Control.GetType().GetInterfaces())
										{
											if (i.FullName.StartsWith("SelveNor", StringComparison.OrdinalIgnoreCase))
											{
												Trace.WriteLine(i.FullName + " " + i.AssemblyQualifiedName);
											}
										}
									}
									else
									{
										Trace.TraceInformation("cInspector2: " + cInspector.GetType().ToString());
									}
								}
							}
						}
					}
					if (found == null && allowExternal == GetProgressWindowMode.CreateAllowExternal)
					{
						// The new form is disposed in finally unless every step succeeds; setting
						// newWin to null at the end disarms that dispose, and any exception still
						// propagates.
						var newWin = new ExternalWindowProgressHost();
						try
						{
							var wrk = new UpdateResourceWorker();
							newWin.Text = wrk.ApplyBranding(SelveNor.AddinResources.TaskPaneTitle);
							var controlHost = new ExternalControlHost();
							controlHost.AddinModule = this;
							controlHost.Form = newWin;
							controlHost.InspectorObj = itemContainer.InspectorWindow;
							newWin.SetControlHost(controlHost);
							// The host keeps the inspector window as InspectorObj, so the
							// container must not release the COM window when it is disposed.
							itemContainer.DoNotReleaseComWindow();

							found = newWin.ProgressWindowInspector;
							var w32 = GetNativeWindowForComWindow(itemContainer.InspectorWindow ?? itemContainer.ComWindow);
							// Linked to the native Outlook window and placed at its right edge
							// before being shown with that window as owner.
							WindowsFormUtilities.Link(newWin, w32, false);
							WindowsFormUtilities.AdjustPosition(newWin, FormRelativePosition.RightEdge);

							newWin.Show(w32);

							newWin = null;
						}
						finally
						{
							newWin?.Dispose();
						}
					}

					// The Inspector ProgressWindow 'found'
					if (found != null)
						this.Register(found, itemId);
				}

				// Runs for registered windows as well as new ones whenever the setting is on, but
				// converts only items that wrap as an HTML-capable container and are not already
				// HTML.
				if (found != null && this.settingsProviderFile.CurrentSettings.EarlyConvertMessageToHtml)
				{
					var mailAsContainer = OutlookProcessingLogic.WrapItem(itemContainer.CurrentItem) as IComItemHtmlBody;
					// ReSharper disable once UseNullPropagation
					if (mailAsContainer != null && !mailAsContainer.IsInHtmlFormat)
					{
						mailAsContainer.ConvertToHtml();
					}
				}

				return found;
			}
			return null;
		}

		private bool? _isOl2019;

		private static void ShowEx(Exception ex)
		{
			FormUtils.ShowEx(ex);
		}

		private void ApplyResources()
		{
			// Uses a fresh worker for each call, with no visibility-only or reload options set by
			// this method.
			ApplyResources(new UpdateResourceWorker());
		}

		/// <summary>
		/// Does nothing unless the EnableOverrideOutlookPolicies policy is true. It then writes a
		/// message-size limit into each primary Exchange mailbox store. Any exception is traced and
		/// stops the remaining stores.
		/// </summary>
		private void OverrideOutlookPolicies()
		{
			try
			{
				var currentSettings = this.settingsProviderFile == null ? null : this.settingsProviderFile.CurrentSettings;
				if (currentSettings == null || currentSettings.GetBoolPolicySetting("EnableOverrideOutlookPolicies") != true)
					return;
				var app = this.OutlookApp;
				if (app == null)
					return;
				var s = app.Session;
				int connectionMode;
				try
				{
					// If the connection mode cannot be read, it is treated as no Exchange, so no
					// warning is traced.
					connectionMode = (int)OutlookProcessingLogic.GetComProperty(s, "ExchangeConnectionMode");
				}
				catch
				{
					connectionMode = (int)Outlook.OlExchangeConnectionMode.olNoExchange;
				}
				if (connectionMode == (int)Outlook.OlExchangeConnectionMode.olOnline)
				{
					if (!this.warnedAboutExchangeOnlineMode)
					{
						Utils.TraceInformation(
							"Exchange is Online mode, overriding its properties (max message size) might NOT be possible. Please switch to Offline mode");
					}
					warnedAboutExchangeOnlineMode = true;
				}
				var stores = OutlookProcessingLogic.GetComProperty(s, "Stores");
				// The session is released once Stores has been read, since only the stores
				// collection is used after this.
				OutlookProcessingLogic.ReleaseComObject(s);
				if (stores != null)
				{
					var storesCount = (int)OutlookProcessingLogic.GetComProperty(stores, "Count");
					// COM collections are 1-based; the loop is capped at 1000 stores.
					for (var i = 1; i <= Math.Min(1000, storesCount); i++)
					{
						var store = OutlookProcessingLogic.InvokeComMethod(stores, "Item", i);
						if (store != null)
						{
							// Only primary Exchange mailboxes get the size property; other stores
							// are just released.
							if ((int)OutlookProcessingLogic.GetComProperty(store, "ExchangeStoreType") == (int)Outlook.OlExchangeStoreType.olPrimaryExchangeMailbox)
							{
								var pa = OutlookProcessingLogic.GetComProperty(store, "PropertyAccessor");
								if (pa != null)
								{
									unchecked
									{
										// 2095104 KB is the max known value for message size in the policy, also used when no size limit is set
										var userMailboxMaxSizeMb = MigrationUtils.Instance.CurrentSettings.MaxMbSize;
										// MaxMbSize of 10 gives 10 * 1024 = 10240 KB; 0 gives
										// 2095104; 5000 gives 5120000, which is clamped to
										// 2095104. The value is cast to int before multiplying,
										// inside unchecked.
										var messageSizeKb = userMailboxMaxSizeMb < 1
											? 2095104
											: Math.Min(2095104, (int)userMailboxMaxSizeMb*1024);
										OutlookProcessingLogic.InvokeComMethod(pa, "SetProperty", new object[]
										{
											"http://schemas.microsoft.com/mapi/proptag/0x666D0003", messageSizeKb
										});
									}
									OutlookProcessingLogic.ReleaseComObject(pa);
								}
							}
							OutlookProcessingLogic.ReleaseComObject(store);
						}
					}
					OutlookProcessingLogic.ReleaseComObject(stores);
				}
			}
			catch (Exception ex)
			{
				Utils.Trace(ex);
			}
		}

		/// <summary>
		/// The ribbon may not be loaded yet, called by the worker before activating the ribbon to update the button's
		/// definitions; The settings singleton is already updated
		/// </summary>
		private void ApplyResourcesInner(UpdateResourceWorker wrk)
		{
			// Returns unless the state is Initialized or Initializing. All exceptions are
			// swallowed, so a failure partway leaves earlier controls updated and later ones
			// unchanged.
			try
			{
				if (RunningState != RunningStateEnum.Initialized
				    && RunningState != RunningStateEnum.Initializing)
					return;

				wrk.ApplyResources(this.adxRibbonGroupInclude);

				wrk.ApplyResources(this.adxRibbonGroupInlineResponse);
				wrk.ApplyResources(this.adxRibbonGroupSecureSend);

				wrk.ApplyResources(this.adxRibbonSetupLauncher);
				// Visibility-only runs skip the text and branding updates for the menu bar, file
				// dialog and add-in name.
				if (!wrk.VisibilityOnly)
				{
					this.adxMenuBar2003.Name = wrk.ApplyBranding(SelveNor.AddinResources.MenuBarName);
					this.openFileDialogReplaceOpen.Title = wrk.ApplyBranding(SelveNor.AddinResources.openFileDialogReplaceOpenTitle);
					this.openFileDialogReplaceOpen.Filter = SelveNor.AddinResources.openFileDialogReplaceOpenFilter;
					this.AddinName = SelveNor.AddinResources.AddinName;
					this.Description = wrk.ApplyBranding(SelveNor.AddinResources.AddinDescription);
				}
				wrk.ApplyResources(this.adxRibbonSetupLauncherFromApp); 
				wrk.ApplyResources(this.adxRibbonMenuInlineResponse);
				// The second argument ties each control to the command whose resources it
				// receives.
				wrk.ApplyResources(this.adxRibbonButtonSetupLauncherFromInlineResponse, JaldeTroUiCommand.ShowOptions);
				wrk.ApplyResources(this.adxRibbonSetupLauncherFromInlineResponse);
				wrk.ApplyResources(this.adxInlineResponseAttach, JaldeTroUiCommand.AttachFile);
				wrk.ApplyResources(this.adxInlineResponseAttachFolder, JaldeTroUiCommand.AttachFolder);
				wrk.ApplyResources(this.adxInlineResponseAttachAll, JaldeTroUiCommand.AttachAll);
				wrk.ApplyResources(this.adxInlineResponseResend, JaldeTroUiCommand.Resend);
				wrk.ApplyResources(this.adxInlineResponseSecureSend, JaldeTroUiCommand.SecureMessage);
				wrk.ApplyResources(this.adxInlineResponseSetup, JaldeTroUiCommand.ShowOptions);
				wrk.ApplyResources(this.adxMeetingSetup, JaldeTroUiCommand.ShowOptions);
				wrk.ApplyResources(this.btnSecureAttach, JaldeTroUiCommand.AttachFile);
				wrk.ApplyResources(this.btnSecureAttachFolder, JaldeTroUiCommand.AttachFolder);
				wrk.ApplyResources(this.btnSecureAttachAll, JaldeTroUiCommand.AttachAll);
				wrk.ApplyResources(this.adxSecureSend, JaldeTroUiCommand.SecureMessage);
				wrk.ApplyResources(this.btnSecureResend, JaldeTroUiCommand.Resend);
				wrk.ApplyResources(this.btnButtonSetup, JaldeTroUiCommand.ShowOptions);
				wrk.ApplyResources(this.btnInsertFileRequest, JaldeTroUiCommand.InsertFileRequest);
				wrk.ApplyResources(this.adxInlineResponseInsertFileRequest, JaldeTroUiCommand.InsertFileRequest);
				wrk.ApplyResources(this.adxMeetingInsertFileRequest, JaldeTroUiCommand.InsertFileRequest);
				wrk.ApplyResources(this.adxCbAttach, JaldeTroUiCommand.AttachFile);
				wrk.ApplyResources(this.adxSecureAttach, JaldeTroUiCommand.AttachFile);
				wrk.ApplyResources(this.adxSecureFolder, JaldeTroUiCommand.AttachFolder);
				wrk.ApplyResources(this.adxSecureAttachAll, JaldeTroUiCommand.AttachAll);
				wrk.ApplyResources(this.adxResendFiles, JaldeTroUiCommand.Resend);
				wrk.ApplyResources(this.adxCbSend, JaldeTroUiCommand.SecureMessage);
				wrk.ApplyResources(this.cmdSecureSend, JaldeTroUiCommand.SecureMessage);
				wrk.ApplyResources(this.adxRibbonButtonAppointmentAttach, JaldeTroUiCommand.AttachFile);
				wrk.ApplyResources(this.adxRibbonButtonAppointmentFolder, JaldeTroUiCommand.AttachFolder);
				wrk.ApplyResources(this.adxRibbonButtonAppointmentAttachAll, JaldeTroUiCommand.AttachAll);
				wrk.ApplyResources(this.adxRibbonButtonAppointmentSecureSend, JaldeTroUiCommand.SecureMessage);
				wrk.ApplyResources(this.adxRibbonButtonAppointmentResend, JaldeTroUiCommand.Resend);
				wrk.ApplyResources(this.btnSecureAttachSplit);
				wrk.ApplyResources(this.adxRibbonSplitButtonInlineResponse);
				wrk.ApplyResources(this.btnSecureAttachSplitMenu);
				wrk.ApplyResources(this.adxRibbonSplitButtonAppointmentAttach);
				wrk.ApplyResources(this.adxRibbonSplitButtonMenuAppointmentAttach);

				// When the ReplaceIncludeFile policy is true, captions and tips come from policy
				// strings suffixed with the key; an empty or missing string falls back to the
				// default caption.
				var replaceInclude = SettingsHelper.GetBoolPolicySetting(wrk.SharedSettings, "ReplaceIncludeFile") == true;
				if (replaceInclude)
				{
					Func<string, string> getPol = (key) =>
					{
						var v = SettingsHelper.GetStringPolicySetting(wrk.SharedSettings, "ReplaceIncludeFile" + key);
						if (!string.IsNullOrEmpty(v))
							return v;
						return null;
					};
					this.adxRibbonGroupIncludeReplacementAttachFile.Caption = getPol("ButtonCaption") ?? SelveNor.WinUI.ButtonCaptions.AttachFileCaption;
					this.adxRibbonGroupIncludeReplacementAttachFile.SuperTip = getPol("ButtonSuperTip") ?? SelveNor.WinUI.ButtonCaptions.AttachFileSuperTip;
					this.adxRibbonGroupIncludeReplacementAttachFile.ScreenTip = getPol("ButtonScreenTip") ?? SelveNor.WinUI.ButtonCaptions.AttachFileScreenTip;
					this.adxRibbonGroupIncludeReplacement.Caption = getPol("GroupCaption") ?? SelveNor.WinUI.ButtonCaptions.IncludeGroupCaption;
				}
				// Exactly one of the replacement group and the built-in include group is visible.
				this.adxRibbonGroupIncludeReplacement.Visible = replaceInclude;
				this.adxRibbonGroupIncludeBuiltIn.Visible = !replaceInclude;
				if (!wrk.VisibilityOnly)
				{
					if (this.adxTaskPane != null)
					{
						this.adxTaskPane.Title = wrk.ApplyBranding(SelveNor.AddinResources.TaskPaneTitle);
					}
					// The file selector reapplies its own resources in the same full,
					// non-visibility-only run.
					this.logicProcessor.ApplyResources();
				}
				// The ribbon is reloaded only when the worker asks for it, after all the control
				// properties have been set.
				if (wrk.ReloadAfterAction)
				{
					this.ReloadRibbon();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Once Initialized, the update is marshalled to the UI thread; before that, it runs inline
		/// on the caller's thread.
		/// </summary>
		private void ApplyResources(UpdateResourceWorker wrk)
		{
			if (RunningState == RunningStateEnum.Initialized)
			{
				FormUtils.ExecuteOnUiThread(() => this.ApplyResourcesInner(wrk));
			}
			else
			{
				this.ApplyResourcesInner(wrk);
			}
		}
	}
}
