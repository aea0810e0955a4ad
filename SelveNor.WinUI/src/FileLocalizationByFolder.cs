/*
 * Resolves a localized property by finding files named after it in a shared folder and turning the
 * single match into a typed object. The file extension picks the conversion first. Unknown
 * extensions fall back to a MIME type from the database, looked up by local path when one exists
 * and otherwise by extension. Text becomes a UTF-8 string, images and icons become drawing
 * objects, streams become a MemoryStream, and anything else is returned as raw bytes. The
 * remaining ILocalization members do nothing, return false, or return null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
	internal struct FileLocalizationByFolder : ILocalization
	{
		private readonly ISharedFolder _folder;
		private readonly SelveNor.FTA.IMimeDatabase _mimeDb;

		public FileLocalizationByFolder(ISharedFolder folder, SelveNor.FTA.IMimeDatabase mimeDb)
		{
			_folder = folder;
			_mimeDb = mimeDb;
		}

		/// <summary>
		/// Matching ignores case and expects the extension without its dot: "png" gives Image,
		/// while "json" gives null, which triggers the MIME lookup.
		/// </summary>
		private static MimeMode? GetMimeModeFromExtension(string extension)
		{
			switch(extension.ToUpperInvariant())
			{
			case "TXT":
			case "XML":
				return MimeMode.Text;

			case "BMP":
			case "PNG":
				return MimeMode.Image;

			case "ICO":
				return MimeMode.Icon;

			case "WAV":
				return MimeMode.Stream;

			default:
				return null;
			}
		}
		/// <summary>
		/// Only the top-level type counts, except image/x-icon, which gives Icon. A null or
		/// unrecognised type such as "application/pdf" gives ByteArray.
		/// </summary>
		private static MimeMode GetMimeModeFromMimeType(string fileMimeType)
		{
			string[] parts = (fileMimeType ?? "").Split('/');
			switch(parts.Length > 0 ? parts[0].ToUpperInvariant() : "")
			{
			case "TEXT":
				return MimeMode.Text;

			case "AUDIO":
			case "VIDEO":
			case "STREAM":
				return MimeMode.Stream;

			case "IMAGE":
				if(parts.Length > 1 && parts[1].Equals("x-icon", StringComparison.OrdinalIgnoreCase))
					return MimeMode.Icon;
				else
					return MimeMode.Image;

			default:
				return MimeMode.ByteArray;
			}
		}

		public object GetObject(string propertyName)
		{
			// Taking two entries is enough to tell none, one and several matches apart without
			// listing the whole folder.
			var filenames = _folder.EnumerateFiles(propertyName, "*").Take(2).ToArray();
			switch(filenames.Length)
			{
			case 0:
				return null;

			case 1:
				string filename = filenames.First();
				string ext = Path.GetExtension(filename);
				byte[] data;
				using(System.IO.Stream sharedFile = _folder.Open(filename))
				{
					// The buffer is sized from the stream length. The file is closed before
					// conversion, so every result is built from this in-memory copy.
					data = new byte[sharedFile.Length];
					sharedFile.Read(data, 0, data.Length);
				}

				MimeMode? mimeMode = GetMimeModeFromExtension(ext.TrimStart('.'));
				if(!mimeMode.HasValue)
				{
					var localPath = _folder.GetLocalPath(filename);
					if(!String.IsNullOrEmpty(localPath))
						mimeMode = GetMimeModeFromMimeType(_mimeDb.GetMimeTypeByFilePath(localPath));
					else
						mimeMode = GetMimeModeFromMimeType(_mimeDb.GetMimeTypeByExtension(ext));
				}

				// mimeMode has a value here, because the MIME fallback never returns null.
				switch(mimeMode.Value)
				{
				case MimeMode.Text:
					return Encoding.UTF8.GetString(data);

				case MimeMode.Image:
					return Image.FromStream(new MemoryStream(data));

				case MimeMode.Icon:
					return new Icon(new MemoryStream(data));

				case MimeMode.Stream:
					return new MemoryStream(data);

				case MimeMode.ByteArray:
					return data;

				default:
					throw new NotImplementedException(mimeMode.Value.ToString());
				}

			default:
				// Several matches raise an error instead of picking one, and the message names the
				// first two files.
				throw new AmbiguousMatchException(
					String.Format(System.Globalization.CultureInfo.CurrentCulture,
						"Two or more files found for property {0} in folder {1}: {2}, {3}",
						propertyName, _folder.FullName, filenames[0], filenames[1]));
			}
		}
		public bool ApplyResources(object value, string objectName) { return false; }
		public bool ApplyResources(object value, string objectName, string text) { return false; }

		public void SetFilter(IBrandingFilter filter) { }
		public string GetString(string propertyName) { return null; }
		public void SetPropertyProviders(object[] value) {}

		private enum MimeMode
		{
			Text,
			Image,
			Icon,
			Stream,
			ByteArray
		}
	}
}
