/*
 * Describes one upload chunk by its index and size, paired with its upload state.
 */
using System;

namespace SelveNor.FTA
{
	[Serializable]
	public struct ChunkInfo
	{
		public ChunkInfoElement Element { get; set; }

		public ChunkUploadState State { get; set; }
	}

	[Serializable]
	public struct ChunkInfoElement
	{
		public int Id { get; set; }
		public long Size { get; set; }

		public long Start
		{
			// The offset assumes equal-sized chunks: Id 3 with Size 1000 starts at byte 3000.
			get { return Id*Size; }
		}
	}
}
