using System;
using System.Drawing;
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
		/// Shows the error message owned by the window.
		/// </summary>
		public static void ShowEx(this IWin32Window window, string message)
		{
			FormUtils.ShowEx(window, message);
		}
	}
}
