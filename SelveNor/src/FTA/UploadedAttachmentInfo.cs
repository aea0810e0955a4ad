/*
 * Holds an uploaded attachment's server-side details as settable properties with no logic of its
 * own, so it can be serialized and stored inside an upload session.
 */
using System;

namespace SelveNor.FTA
{
	[Serializable]
	public class UploadedAttachmentInfo
	{
		/// <summary>
		/// UploadAttachmentSession.HasFinished treats a null or empty Id here as not finished.
		/// </summary>
		public string Id { get; set; }
		public string FileName { get; set; }
		public long Size { get; set; }
		public string ContentType { get; set; }
		public string Checksum { get; set; }
		public string Crc32 { get; set; }

		/// <summary>
		/// Null means the server has not reported this state.
		/// </summary>
		public bool? IsAvailable { get; set; }
		public bool? IsAvInfected { get; set; }
		public bool? IsAssembled { get; set; }
		public bool? IsProcessed { get; set; }
		public string AvInfoMessage { get; set; }

		public HashAlgorithm HashAlgorithm { get; set; }
	}
}
