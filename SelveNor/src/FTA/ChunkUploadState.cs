/*
 * Tracks one chunk's upload progress, with values 0 to 2 in declaration order.
 */
namespace SelveNor.FTA {
	public enum ChunkUploadState {
		NotUploaded,
		Uploading,
		Uploaded,
	}
}
