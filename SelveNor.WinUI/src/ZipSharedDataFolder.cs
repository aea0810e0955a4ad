/*
 * Exposes one folder inside an open zip archive as a shared folder. Paths become zip entry names
 * with '/' separators, and lookups scan the archive's entries, comparing names case-insensitively.
 * Enumeration only considers entries lying directly in the folder, while local paths and the full
 * name point into the extraction directory when one is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using System.IO;

namespace SelveNor
{
	public class ZipSharedDataFolder : ISharedFolder
	{
		private readonly string _folderPath;
		private ZipFile _zipFile;
		private readonly string _cachedExtractPath;

		private const char ZipFolderSeparator = '/';

		public ZipSharedDataFolder(ZipFile zipFile, string folderPath, string cachedExtractPath)
		{
			_folderPath = folderPath;
			_zipFile = zipFile;
			_cachedExtractPath = cachedExtractPath;
		}

		/// <summary>
		/// Builds the entry name for a file in this folder, or the folder prefix itself when
		/// fileName is null or empty. For folder "data" on Windows, null gives "data/", and "a.xml"
		/// gives "data\a.xml" from Path.Combine, which the replace turns into "data/a.xml".
		/// </summary>
		private string ToZipPath(string fileName)
		{
			var result = _folderPath;
			if (string.IsNullOrEmpty(fileName))
			{
				if (result[result.Length - 1] != ZipFolderSeparator)
				{
					result += "/";
				}
			}
			else
			{
				result = Path.Combine(result, fileName);
			}
			if (ZipFolderSeparator != Path.DirectorySeparatorChar)
			{
				result = result.Replace(Path.DirectorySeparatorChar, ZipFolderSeparator);
			}
			return result;
		}

		public Stream Open(string fileName)
		{
			var findPath = ToZipPath(fileName);
			foreach (var item in _zipFile.Entries)
			{
				if (string.Equals(findPath, item.FileName, StringComparison.OrdinalIgnoreCase))
				{
					return item.OpenReader();
				}
			}
			return null;
		}

		/// <summary>
		/// Yields folder-relative names whose base name equals fileName. An extension of "*"
		/// accepts any extension; otherwise the extension is compared without its leading dot.
		/// </summary>
		public IEnumerable<string> EnumerateFiles(string fileName, string extension)
		{
			foreach (var entry in GetEntriesByPath())
			{
				var result = entry.Key;
				if (string.Equals(Path.GetFileNameWithoutExtension(result), fileName, StringComparison.OrdinalIgnoreCase)
					&& (extension == "*" || string.Equals(Path.GetExtension(result).TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)))
				{
					yield return result;
				}
			}
		}

		/// <summary>
		/// Matches names with exactly one inner dot: "rules.en.xml" splits into "rules" and "en"
		/// and so matches fileName "rules" with extension "xml", while "rules.xml" gives one part
		/// and is skipped.
		/// </summary>
		public IEnumerable<string> EnumerateFilesWithSubExtensions(string fileName, string extension)
		{
			foreach (var entry in GetEntriesByPath())
			{
				var result = entry.Key;
				string[] values = Path.GetFileNameWithoutExtension(result).Split('.');
				if (values.Length == 2 &&
					string.Equals(Path.GetFileNameWithoutExtension(values[0]), fileName, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(Path.GetExtension(result).TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase))
				{
					yield return result;
				}
			}
		}

		public string GetLocalPath(String fileName)
		{
			if (!String.IsNullOrEmpty(_cachedExtractPath))
			{
				return Path.Combine(_cachedExtractPath, _folderPath, fileName);
			}
			return null;
		}

		private IEnumerable<KeyValuePair<string, ZipEntry>> GetEntriesByPath()
		{
			var findPath = ToZipPath(null);
			foreach (var item in _zipFile.Entries)
			{
				var combined = item.FileName;
				if (combined.StartsWith(findPath, StringComparison.OrdinalIgnoreCase))
				{
					// Keys are names relative to the folder prefix: "data/sub/x.xml" under "data/"
					// leaves "sub/x.xml", which still holds a separator and so is left out.
					var fileName = combined.Substring(findPath.Length);

					// check that it's at the appropriate level
					if (!fileName.Contains(ZipFolderSeparator))
					{
						yield return new KeyValuePair<string, ZipEntry>(fileName, item);
					}
				}
			}
		}

		public bool Exists
		{
			get
			{
				return GetEntriesByPath().Any();
			}
		}

		public string FullName
		{
			get
			{
				if (!String.IsNullOrEmpty(_cachedExtractPath))
				{
					return Path.Combine(_cachedExtractPath, _folderPath);
				}
				return _folderPath;
			}
		}
	}
}
