using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using SelveNor.Settings;

namespace SelveNor.FTA
{
	/// <summary>
	/// Creates the upload session store kept in "uploadsessions.xml" in the settings data folder.
	/// </summary>
	public class UploadSessionStorageXmlFactory : IFactory<IUploadAttachmentState>
	{
		private const string FileName = "uploadsessions.xml";

		public IClassFactory DependencyFactory { get; set; }

		public IUploadAttachmentState Create()
		{
			IClassFactory factory = this.DependencyFactory ?? ClassFactory.Instance;
			ISettingsProvider settingsProvider = factory.CreatePolicy<ISettingsProvider>();
			SettingsProviderFile fileProvider = settingsProvider as SettingsProviderFile ?? WindowsClassFactory.Instance.SettingsProvider;
			return new UploadSessionStorageXml(Path.Combine(fileProvider.DataFolder, FileName), settingsProvider);
		}
	}

	/// <summary>
	/// Keeps the upload sessions of each source file in an XML file, so that an interrupted upload
	/// can go on from its last uploaded chunk. The file is read before and written after every
	/// change, so several processes share it.
	/// </summary>
	public class UploadSessionStorageXml : IUploadAttachmentState
	{
		/// <summary>
		/// Root element of the file.
		/// </summary>
		[XmlRoot("UploadSessions")]
		public class StorageData
		{
			[XmlElement("Source")]
			public UploadSessionInProgressInfoElement[] Sources { get; set; }
		}

		private static readonly XmlSerializer Ser = new XmlSerializer(typeof(StorageData), IgnoreLiveView());
		private static readonly object lockObject = new object();

		private readonly string _filePath;
		private readonly ISettingsProvider _settingsProvider;

		public UploadSessionStorageXml(string filePath, ISettingsProvider settingsProvider)
		{
			this._filePath = filePath;
			this._settingsProvider = settingsProvider;
		}

		private static XmlAttributeOverrides IgnoreLiveView()
		{
			// AllSessions is a live view of Sessions, not data of its own.
			XmlAttributeOverrides overrides = new XmlAttributeOverrides();
			overrides.Add(typeof(UploadSessionInProgressInfoElement), "AllSessions", new XmlAttributes { XmlIgnore = true });
			return overrides;
		}

		private static string GetServiceInfoKey(ISelveNorServiceRequestSettings settings)
		{
			// Sessions belong to a server and the user signed in there.
			return (settings.UrlFragment + "/" + settings.UserName).ToLowerInvariant();
		}

		public string CurrentServiceInfoKey
		{
			get { return GetServiceInfoKey(this._settingsProvider.CurrentSettings); }
		}

		public bool IsCompatibleServiceInfoKey(ISelveNorServiceRequestSettings settings)
		{
			return GetServiceInfoKey(settings) == this.CurrentServiceInfoKey;
		}

		public UploadAttachmentSession[] GetAllSessions(string sourceFilePath)
		{
			UploadAttachmentSession[] result = null;
			this.Change(sources => result = FindSource(sources, sourceFilePath).Sessions);
			return result;
		}

		public UploadAttachmentSession CreateNewSession(string sourceFilePath)
		{
			UploadAttachmentSession session = null;
			this.Change(sources => session = AddNewSession(FindSource(sources, sourceFilePath), sourceFilePath));
			return session;
		}

		public UploadAttachmentSession PickOrCreateSession(string sourceFilePath, string fileAlias, bool includeFinished)
		{
			UploadAttachmentSession session = null;
			string key = this.CurrentServiceInfoKey;
			this.Change(sources =>
				{
					UploadSessionInProgressInfoElement source = FindSource(sources, sourceFilePath);
					// The most recently tried matching session is taken up again.
					session = source.AllSessions
						.Where(s => s.ServiceInfoKey == key
						            && string.Equals(s.FileAlias, fileAlias, StringComparison.OrdinalIgnoreCase)
						            && (includeFinished || !s.HasFinished))
						.OrderByDescending(s => s.LastUploadAttemptUtc)
						.FirstOrDefault();
					if (session == null)
					{
						session = AddNewSession(source, sourceFilePath);
						session.FileAlias = fileAlias;
					}
				});
			return session;
		}

