// Stand-in for the host (Add-in Express): the add-in module base class and its events, written from
// the add-in's calls (SelveNor.OutlookAddin's AddinModule). It holds values and raises events; the host program sets the
// values and calls the Raise methods where Outlook and Add-in Express would.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
	public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
	public delegate void ADXError_EventHandler(ADXErrorEventArgs e);
	public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);
	public delegate void ADXRibbonLoaded_EventHandler(object sender, IRibbonUI ribbon);

	/// <summary>
	/// The Office application an add-in or a pane is made for.
	/// </summary>
	public enum ADXOfficeHostApp
	{
		ohaOutlook
	}

	/// <summary>
	/// How the host was started. The add-in spells the plain start as (ADXHostStartMode)1 and
	/// names only MailCompose, the start for composing a mail from outside.
	/// </summary>
	public enum ADXHostStartMode
	{
		MailCompose = 2
	}

	/// <summary>
	/// How Outlook shuts down. 0 is the ordinary shutdown, which raises AddinBeginShutdown and
	/// AddinFinalize; under Fast only Quit is raised.
	/// </summary>
	public enum OutlookShutdownBehavior
	{
		Fast = 1
	}

	/// <summary>
	/// The ribbon as Office hands it to the add-in once loaded.
	/// </summary>
	public interface IRibbonUI
	{
	}

	/// <summary>
	/// An error the host caught in the add-in's code; Handled keeps it from being shown.
	/// </summary>
	public class ADXErrorEventArgs : EventArgs
	{
		public ADXErrorEventArgs(Exception error)
		{
			ADXError = error;
		}

		public Exception ADXError { get; }
		public bool Handled { get; set; }
	}

	/// <summary>
	/// The ribbon XML Office is about to load for RibbonId; the add-in may replace Xml.
	/// </summary>
	public class ADXRibbonBeforeLoadEventArgs : EventArgs
	{
		public ADXRibbonBeforeLoadEventArgs(string ribbonId, string xml)
		{
			RibbonId = ribbonId;
			Xml = xml;
		}

		public string RibbonId { get; }
		public string Xml { get; set; }
	}

	/// <summary>
	/// The add-in module: the component the host creates, registers and drives through its events.
	/// The newest module is CurrentInstance.
	/// </summary>
	public class ADXAddinModule : Component
	{
		public ADXAddinModule()
		{
			CurrentInstance = this;
		}

		public static ADXAddinModule CurrentInstance { get; set; }

		public event ADXEvents_EventHandler AddinInitialize;
		public event ADXEvents_EventHandler AddinStartupComplete;
		public event ADXEvents_EventHandler AddinBeginShutdown;
		public event ADXEvents_EventHandler AddinFinalize;
		public event ADXError_EventHandler OnError;
		public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;
		public event ADXRibbonLoaded_EventHandler OnRibbonLoaded;
		public event ADXTaskPaneBeforeCreate_EventHandler OnTaskPaneBeforeCreate;
		public event ADXTaskPaneAfterCreate_EventHandler OnTaskPaneAfterCreate;
		public event ADXTaskPaneBeforeShow_EventHandler OnTaskPaneBeforeShow;
		public event ADXTaskPaneAfterShow_EventHandler OnTaskPaneAfterShow;
		public event ADXTaskPaneBeforeDestroy_EventHandler OnTaskPaneBeforeDestroy;

		/// <summary>
		/// The host application object (Outlook's Application), set by the host.
		/// </summary>
		public object HostApplication { get; set; }

		public int HostMajorVersion { get; set; }
		public string HostVersion { get; set; }
		public ADXHostStartMode HostStartMode { get; set; }
		public OutlookShutdownBehavior OutlookShutdownBehavior { get; set; }

		/// <summary>
		/// The window that has the keyboard focus when a shortcut is pressed.
		/// </summary>
		public IntPtr NativeWindowHandle { get; set; }

		public string AddinName { get; set; }
		public string Description { get; set; }
		public bool DisplayAlerts { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }
		public bool RegisterForAllUsers { get; set; }
		public bool UnmanagedHooks { get; set; }

		/// <summary>
		/// Whether the keyboard shortcuts are caught.
		/// </summary>
		public bool HandleShortcuts { get; set; }

		public ADXTaskPaneCollection TaskPanes { get; } = new ADXTaskPaneCollection();

		/// <summary>
		/// There is no COM registration here: registering and unregistering do nothing.
		/// </summary>
		public static void ADXRegister(Type type)
		{
		}

		public static void ADXUnregister(Type type)
		{
		}

		public virtual IContainer GetContainer() => null;

		/// <summary>
		/// The command bars are not installed anywhere here, so there is nothing to remove.
		/// </summary>
		public virtual void UninstallControls()
		{
		}

		/// <summary>
		/// The handle of an Outlook window (inspector or explorer); the host's window objects give it as
		/// IWin32Window, anything else has none (zero).
		/// </summary>
		public IntPtr GetOutlookWindowHandle(object window)
		{
			var win32Window = window as IWin32Window;
			return win32Window != null ? win32Window.Handle : IntPtr.Zero;
		}

		public void RaiseAddinInitialize() => AddinInitialize?.Invoke(this, EventArgs.Empty);
		public void RaiseRibbonBeforeLoad(ADXRibbonBeforeLoadEventArgs e) => OnRibbonBeforeLoad?.Invoke(this, e);
		public void RaiseRibbonLoaded(IRibbonUI ribbon) => OnRibbonLoaded?.Invoke(this, ribbon);
		public void RaiseAddinStartupComplete() => AddinStartupComplete?.Invoke(this, EventArgs.Empty);
		public void RaiseAddinBeginShutdown() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
		public void RaiseAddinFinalize() => AddinFinalize?.Invoke(this, EventArgs.Empty);
	}
}
