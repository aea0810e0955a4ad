/*
 * Tracks a resumable chunked upload of one local file: an id that can be set once, the file and
 * chunk size, timestamps, the result, and a map of chunks by index. CalculateChunks rebuilds the
 * chunks from the current file length and keeps those whose size still matches. The Chunks setter
 * restores a saved list, and SetChunkState updates one chunk. Every access to the map goes through
 * one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelveNor.FTA
{
	[Serializable]
	public class UploadAttachmentSession
	{
		private Guid id;

		public Guid Id
		{
			get { return id; }
			set
			{
				// The id can be assigned only while it is still empty; a second assignment throws,
				// even with the same value.
				if (id != Guid.Empty)
					throw new InvalidOperationException();
				id = value;
			}
		}
        
        public string ServiceInfoKey { get; set; }
		public string FileAlias { get; set; }
        public long ChunkLengthInBytes { get; set; }
		public string SourceFilePath { get; set; }

		public ChunkInfo[] CalculateChunks(ILocalFileProvider fileProvider)
		{
			if (fileProvider == null)
				throw new ArgumentNullException(nameof(fileProvider));
			// Returns null when chunking does not apply: no chunk length, a missing file, or a
			// file no larger than one chunk.
			if (ChunkLengthInBytes <= 0) return null;

			var localFile = fileProvider.GetFile(SourceFilePath);
			if (!localFile.Exists) return null;

			var fileLength = localFile.Length;
			if (ChunkLengthInBytes >= fileLength) return null;

			// For example, a 10,000-byte file with 4,000-byte chunks gives ceil(2.5) = 3 chunks,
			// indices 0 to 2, and the last one still carries Size 4,000.
			var chunkCount = (int)Math.Ceiling((double)fileLength / ChunkLengthInBytes);

			var newChunks = new Dictionary<int, ChunkInfo>();
			lock (allChunksLock)
			{
				for(var id = 0; id < chunkCount; id++)
				{
					// Reuse an existing chunk unless its size differs from the current chunk length
					var chunk = allChunks.ContainsKey(id) ? allChunks[id] : new ChunkInfo();
					// Chunks that are new or have a stale size restart as NotUploaded with the
					// current length.
					if (chunk.Element.Size != ChunkLengthInBytes)
					{
						chunk = new ChunkInfo
						{
							State = ChunkUploadState.NotUploaded,
							Element = new ChunkInfoElement
							{
								Id = id,
								Size = ChunkLengthInBytes
							}
						};
					}

					newChunks.Add(id, chunk);
				}

				// Rebuilding the map drops any indices past the new chunk count.
				allChunks.Clear();
				foreach (var pair in newChunks)
					allChunks[pair.Key] = pair.Value;

				return allChunks.Values.OrderBy(c => c.Element.Id).ToArray();
			}
		}

		public void SetChunkInfo(ChunkInfoElement[] collection)
		{
			if (collection == null)
			{
				Chunks = null;
				return;
			}

			var result = new List<ChunkInfo>();
			foreach (var item in collection)
			{
				result.Add(new ChunkInfo
				{
					Element = item,
					State = ChunkUploadState.Uploaded
				});
			}
			Chunks = result.ToArray();
		}

		public void SetChunkState(ChunkInfoElement element, ChunkUploadState state)
		{
			lock (allChunksLock)
			{
				// Unknown ids are ignored; the stored element is replaced along with the state.
				if (allChunks.ContainsKey(element.Id))
				{
					allChunks[element.Id] = new ChunkInfo
					{
						Element = element,
						State = state
					};
				}
			}
		}

		public ChunkInfo[] Chunks
		{
			get
			{
				lock (allChunksLock)
				{
					// Returns a copy in dictionary order, not sorted by id as CalculateChunks
					// returns.
					return new List<ChunkInfo>(allChunks.Values).ToArray();
				}
			}
			set
			{
				lock (allChunksLock)
				{
					allChunks.Clear();
					if (value != null)
					{
						foreach (var chunk in value)
						{
							var clonedChunk = chunk;

							// Reset the state to "NotUploaded" if it is still in "Uploading" state
							// This will occur when the previous session was terminated while uploading
							if (clonedChunk.State == ChunkUploadState.Uploading)
								clonedChunk.State = ChunkUploadState.NotUploaded;
							// Saved chunks with no size take the current chunk length.
							if (clonedChunk.Element.Size == 0)
							{
								var element = clonedChunk.Element;
								element.Size = ChunkLengthInBytes;
								clonedChunk.Element = element;
							}

							// A later entry with the same id overwrites an earlier one.
							allChunks[clonedChunk.Element.Id] = clonedChunk;
						}
					}
				}
			}
		}

		public UploadedAttachmentInfo UploadedAttachmentInfo { get; set; }
		public string UploadedAttachmentId { get { return UploadedAttachmentInfo?.Id; } }

		public DateTime UploadStartedUtc { get; set; }
		public DateTime LastUploadAttemptUtc { get; set; }
		public DateTime LastChunkUploadedUtc { get; set; }

		public DateTime? FinishedUploadUtc { get; set; }
		public ErrorInfo LastError { get; set; }

		public bool IsNew
		{
			get
			{
				lock (allChunksLock)
				{
					return allChunks.Count == 0;
				}
			}
		}

		public int ChunkCount
		{
			get { lock (allChunksLock) { return allChunks.Count; } }
		}

		public bool HasFinished
		{
			get
			{
				// Finished means both an uploaded attachment id and a finish time are set.
				if (string.IsNullOrEmpty(UploadedAttachmentId))
					return false;

				return FinishedUploadUtc.HasValue;
			}
		}

		public bool HasValue
		{
			get { return Id != Guid.Empty; }
		}

		private readonly Dictionary<int, ChunkInfo> allChunks = new Dictionary<int, ChunkInfo>();
		private readonly object allChunksLock = new object();
	}
}
