using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace SelveNor.Settings
{
	/// <summary>
	/// Provides methods to persist settings to file system.
	/// </summary>
	/// <remarks>This class is 
	/// thread safe</remarks>
	public class SettingsProviderFile : ISettingsProvider, ISettingsNoSave
	{
		/// <summary>
		/// Built once and shared, because constructing an XmlSerializer is costly.
		/// </summary>
		private static readonly XmlSerializer Ser = new XmlSerializer(typeof(SharedSettings));
		/// <summary>
		/// Static, so Save is serialized across all instances in the process, not only this one.
		/// </summary>
		private static object lockObject = new object();

		private readonly SettingsProviderWorker _worker;
		private string _sharedDataFolder;
		private ISharedDataProvider _provider;
		private string _dataFolder;

		/// <summary>
		/// The file information from which the current instance was loaded.
		/// </summary>
		[NonSerialized]
		private FileInfo _fileInfo;

		#region Construction

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public SettingsProviderFile(SettingsProviderWorker settingsProviderWorker)
		{
			this._worker = settingsProviderWorker;
		}

		#endregion

		public ISettingsProviderWorker SettingsWorker
		{
			get { return this._worker; }
		}

		#region Internal properties

		/// <summary>
		/// Last modified time, used to check validity when reloading
		/// settings.
		/// </summary>
		internal DateTime? LastModifiedUtc;

		private static IClassFactory classFactory
		{
			get { return ClassFactory.Instance; }
		}

		#endregion

		#region Loading and Updating

		/// <summary>
		/// Load settings from the file given as argument.
		/// </summary>
		/// <param name="fileInfo">File settings shall be loaded from.</param>
		/// <returns>Returns a new instance. If the file did not exist,
		/// a new instance is created with default values.</returns>
		private SharedSettings Load(FileInfo fileInfo)
		{
			SharedSettings instance = null;

			if (fileInfo.Exists)
			{
				using (FileStream fs = fileInfo.OpenRead())
				{
					try
					{
						instance = (SharedSettings) Ser.Deserialize(fs);
					}
					catch
					{
						// FileLoadException will be thrown if file is empty
						// InvalidCastException will be thrown if file is corrupt
					}
					// Set after every read attempt, so an unreadable file is not read again
					// until it changes.
					this.LastModifiedUtc = fileInfo.LastWriteTimeUtc;
				}
			}

			if (instance == null)
			{
				instance = new SharedSettings();
				ClassFactory.Instance.Buildup(instance);
			}

			this._worker.Update(instance);
			// Kept even when the file did not exist, so Save later creates it here and server
			// responses are stored beside it.
			this._fileInfo = fileInfo;
			return instance;
		}

		private string RedirectedSharedDataFolder()
		{
			return this.ResolveFolderSetting("SharedDataFolder", null);
		}

		private string ResolveFolderSetting(string propertyKey, Converter<string, string> resolver)
		{
			ValueSet<object> folder = this._worker.ValueProvider.GetValue(new ValueKey(propertyKey));
			if (folder.HasValue)
			{
				string path = folder.Value as string;
				if (!string.IsNullOrEmpty(path))
				{
					if (resolver != null)
					{
						return resolver(path);
					}
                    
					return path;
				}
			}

			return null;
		}

		private string RedirectedDataFolder()
		{
			return this.ResolveFolderSetting("DataFolder", ResolveEnvironmentalPath);
		}

		private enum DataFolderMode
		{
			NoSharedData,
			IncludeSharedData
		}

		/// <summary>
		/// Returns a list of possible locations for shared data folder.
		/// </summary>
		/// <returns>Returns a new list containing possible locations of
		/// shared data folder, the order is important. Only one folder
		/// can be choosen</returns>
		private IEnumerable<KeyValuePair<string, bool>> DataFolderCandidates(DataFolderMode mode)
		{
			if(mode == DataFolderMode.IncludeSharedData)
			{
				// Unlike DataFolder, this setting is not passed through ResolveEnvironmentalPath.
				yield return new KeyValuePair<string, bool>(this.RedirectedSharedDataFolder(), false);
			}

			yield return new KeyValuePair<string, bool>(this.RedirectedDataFolder(), false);
			yield return new KeyValuePair<string, bool>(Path.Combine(
			                                            	Environment.GetFolderPath(
			                                            		Environment.SpecialFolder.ApplicationData),
			                                            	"SelveNor"), true);
		}

		public ISharedDataProvider SharedDataProvider
		{
			get
			{
				// The provider is created on first access and cached. If loading or opening the
				// configured type fails, FileSystemSharedDataProvider is used on the shared data
				// folder.
				if (this._provider == null)
				{
					Utils.TraceVerbose("Using SharedDataProviderClassName to dynamically load ISharedDataProvider");
					string typeName = this.CurrentSettings.GetStringPolicySetting(
						"SharedDataProviderClassName");
					if (!string.IsNullOrEmpty(typeName))
					{
						// throwOnError is false, so an unknown name returns null and falls through
						// to the default provider.
						Type new_type = Type.GetType(typeName, false, false);
						if (new_type == null)
						{
							Utils.TraceVerbose(string.Format(CultureInfo.CurrentCulture,
							                                 "Failed to load ISharedDataProvider from unknown type {0}",
							                                 new object[] {typeName}));
						}
						else
						{
							string argument = this.CurrentSettings.GetStringPolicySetting(
								"SharedDataProviderOpenArg");
							if (string.IsNullOrEmpty(argument))
							{
								// With no open argument, the provider is opened on the shared data
								// folder.
								argument = this.SharedDataFolder;
							}
							try
							{
								this._provider = (ISharedDataProvider) classFactory.CreatePolicy(new_type);
                                                    
								this._provider.Open(argument);
							}
							catch (Exception ex)
							{
								// A null provider here means construction or the cast failed.
								// Otherwise Open failed, and the instance is dropped so the
								// default provider replaces it.
								if (this._provider == null)
								{
									Utils.TraceError(string.Format(CultureInfo.CurrentCulture,
									                               "Failed to load ISharedDataProvider from type {0}",
									                               new object[] {typeName}));
								}
								else
								{
									Utils.TraceError(
										string.Format(CultureInfo.CurrentCulture,
										              "Failed to open ISharedDataProvider of type {0} with argument {1}",
										              new object[] {typeName, argument}));
									this._provider = null;
								}
								Utils.Trace(ex);
							}
						}
					}

					if (this._provider == null)
					{
						this._provider = new FileSystemSharedDataProvider();
						this._provider.Open(this.SharedDataFolder);
					}
				}

				return this._provider;
			}
		}

		#endregion

		#region Properties

		public string SharedDataFolder
		{
			// Resolved lazily and cached. If resolution throws, nothing is cached and the next
			// access tries again.
			get { return this._sharedDataFolder = this._sharedDataFolder ?? this.ResolveDataFolder(DataFolderMode.IncludeSharedData); }
		}

		/// <summary>
		/// Locates the data folder.
		/// </summary>
		/// <returns>Returns the path of a valid data folder, creating it
		/// if needed; throws <see cref="InvalidOperationException"/> if none
		/// could be found.</returns>
		private string ResolveDataFolder(DataFolderMode mode)
		{
			foreach (var candidate in this.DataFolderCandidates(mode))
			{
				try
				{
					if (candidate.Key == null)
					{
						continue;
					}

					DirectoryInfo dirInfo = new DirectoryInfo(candidate.Key);
					if (!dirInfo.Exists)
					{
						dirInfo.Create();
					}
					return candidate.Key;
				}
				catch (IOException)
				{
					// An IOException on a configured folder moves on to the next candidate, while
					// one on the AppData fallback is rethrown. Other exception types propagate at
					// once.
					if (candidate.Value)
						throw;
				}
			}
			throw new InvalidOperationException("Unable to locate data folder");
		}

		public string DataFolder
		{
			get { return this._dataFolder = this._dataFolder ?? this.ResolveDataFolder(DataFolderMode.NoSharedData); }
		}

		#endregion

		#region Saving and updating

		private void ReadLastPolicyXml(SharedSettings instance)
		{
			Uri uri = instance.ResolveUri();
			if (uri != null)
			{
				string filePath = this.GetServerXmlFilePath(uri);
				if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, external entities and DTD references in the stored
					// response are not fetched.
					doc.XmlResolver = null;
					doc.Load(filePath);
					this._worker.ValueProvider.UpdateXml(doc);
				}
			}
		}

		public void UpdateFromServerResponse(IResponseContentParser response, Uri requestUri)
		{
			// The settings are updated from the response first. A failed save is only traced, and
			// the in-memory update stays.
			XmlDocument doc = this._worker.UpdateFromXmlResponse(response);
			string filePath = "";
			try
			{
				filePath = this.GetServerXmlFilePath(requestUri);
				if (!string.IsNullOrEmpty(filePath))
				{
					doc.Save(filePath);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError("Unable to save settings to '" + filePath + "': " + ex);
			}
		}

		private string GetServerXmlFilePath(Uri serverUri)
		{
			// One file per host, stored beside the settings file. For example, host srv1 gives
			// "response_srv1.xml".
			return this.GetXmlFilePathByHostName("response_{0}.xml", serverUri.Host);
		}

		public string GetXmlFilePathByHostName(string fileNameMask, string hostName)
		{
			// Null until Load has run, and callers then skip reading or writing the file.
			if (this._fileInfo == null)
			{
				return null;
			}

			return Path.Combine(this._fileInfo.DirectoryName, GetXmlFileNameByHostName(fileNameMask, hostName));
		}

		public static string GetXmlFileNameByHostName(string fileNameMask, string hostName)
		{
			while (true)
			{
				int pos = hostName.IndexOfAny(Path.GetInvalidFileNameChars());
				if (pos <= 0)
				{
					break;
				}

				// Replaces every occurrence of that character. For example, "a:b:c" becomes
				// "a_b_c".
				hostName = hostName.Replace(hostName[pos], '_');
			}
			return string.Format(CultureInfo.CurrentCulture, fileNameMask, hostName);
		}

		[XmlIgnore]
		public bool NoSave { get; set; }

		private void InvokeSettingsUpdated()
		{
			if (this.SettingsUpdated != null)
			{
				this.SettingsUpdated(this.CurrentSettings, EventArgs.Empty);
			}
		}

		public event EventHandler SettingsUpdated;

		public void Save()
		{
			// When NoSave is set, nothing is written and SettingsUpdated is not raised.
			if (this.NoSave)
				return;

			SharedSettings instance = this.currentInstance;
			if (this._fileInfo != null && instance != null)
			{
				lock (lockObject)
				{
					// Up to four attempts with 500 ms between them, about 1.5 s in all. The fourth
					// IOException is rethrown.
					int retry = 0;
					while (true)
					{
						try
						{
							// Do not truncate the file, but writes to existing file blindly.
							// This could be thought to cause problems if the new data is less
							// than the old data. Yet the new data shall alawys be same size
							// so this shall not be a problem. But to prevent other problems
							// with   corrupt file content we set the length of the file after
							// the save.
							using (FileStream fs = File.Open(this._fileInfo.FullName, FileMode.OpenOrCreate,
							                                 FileAccess.ReadWrite))
							{
								Ser.Serialize(fs, instance);
								fs.SetLength(fs.Position);
								fs.Flush();
							}
							break;
						}
						catch (IOException)
						{
							if (retry >= 3)
								throw;

							Thread.Sleep(500);
						}
						++retry;
					}
				}

				this._fileInfo.Refresh();
				// Records the time of this process's own write so that CurrentSettings does not
				// take the save for an outside change and reload.
				this.LastModifiedUtc = this._fileInfo.LastWriteTimeUtc;
				this.InvokeSettingsUpdated();
			}
		}
		
		public static string ResolveEnvironmentalPath(string folderPath)
		{
			// Replaces %NAME% tokens, where NAME is one or more word characters. DESKTOP,
			// MYDOCUMENTS, APPDATA and LOCALAPPDATA map to special folders, ignoring case. Any
			// other name is read as an upper-cased environment variable, and an unknown or empty
			// one is left as written. For example, "%appdata%\X" becomes the roaming AppData path
			// followed by "\X".
			return Regex.Replace(folderPath, @"%(?<w>\w+)%", m =>
				{
					string value = m.Groups["w"].Value.ToUpperInvariant();
					switch (value)
					{
							// Special handling for various special folders
						case "DESKTOP":
							return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
						case "MYDOCUMENTS":
							return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
						case "APPDATA":
							return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
						case "LOCALAPPDATA":
							return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
						default:
							string result = Environment.GetEnvironmentVariable(value);
							if (!string.IsNullOrEmpty(result))
							{
								return result;
							}
							break;
					}

					return m.Value;
				});
		}

		#endregion

		#region Property CurrentSettings

		private SharedSettings _currentInstance;

		private SharedSettings currentInstance
		{
			get
			{
				return this._currentInstance;
			}

			set
			{
				if (value != null)
				{
					// Every instance stored here reads its values through the worker's value
					// provider.
					value.Settings = this._worker.ValueProvider;
				}
				this._currentInstance = value;
			}
		}

		public SharedSettings CurrentSettings
		{
			get
			{
				SharedSettings prev_instance = this.currentInstance;
				DateTime? prev_LastModifiedUtc = this.LastModifiedUtc;

				if (this.currentInstance != null && this._fileInfo != null)
				{
					this._fileInfo.Refresh();
					if (this._fileInfo.Exists)
					{
						// Reloads only when the write time differs from the last one recorded and
						// the file is not empty. An empty file keeps the current instance.
						if (this._fileInfo.LastWriteTimeUtc != this.LastModifiedUtc && this._fileInfo.Length > 0)
						{
							lock (this.InstanceLock)
							{
								if (this.currentInstance == prev_instance)
								{
									this.currentInstance = null;
								}
							}
						}
					}
				}

				SharedSettings result = this.currentInstance;
				if (result == null)
				{
					// Checked again inside the lock so that only one thread loads.
					lock (this.InstanceLock)
					{
						if (this.currentInstance == null)
						{
							// load here without trying for other possible data folders
							try
							{
								FileInfo fileInfo = new FileInfo(Path.Combine(
								                                 	this.DataFolder, "liquid.xml"));
								SharedSettings loadedInstance = this.Load(fileInfo);
								this.currentInstance = loadedInstance;
							}
							catch (IOException)
							{
								this.currentInstance = null;
							}
							catch (UnauthorizedAccessException)
							{
								this.currentInstance = null;
							}

							// When loading fails, the previous instance and its timestamp are
							// kept, or the policy default is used when there was none.
							if (this.currentInstance == null)
							{
								// We are unable to load for some reason, this should not 
								// happen as we already has a working environment at this
								// point of code; we try to use last working instance
								this.currentInstance = prev_instance ??
								                       classFactory.CreatePolicy<SharedSettings>();
								this.LastModifiedUtc = prev_LastModifiedUtc;
							}

							this.currentInstance.Settings = this._worker.ValueProvider;
							try
							{
								// A failure reading the stored server response is only traced, and
								// policies are still applied below.
								this.ReadLastPolicyXml(this.currentInstance);
							}
							catch ( Exception ex )
							{
								Utils.Trace( ex );
							}
							IPolicyWorker policyWorker = classFactory.CreatePolicy<IPolicyWorker>();
							policyWorker.Settings = this.currentInstance.Settings;
							policyWorker.UpdateSettingsFromPolicies(this.currentInstance);
						}
						result = this.currentInstance;
					}
					// Raised outside the lock whenever the instance was null on entry, even if
					// another thread did the load.
					this.InvokeSettingsUpdated();
				}

				return result;
			}
		}

		private readonly object InstanceLock = new object();

		#endregion
	}
}
