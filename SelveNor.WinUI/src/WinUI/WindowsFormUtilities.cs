using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SelveNor.WinUI
{
	public static class WindowsFormUtilities
	{
		/// <summary>
		/// Scales a control designed at 96 DPI to the screen's DPI. A control that scales by DPI
		/// but was not given the DPI it was designed at gets 96 here, so it scales too.
		/// </summary>
		public static void FixDpi(this ContainerControl control)
		{
			if (control.AutoScaleMode == AutoScaleMode.Dpi && control.AutoScaleDimensions.IsEmpty)
			{
				control.AutoScaleDimensions = new SizeF(96F, 96F);
				control.PerformAutoScale();
			}
		}

		/// <summary>
		/// Starts applying the localized resources to the control; dispose the result when done.
		/// </summary>
		/// <param name="control">The control whose own resources are applied.</param>
		/// <param name="assemblyResourceType">The resource class of the control's assembly.</param>
		public static ControlLocalizationHelper Localize(Control control, Type assemblyResourceType)
		{
			return new ControlLocalizationHelper(control, assemblyResourceType);
		}

		/// <summary>
		/// The owner window each linked form is placed against.
		/// </summary>
		static readonly ConditionalWeakTable<Form, IWin32Window> linkedOwners = new ConditionalWeakTable<Form, IWin32Window>();

		/// <summary>
		/// Ties the form to its owner window, which AdjustPosition then places it against. With
		/// showNow the form is shown owned by it at once; otherwise the caller shows it
		/// (Show(owner)), after placing it. A null owner leaves the form placed on the screen.
		/// </summary>
		public static void Link(Form form, IWin32Window owner, bool showNow)
		{
			linkedOwners.Remove(form);
			if (owner != null)
				linkedOwners.Add(form, owner);

			if (showNow)
				form.Show(owner);
		}

		/// <summary>
		/// Places the form at the given edge of the owner it is linked to: the owner's restored
		/// rectangle, or the working area of its screen when it is maximized or its rectangle
		/// cannot be read (no owner, or not on Windows).
		/// </summary>
		public static void AdjustPosition(Form form, FormRelativePosition position)
		{
			const int SW_SHOWMAXIMIZED = 3;

			IWin32Window owner;
			linkedOwners.TryGetValue(form, out owner);

			var placement = WINDOWPLACEMENT.Default;
			Rectangle area;
			if (owner != null && Environment.OSVersion.Platform == PlatformID.Win32NT
				&& NativeMethods.GetWindowPlacement(owner.Handle, ref placement) && placement.showCmd != SW_SHOWMAXIMIZED)
			{
				area = placement.rcNormalPosition.ToRectangle();
			}
			else
			{
				area = (owner != null ? Screen.FromHandle(owner.Handle) : Screen.PrimaryScreen).WorkingArea;
			}

			if (position == FormRelativePosition.RightEdge)
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point(area.Right - form.Width, area.Top);
			}
		}

		/// <summary>
		/// Shows the error message owned by the window.
		/// </summary>
		public static void ShowEx(this IWin32Window window, string message)
		{
			FormUtils.ShowEx(window, message);
		}
	}
}
