/*
 * Declares a progress callback that receives a file position and upload statistics.
 */
namespace SelveNor.FTA {
	public delegate void UploadAttachmentCallback(FilePositionInfo fileInfo, UploadStatistics statistics);
}
