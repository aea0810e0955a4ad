/*
 * Describes an upload's source file and matches it against another one: the lengths must be equal,
 * and the hashes are compared only when both sides have one.
 */
using System;

namespace SelveNor.FTA
{
	[Serializable]
	public struct UploadAttachmentSourceInfo
	{
		public string SourceFilePath { get; set; }
		public long SourceFileLength { get; set; }
		public byte[] SourceHash { get; set; }

		public bool HasValue
		{
			get { return !string.IsNullOrEmpty(SourceFilePath); }
		}

		public bool IsSameAs(UploadAttachmentSourceInfo info)
		{
			return SourceFileLength == info.SourceFileLength
			    && (SourceHash == null || info.SourceHash == null || Utils.IsSame(SourceHash, info.SourceHash));
		}
	}
}
