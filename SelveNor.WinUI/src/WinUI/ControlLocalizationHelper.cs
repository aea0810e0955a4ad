using System;
using System.Drawing;
using System.Windows.Forms;
using SelveNor.WinUI.Localization;

namespace SelveNor.WinUI
{
	/// <summary>
	/// Gives the localizations a control applies its resources from. The control's layout is
	/// suspended until the helper is disposed, so the resources are laid out once.
	/// </summary>
	public sealed class ControlLocalizationHelper : IDisposable
	{
		private readonly Control _control;

		internal ControlLocalizationHelper(Control control, Type assemblyResourceType)
		{
			_control = control;
			ControlLocalization = LocalizationFactory.Instance.GetLocalization(control.GetType());
			AssemblyLocalization = LocalizationFactory.Instance.GetLocalization(assemblyResourceType);
			_control.SuspendLayout();
		}

		/// <summary>
		/// Gets the localization of the control's own resources.
		/// </summary>
		public ILocalization ControlLocalization { get; }

		/// <summary>
		/// Gets the localization of the resources shared by the assembly's controls.
		/// </summary>
		public ILocalization AssemblyLocalization { get; }

		/// <summary>
		/// Gets the image of the name from the assembly's resources, or null when there is none.
		/// </summary>
		public Bitmap GetBitmap(string name)
		{
			return AssemblyLocalization.GetObject(name) as Bitmap;
		}

		public void Dispose()
		{
			_control.ResumeLayout(true);
		}
	}
}
