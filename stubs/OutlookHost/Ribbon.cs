// Stand-in for the host (Add-in Express): the ribbon components, written from the add-in's calls
// (AddinModule). They hold what the add-in sets; nothing is drawn. Each joins the container it
// is made with, which is how the host finds a control by its Id and raises its click.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
	public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
	public delegate void ADXRibbonCommand_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);
	public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

	/// <summary>
	/// The ribbons (window kinds) a control is shown in.
	/// </summary>
	[Flags]
	public enum ADXRibbons
	{
		Ribbon_SendMessages = 1,
		Ribbon_SendMeetings = 2,
		Ribbon_Meetings = 4,
		Ribbon_InlineResponse = 8
	}

	public enum ADXRibbonXControlSize
	{
		ADXRibbonXControlSizeLarge
	}

	public enum ADXRibbonXItemSize
	{
		ADXRibbonXItemSizeLarge
	}

	/// <summary>
	/// The property Office asks a control for.
	/// </summary>
	public enum ADXRibbonControlPropertyType
	{
		Visible
	}

	/// <summary>
	/// The ribbon control Office names in a callback, and the window (inspector or explorer) it was
	/// used in.
	/// </summary>
	public interface IRibbonControl
	{
		string Id { get; }

		object Context { get; }
	}

	/// <summary>
	/// Cancel set by the add-in stops the built-in command it repurposes.
	/// </summary>
	public class ADXCancelEventArgs : CancelEventArgs { }

	/// <summary>
	/// Office asks for a property of a control in a window; the add-in answers in Value.
	/// </summary>
	public class ADXRibbonPropertyChangingEventArgs : EventArgs
	{
		public ADXRibbonPropertyChangingEventArgs(object context, ADXRibbonControlPropertyType propertyType, object value)
		{
			Context = context;
			PropertyType = propertyType;
			Value = value;
		}

		public object Context { get; }
		public ADXRibbonControlPropertyType PropertyType { get; }
		public object Value { get; set; }
	}

	/// <summary>
	/// The controls of a ribbon tab, group or menu, in order.
	/// </summary>
	public class ADXRibbonControlCollection : Collection<ADXRibbonCustomControl>
	{
	}

	/// <summary>
	/// A ribbon control: its id, the ribbons it is on and how it looks. AsRibbonXxx give the control
	/// as that kind, or null.
	/// </summary>
	public class ADXRibbonCustomControl : Component
	{
		protected ADXRibbonCustomControl()
		{
		}

		protected ADXRibbonCustomControl(IContainer container)
		{
			container?.Add(this);
		}

		public string Id { get; set; }
		public ADXRibbons Ribbons { get; set; }

		/// <summary>
		/// The built-in control this one stands for, or is placed by.
		/// </summary>
		public string IdMso { get; set; }

		public string Caption { get; set; }
		public string ScreenTip { get; set; }
		public string SuperTip { get; set; }
		public bool Visible { get; set; } = true;

		/// <summary>
		/// The index of the control's image in ImageList.
		/// </summary>
		public int Image { get; set; }

		public ImageList ImageList { get; set; }
		public string ImageMso { get; set; }
		public Color ImageTransparentColor { get; set; }
		public ADXRibbonXControlSize Size { get; set; }
		public ADXRibbonBox AsRibbonBox => this as ADXRibbonBox;
		public ADXRibbonButton AsRibbonButton => this as ADXRibbonButton;
		public ADXRibbonButtonGroup AsRibbonButtonGroup => this as ADXRibbonButtonGroup;
		public ADXRibbonCheckBox AsRibbonCheckBox => this as ADXRibbonCheckBox;
		public ADXRibbonComboBox AsRibbonComboBox => this as ADXRibbonComboBox;
		public ADXRibbonCommand AsRibbonCommand => this as ADXRibbonCommand;
		public ADXRibbonDialogBoxLauncher AsRibbonDialogBoxLauncher => this as ADXRibbonDialogBoxLauncher;
		public ADXRibbonDropDown AsRibbonDropDown => this as ADXRibbonDropDown;
		public ADXRibbonEditBox AsRibbonEditBox => this as ADXRibbonEditBox;
		public ADXRibbonGallery AsRibbonGallery => this as ADXRibbonGallery;
		public ADXRibbonGroup AsRibbonGroup => this as ADXRibbonGroup;
		public ADXRibbonItem AsRibbonItem => this as ADXRibbonItem;
		public ADXRibbonLabel AsRibbonLabel => this as ADXRibbonLabel;
		public ADXRibbonMenu AsRibbonMenu => this as ADXRibbonMenu;
		public ADXRibbonMenuSeparator AsRibbonMenuSeparator => this as ADXRibbonMenuSeparator;
		public ADXRibbonSeparator AsRibbonSeparator => this as ADXRibbonSeparator;
		public ADXRibbonSplitButton AsRibbonSplitButton => this as ADXRibbonSplitButton;
	}

	/// <summary>
	/// A ribbon control that holds other controls.
	/// </summary>
	public class ADXRibbonContainerControl : ADXRibbonCustomControl
	{
		protected ADXRibbonContainerControl()
		{
		}

		protected ADXRibbonContainerControl(IContainer container)
			: base(container)
		{
		}

		public ADXRibbonControlCollection Controls { get; } = new ADXRibbonControlCollection();
	}

	/// <summary>
	/// A ribbon tab, built-in (IdMso) or the add-in's own.
	/// </summary>
	public class ADXRibbonTab : ADXRibbonContainerControl
	{
		public ADXRibbonTab(IContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// The contextual tab set the tab belongs to.
		/// </summary>
		public string Context { get; set; }

		/// <summary>
		/// Office would ask the tab's controls for their state again; no ribbon is drawn here, so
		/// there is nothing to redraw.
		/// </summary>
		public void Invalidate()
		{
		}
	}

	public class ADXRibbonGroup : ADXRibbonContainerControl
	{
		public ADXRibbonGroup(IContainer container)
			: base(container)
		{
		}

		public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;
		public bool AutoScale { get; set; }
		public string InsertAfterId { get; set; }
		public string InsertAfterIdMso { get; set; }
		public string InsertBeforeIdMso { get; set; }
	}

	public class ADXRibbonMenu : ADXRibbonContainerControl
	{
		public ADXRibbonMenu(IContainer container)
			: base(container)
		{
		}

		public ADXRibbonXItemSize ItemSize { get; set; }
	}

	public class ADXRibbonSplitButton : ADXRibbonContainerControl
	{
		public ADXRibbonSplitButton(IContainer container)
			: base(container)
		{
		}

		public event ADXRibbonOnAction_EventHandler OnClick;

		public void RaiseOnClick(IRibbonControl control, bool pressed) => OnClick?.Invoke(this, control, pressed);
	}

	public class ADXRibbonButton : ADXRibbonCustomControl
	{
		public ADXRibbonButton(IContainer container)
			: base(container)
		{
		}

		public event ADXRibbonOnAction_EventHandler OnClick;

		public void RaiseOnClick(IRibbonControl control, bool pressed) => OnClick?.Invoke(this, control, pressed);
	}

	/// <summary>
	/// The small launcher button in a group's corner.
	/// </summary>
	public class ADXRibbonDialogBoxLauncher : ADXRibbonCustomControl
	{
		public ADXRibbonDialogBoxLauncher(IContainer container)
			: base(container)
		{
		}

		public event ADXRibbonOnAction_EventHandler OnAction;

		public void RaiseOnAction(IRibbonControl control, bool pressed) => OnAction?.Invoke(this, control, pressed);
	}

	/// <summary>
	/// Repurposes the built-in command IdMso: OnAction runs before it, and Cancel stops it.
	/// </summary>
	public class ADXRibbonCommand : ADXRibbonCustomControl
	{
		public ADXRibbonCommand(IContainer container)
			: base(container)
		{
		}

		public event ADXRibbonCommand_EventHandler OnAction;

		public void RaiseOnAction(IRibbonControl control, bool pressed, ADXCancelEventArgs e) => OnAction?.Invoke(this, control, pressed, e);
	}

	// The kinds below are only reached through AsRibbonXxx while the add-in walks a tab's controls.

	public class ADXRibbonBox : ADXRibbonContainerControl { }
	public class ADXRibbonButtonGroup : ADXRibbonContainerControl { }
	public class ADXRibbonDropDown : ADXRibbonContainerControl { }
	public class ADXRibbonGallery : ADXRibbonContainerControl { }
	public class ADXRibbonCheckBox : ADXRibbonCustomControl { }
	public class ADXRibbonComboBox : ADXRibbonCustomControl { }
	public class ADXRibbonEditBox : ADXRibbonCustomControl { }
	public class ADXRibbonItem : ADXRibbonCustomControl { }
	public class ADXRibbonLabel : ADXRibbonCustomControl { }
	public class ADXRibbonMenuSeparator : ADXRibbonCustomControl { }
	public class ADXRibbonSeparator : ADXRibbonCustomControl { }
}
