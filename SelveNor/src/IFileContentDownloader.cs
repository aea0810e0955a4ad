/*
 * Downloads text lines from an address, gated by switches for local and internet sources.
 */
namespace SelveNor
{
	public interface IFileContentDownloader
	{
		bool AllowLocalFileSystem { get; set; }
		bool AllowInternetAddresses { get; set; }
		string[] DownloadStringContent(string address);
	}
}
