/*
 * Event data carrying an upload's file position and statistics. Both are fixed at construction and
 * exposed read-only.
 */
using System;

namespace SelveNor.FTA
{
	[Serializable]
	public class UploadFileEventArgs
		: EventArgs
	{
		private readonly FilePositionInfo _filePositionInfo;
		private readonly UploadStatistics _stats;

		public UploadFileEventArgs(FilePositionInfo info, UploadStatistics stats)
		{
			_filePositionInfo = info;
			_stats = stats;
		}

		public UploadStatistics Statistics
		{
			get { return _stats; }
		}

		public FilePositionInfo FilePositionInfo
		{
			get { return _filePositionInfo; }
		}
	}
}
