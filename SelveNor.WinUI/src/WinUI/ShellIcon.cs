using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelveNor
{
	/// <summary>
	/// The icon the shell shows for a file.
	/// </summary>
	public static class ShellIcon
	{
		/// <summary>
		/// Gets or sets whether icons are read from the shell; when false no icon is given.
		/// </summary>
		public static bool EnableGetIcon { get; set; }

		/// <summary>
		/// Gets the small icon of the file, or null.
		/// </summary>
		public static Image GetSmallIcon(string fileName)
		{
			return GetIcon(fileName, SystemInformation.SmallIconSize);
		}

		/// <summary>
		/// Gets the large icon of the file, or null.
		/// </summary>
		public static Image GetLargeIcon(string fileName)
		{
			return GetIcon(fileName, SystemInformation.IconSize);
		}

		private static Image GetIcon(string fileName, Size size)
		{
			if (!EnableGetIcon)
				return null;

			try
			{
				using (var icon = Icon.ExtractAssociatedIcon(fileName))
				using (var bitmap = icon.ToBitmap())
				{
					return new Bitmap(bitmap, size);
				}
			}
			catch (Exception ex)
			{
				// A missing file, or a platform without shell icons, gives no icon.
				Utils.Trace(ex);
				return null;
			}
		}
	}
}
