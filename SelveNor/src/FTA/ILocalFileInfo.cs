/*
 * Abstracts a local file through its existence, length, name parts and a read stream, and picks
 * one entry from a set of uploaded attachments.
 */
using System.IO;
using System.Collections.Generic;

namespace SelveNor.FTA {
	public interface ILocalFileInfo {

		UploadedAttachmentInfo PickAttachment(IEnumerable<UploadedAttachmentInfo> source);

		Stream OpenRead();

		bool Exists { get; }

		long Length { get; }

		string FileName { get; }

		string FilePath { get; }

		string FileExtension { get; }

	}
}