		public void DropCachedInfo(string sourceFilePath)
		{
			this.Change(sources => sources.Remove(FindSource(sources, sourceFilePath)));
		}

		public void RecordUploadAttempt(UploadAttachmentSession session, ChunkInfoElement? chunkInfo)
		{
			session.LastUploadAttemptUtc = DateTime.UtcNow;
			if (chunkInfo.HasValue)
			{
				// Stored as Uploading; a session read back in that state starts the chunk again.
				session.SetChunkState(chunkInfo.Value, ChunkUploadState.Uploading);
			}
			this.UpdateSession(session);
		}

		public void UpdateSession(UploadAttachmentSession session)
		{
			this.Change(sources => FindSource(sources, session.SourceFilePath).AddSession(session));
		}

		public void DropAttachment(string attachmentId)
		{
			this.Change(sources =>
				{
					foreach (UploadSessionInProgressInfoElement source in sources)
					{
						source.RemoveSessions(s => s.UploadedAttachmentId == attachmentId);
					}
				});
		}

		private UploadAttachmentSession AddNewSession(UploadSessionInProgressInfoElement source, string sourceFilePath)
		{
			UploadAttachmentSession session = new UploadAttachmentSession
			{
				Id = Guid.NewGuid(),
				SourceFilePath = sourceFilePath,
				ServiceInfoKey = this.CurrentServiceInfoKey,
				UploadStartedUtc = DateTime.UtcNow
			};
			source.AddSession(session);
			return session;
		}

		/// <summary>
		/// Finds the entry of the source file, adding one when there is none. The sessions of a file
		/// whose length changed since they were stored are dropped.
		/// </summary>
		private static UploadSessionInProgressInfoElement FindSource(List<UploadSessionInProgressInfoElement> sources, string sourceFilePath)
		{
			string fullPath = Path.GetFullPath(sourceFilePath);
			FileInfo file = new FileInfo(fullPath);
			UploadAttachmentSourceInfo current = new UploadAttachmentSourceInfo
			{
				SourceFilePath = fullPath,
				SourceFileLength = file.Exists ? file.Length : 0
			};

			UploadSessionInProgressInfoElement source = sources.FirstOrDefault(
				s => string.Equals(s.SourceInfo.SourceFilePath, fullPath, StringComparison.OrdinalIgnoreCase));
			if (source != null && !source.SourceInfo.IsSameAs(current))
			{
				sources.Remove(source);
				source = null;
			}
			if (source == null)
			{
				source = new UploadSessionInProgressInfoElement { SourceInfo = current };
				sources.Add(source);
			}
			return source;
		}

		/// <summary>
		/// Reads the file, applies the change and writes the file back (entries without sessions
		/// are left out), under a lock shared by the process and with the file held exclusively.
		/// </summary>
		private void Change(Action<List<UploadSessionInProgressInfoElement>> change)
		{
			lock (lockObject)
			{
				int retry = 0;
				while (true)
				{
					try
					{
						using (FileStream fs = new FileStream(this._filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
						{
							List<UploadSessionInProgressInfoElement> sources = new List<UploadSessionInProgressInfoElement>();
							if (fs.Length > 0)
							{
								try
								{
									sources.AddRange(((StorageData)Ser.Deserialize(fs)).Sources ?? new UploadSessionInProgressInfoElement[0]);
								}
								catch (InvalidOperationException ex)
								{
									// A corrupt file loses its sessions; those uploads start again.
									Utils.Trace(ex);
								}
							}

							change(sources);

							fs.Position = 0;
							Ser.Serialize(fs, new StorageData { Sources = sources.Where(s => s.HasSessions).ToArray() });
							fs.SetLength(fs.Position);
						}
						return;
					}
					catch (IOException)
					{
						// Another process holds the file.
						if (retry >= 3)
							throw;
						Thread.Sleep(500);
					}
					++retry;
				}
			}
		}
	}
}
