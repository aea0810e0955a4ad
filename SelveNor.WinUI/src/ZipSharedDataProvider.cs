/*
 * Keeps a local copy of a settings zip fetched from a URL or file path, reads it, extracts its
 * entries into a sibling directory and hands out folder views over it. Open fetches on a
 * background task, and each fetch and each GetFolder call compares the zip's last write time with
 * the one recorded at read time. A change disposes and reloads the archive, and one lock object
 * guards the archive, the reading and the download.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Ionic.Zip;
using System.Linq;


namespace SelveNor
{
	public sealed class ZipSharedDataProvider : ISharedDataProvider, IDisposable
	{
		private ZipFile cachedFile;
		private readonly object lockFile = new object();
		private DateTime fileReadAt;
		private string cachedExtractPath;
		private FileInfo cachedInfo;

		public void Dispose()
		{
			if (cachedFile != null)
			{
				cachedFile.Dispose();
				cachedFile = null;
			}
		}

		private void EnsureCachedFile()
		{
			if (cachedInfo != null)
			{
				cachedInfo.Refresh();
				if (cachedInfo.Exists)
				{
					// The check is repeated inside the lock so that two threads seeing the same
					// change dispose the archive only once.
					if (cachedFile != null && cachedInfo.LastWriteTimeUtc != fileReadAt)
					{
						lock (lockFile)
						{
							if (cachedFile != null && cachedInfo.LastWriteTimeUtc != fileReadAt)
							{
								cachedFile.Dispose();
								cachedFile = null;
							}
						}
					}

					if (cachedFile == null)
					{
						lock (lockFile)
						{
							try
							{
								// If reading fails below, cachedFile stays null and the exception
								// is only traced, so the next call tries again.
								fileReadAt = cachedInfo.LastWriteTimeUtc;

								cachedFile = ZipFile.Read(cachedInfo.FullName);

								// clear xml files from previous zip file
								var existingFiles = new DirectoryInfo(cachedExtractPath);
								if (existingFiles.Exists)
								{
									foreach (var fileInDir in existingFiles.EnumerateFiles("*.tmp", SearchOption.AllDirectories))
									{
										try
										{
											fileInDir.Delete();
										}
										catch (IOException ioe)
										{
											Utils.Trace(ioe);
										}
									}
								}
								foreach (var entry in cachedFile.Entries)
								{
									// Entries whose names would resolve outside the extraction
									// directory, such as "../x.xml", are skipped and logged rather
									// than written.
									if (IsInsideFolder(cachedExtractPath, entry.FileName))
									{
										entry.Extract(cachedExtractPath, ExtractExistingFileAction.OverwriteSilently);
									}
									else
									{
										Utils.TraceInformation(string.Format(CultureInfo.InvariantCulture, "Skipping entry {0} outside of {1}", entry.FileName, cachedExtractPath));
									}
								}
							}
							catch (Exception ex)
							{
								Utils.Trace(ex);
							}
						}
					}
				}
			}
		}

		private static bool IsInsideFolder(string baseFolder, string entryName)
		{
			var root = Path.GetFullPath(baseFolder);
			// The trailing separator keeps a sibling such as "downloadedsettings2" from passing
			// the prefix test for "downloadedsettings".
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				root += Path.DirectorySeparatorChar;
			}
			var target = Path.GetFullPath(Path.Combine(root, entryName));
			return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		public ISharedFolder GetFolder(string folderPath)
		{
			EnsureCachedFile();
			lock (lockFile)
			{
				// Null means no archive could be read yet, for instance when the first download
				// failed.
				if (cachedFile == null) return null;
				return new ZipSharedDataFolder(cachedFile, folderPath, cachedExtractPath);
			}
		}

		/// <summary>
		/// Download the uri to the provided file path. After downloading switch to the zip provider.
		/// </summary>
		/// <param name="uri">Uri to download from</param>
		/// <param name="filePath">The fallback file path to switch to in case the Uri is not available or unresponsive</param>
		/// <param name="downloadTo">Download to this path</param>
		private void DownloadFile(Uri uri, string filePath, string downloadTo)
		{
			lock (lockFile)
			{
				if (uri.IsFile)
				{
					Utils.TraceInformation(string.Format(CultureInfo.InvariantCulture, "Copying {0} to {1}", filePath, downloadTo));
					File.Copy(filePath, downloadTo, true);
				}
				else
				{
					// Downloading to a ".part" file leaves the previous zip in place until the
					// download completes. On failure the partial file is removed and the exception
					// rethrown.
					string tempPath = downloadTo + ".part";
					try
					{
						Utils.TraceInformation(string.Format(CultureInfo.InvariantCulture, "Downloading {0} to {1}", uri, tempPath));
						using (var client = new WebClient())
						{
							client.DownloadFile(uri, tempPath);
						}
						File.Delete(downloadTo);
						File.Move(tempPath, downloadTo);
					}
					catch
					{
						try
						{
							if (File.Exists(tempPath))
							{
								File.Delete(tempPath);
							}
						}
						catch (IOException)
						{
							// ignore ...
						}
						throw;
					}
				}
			}

			// refresh
			EnsureCachedFile();
		}

		public void Open(string rootPath)
		{
			if (!string.IsNullOrEmpty(rootPath))
			{
				Uri uri;
				if (Uri.TryCreate(rootPath, UriKind.Absolute, out uri))
				{
					// The zip is stored as "downloadedsettings.zip" next to the
					// "downloadedsettings" extraction directory in the data folder.
					cachedExtractPath = Path.Combine(WindowsClassFactory.Instance.SettingsProvider.DataFolder, "downloadedsettings");
					var cachedPath = cachedExtractPath + ".zip";
					cachedInfo = new FileInfo(cachedPath);

					// Download from url, if url is not available 
					Task task = Task.Factory.StartNew(() =>
					{
						try
						{
							DownloadFile(uri, rootPath, cachedPath);
						}
						catch (Exception ex)
						{
							Utils.Trace(ex);
						}
					});
					// With an earlier copy on disk the caller goes on with it, and the finished
					// download reloads the archive. Without one, the call blocks until the first
					// download ends.
					if (!File.Exists(cachedPath))
					{
						Task.WaitAll(task);
					}
				}
			}
		}
	}
}
