// Stand-in for the host (Add-in Express): the inspector menu bar with its command-bar controls (the
// pre-ribbon Outlook) and the keyboard shortcuts, written from the add-in's calls (SelveNor.OutlookAddin's AddinModule).
// They hold what the add-in sets; nothing is drawn.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
	public delegate void ADXClick_EventHandler(object sender);
	public delegate void ADXAction_EventHandler(object sender);

	public enum ADXMsoButtonStyle
	{
		ADXMsoButtonIconAndCaption
	}

	/// <summary>
	/// The controls of a command bar or pop-up, in order.
	/// </summary>
	public class ADXCommandBarControlCollection : Collection<ADXCommandBarControl>
	{
	}

	/// <summary>
	/// The inspector window's main menu bar, which the add-in adds its pop-ups to.
	/// </summary>
	public class ADXOlInspectorMainMenu : Component
	{
		public ADXOlInspectorMainMenu(IContainer container)
		{
			container?.Add(this);
		}

		public string Name { get; set; }
		public string CommandBarName { get; set; }
		public string CommandBarTag { get; set; }
		public bool Temporary { get; set; }
		public int UpdateCounter { get; set; }
		public ADXCommandBarControlCollection Controls { get; } = new ADXCommandBarControlCollection();
	}

	/// <summary>
	/// A control on a command bar: built-in ones are found by Id, the add-in's own by ControlTag.
	/// </summary>
	public class ADXCommandBarControl : Component
	{
		protected ADXCommandBarControl(IContainer container)
		{
			container?.Add(this);
		}

		public int Id { get; set; }
		public string ControlTag { get; set; }
		public string Caption { get; set; }
		public string TooltipText { get; set; }
		public string DescriptionText { get; set; }
		public bool Visible { get; set; } = true;

		/// <summary>
		/// The position before which the control is placed.
		/// </summary>
		public int Before { get; set; }

		/// <summary>
		/// The built-in control after which the control is placed.
		/// </summary>
		public int AfterID { get; set; }

		public bool Temporary { get; set; }
		public int UpdateCounter { get; set; }
	}

	public class ADXCommandBarPopup : ADXCommandBarControl
	{
		public ADXCommandBarPopup(IContainer container)
			: base(container)
		{
		}

		public ADXCommandBarControlCollection Controls { get; } = new ADXCommandBarControlCollection();
	}

	public class ADXCommandBarButton : ADXCommandBarControl
	{
		public ADXCommandBarButton(IContainer container)
			: base(container)
		{
		}

		public event ADXClick_EventHandler Click;

		/// <summary>
		/// The index of the button's image in ImageList.
		/// </summary>
		public int Image { get; set; }

		public ImageList ImageList { get; set; }
		public Color ImageTransparentColor { get; set; }
		public ADXMsoButtonStyle Style { get; set; }

		public void RaiseClick() => Click?.Invoke(this);
	}

	/// <summary>
	/// A key combination (ShortcutText, e.g. "Ctrl+V") caught while the module's HandleShortcuts is on.
	/// </summary>
	public class ADXKeyboardShortcut : Component
	{
		public ADXKeyboardShortcut(IContainer container)
		{
			container?.Add(this);
		}

		public event ADXAction_EventHandler Action;
		public string ShortcutText { get; set; }
	}
}
