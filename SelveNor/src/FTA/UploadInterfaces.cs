/*
 * Sends a file, or one byte range of it, in one of two upload forms behind IUploadInterface. The
 * first is a raw octet-stream POST with chunk details in the query string. The second is a
 * multipart form-data POST whose fields and file part are written into a helper and then replayed
 * into the request stream. Both derive from ChunkUploadInterface, whose alias, number and count
 * come from SetChunkData and decide, through HasChunkInfo, whether chunk parameters are sent.
 * WriteFile must run before ContentLength and WriteTo, since both read what it stored or wrote.
 * FilePositionInfo.CalculateTotal merges progress reports for one file into one total.
 */
using System;
using System.Globalization;
using System.IO;

namespace SelveNor.FTA
{
    /// <summary>
    /// Implements interface for chunks uploads.
    /// </summary>
    class ChunkUploadInterface
    {
        protected string ChunkFileAlias { get; private set; }
        protected int ChunkNumber { get; private set; }
        protected int ChunkCount { get; private set; }

        public virtual void SetChunkData(string chunkFileAlias, int chunkNumber, int chunkCount)
        {
            ChunkFileAlias = chunkFileAlias;
            ChunkNumber = chunkNumber;
            ChunkCount = chunkCount;
        }

        /// <summary>
        /// Resets the chunk state so HasChunkInfo turns false and later URLs and fields use the
        /// plain, unchunked form.
        /// </summary>
        public void ClearChunkData()
        {
            ChunkFileAlias = null;
            ChunkNumber = 0;
            ChunkCount = 0;
        }

        /// <summary>
        /// Only the alias decides chunking; a chunk number or count of zero with a non-empty alias
        /// still counts as chunked.
        /// </summary>
        public bool HasChunkInfo => !string.IsNullOrEmpty(ChunkFileAlias);
        public string FileAlias { get; set; }
    }

    /// <summary>
    /// Implements binary upload interface.
    /// </summary>
    sealed class BinaryUploadInterface : ChunkUploadInterface, IUploadInterface
    {
        private readonly RequestStreamHelper helper;
        private readonly ILocalFileProvider _fileProvider;
        private readonly IContentEncodingService contentEncoding;
        private readonly SharedSettings currentSettings;
        /// <summary>
        /// Set by WriteFile and read by ContentLength and WriteTo; while it is null, ContentLength
        /// treats the file length as 0.
        /// </summary>
        private ILocalFileInfo fileInfo;
        private ChunkInfoElement? _chunkInfo;

        public BinaryUploadInterface(ClassUtilities classFactory, ILocalFileProvider fileProvider, IContentEncodingService contentEncodingService, SharedSettings settings)
        {
            helper = classFactory.Create<RequestStreamHelper>();
            _fileProvider = fileProvider;
            contentEncoding = contentEncodingService;
            currentSettings = settings;
        }

        public event EventHandler<UploadFileEventArgs> UploadFileInProgress
        {
            add { helper.UploadFileInProgress += value; }
            remove { helper.UploadFileInProgress -= value; }
        }

        /// <summary>
        /// Uses the stored ChunkNumber; CheckChunkRequestUrl builds the same URL for another
        /// chunk's Id.
        /// </summary>
        public string RequestUrl => GetRequestUrlByChunk(ChunkNumber);

        private string GetRequestUrlByChunk(int chunkNumber)
        {
            // Server feature flags choose the path: with both supported the URL starts with
            // "message/attachments/upload?filename=", with neither
            // "attachments/binary_upload?filename=".
            string uploadUrl = currentSettings.IsFeatureSupported(SelveNorServerFeature.UniformUploadUrl) ? "upload" : "binary_upload";
            string attachmentUrl = currentSettings.IsFeatureSupported(SelveNorServerFeature.MessageAttachmentUrl) ? "message/attachments" : "attachments";

            var url = attachmentUrl + "/" + uploadUrl + "?filename=" + EscapeUriData(FileAlias);

            if (HasChunkInfo)
            {
                // For chunk 2 of 4 this appends
                // "&name=<alias>&chunks=4&chunk=2&content_type=<type>", the type being looked up
                // by the helper from FileAlias, not from the chunk alias.
                url += string.Format(CultureInfo.InvariantCulture, "&name={0}&chunks={1}&chunk={2}&content_type={3}",
                                     EscapeUriData(ChunkFileAlias ?? FileAlias), ChunkCount, chunkNumber,
                                     EscapeUriData(helper.GetMimeType(FileAlias)));
            }
            else
            {
                // Without chunk data the name parameter repeats the escaped FileAlias.
                url += string.Format(@"&name={0}", EscapeUriData(FileAlias));
            }

            return url;
        }

        public string CheckChunkRequestUrl(ChunkInfoElement chunkInfo)
        {
            return GetRequestUrlByChunk(chunkInfo.Id);
        }

        /// <summary>
        /// Null or empty input yields an empty string, so the parameter is still sent with no value
        /// instead of Uri.EscapeDataString throwing on null; "a b" becomes "a%20b".
        /// </summary>
        private static string EscapeUriData(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                return Uri.EscapeDataString(data);
            }
            return "";
        }

        public void UpdateRequest(IHttpRequestService request)
        {
            request.ContentType = "application/octet-stream";
            request.Method = "POST";
        }

        public bool Canceled => helper.Canceled;

        /// <summary>
        /// Only looks up the file and remembers the chunk range; no body is written here, WriteTo
        /// sends it.
        /// </summary>
        public void WriteFile(string sourceFilePath, ChunkInfoElement? chunkInfo)
        {
            fileInfo = _fileProvider.GetFile(sourceFilePath);
            _chunkInfo = chunkInfo;
        }

        public UploadedAttachmentInfo ReadAttachmentInfo(HttpResponseData httpResponseData)
        {
            return UploaderUtilities.ReadResponseAttachmentInfo(contentEncoding, httpResponseData, currentSettings);
        }

        public void WriteTo(Stream stream)
        {
            helper.WriteInner(stream, fileInfo, _chunkInfo);
        }

        public void Dispose()
        {
            helper.Dispose();
        }

        public CancelUploadHandler CancelUploadHandler { get { return helper.CancelUploadHandler; } set { helper.CancelUploadHandler = value; } }
        public long ContentLength
        {
            get
            {
                long fileLength = fileInfo?.Length ?? 0;
                if (_chunkInfo != null)
                {
                    var value = _chunkInfo.Value;
                    // Caps the chunk at the bytes left in the file: a 1000-byte file with a chunk
                    // at 800 of size 512 gives min(512, 200) = 200.
                    var chunkLength = Math.Min(value.Size, fileLength - value.Start);
                    if (chunkLength > 0) // if chunk length calculated correctly
                        return chunkLength;
                    // A zero or negative result falls back to the declared size; with fileInfo
                    // null, fileLength is 0, so start 0 and size 512 give min(512, 0) = 0 and 512
                    // is returned.
                    return value.Size;// use standard chunk size
                }
                return fileLength;
            }
        }
    }

    /// <summary>
    /// implements multipart upload interface.
    /// </summary>
    sealed class MultipartUploadInterface : ChunkUploadInterface, IUploadInterface
    {
        private readonly MultipartRequestStreamHelper helper;
        public MultipartUploadInterface(ClassUtilities classFactory)
        {
            helper = classFactory.Create<MultipartRequestStreamHelper>();
            // Set right after creation, before any field or file is written into the helper.
            helper.EmulationMode = true;
        }

        public UploadedAttachmentInfo ReadAttachmentInfo(HttpResponseData httpResponseData)
        {
            // The raw response body becomes the attachment Id, with no parsing or encoding
            // service.
            return new UploadedAttachmentInfo() { Id = httpResponseData.Response };
        }

        public void Dispose()
        {
            helper.Dispose();
        }

        public string RequestUrl => "attachments";

        public void UpdateRequest(IHttpRequestService request)
        {
            // The boundary comes from the helper so the header matches the part separators it
            // writes.
            request.ContentType = "multipart/form-data; boundary=" + helper.Boundary;
            request.Method = "POST";
        }

        public CancelUploadHandler CancelUploadHandler { get { return helper.CancelUploadHandler; } set { helper.CancelUploadHandler = value; } }

        /// <summary>
        /// Writes chunk fields first, then the file part, then closes the body unless canceled; the
        /// name field carries FileAlias while the file part is named with the suffixed chunk alias.
        /// </summary>
        public void WriteFile(string sourceFilePath, ChunkInfoElement? chunkInfo)
        {
            if (HasChunkInfo)
            {
                helper.WriteField("chunk", ChunkNumber.ToString(CultureInfo.InvariantCulture));
                helper.WriteField("chunks", ChunkCount.ToString(CultureInfo.InvariantCulture));
                helper.WriteField("name", FileAlias);
            }
            helper.WriteFile("Filedata", sourceFilePath, ChunkFileAlias ?? FileAlias, chunkInfo);
            if (!helper.Canceled)
            {
                helper.CloseWriter();
            }
        }

        public bool Canceled => helper.Canceled;
        /// <summary>
        /// Computed by the helper over what WriteFile wrote, so it is meaningful only after
        /// WriteFile.
        /// </summary>
        public long ContentLength => helper.GetContentLength();

        public event EventHandler<UploadFileEventArgs> UploadFileInProgress
        {
            add { helper.UploadFileInProgress += value; }
            remove { helper.UploadFileInProgress -= value; }
        }

        public void WriteTo(Stream stream)
        {
            helper.Replay(stream);
        }

        public override void SetChunkData(string chunkFileAlias, int chunkNumber, int chunkCount)
        {
            // Appends a two-digit chunk suffix: alias "report.pdf" with chunk 3 becomes
            // "report.pdf.03", chunk 12 "report.pdf.12", chunk 100 "report.pdf.100"; a null alias
            // still yields ".03", so HasChunkInfo turns true.
            base.SetChunkData(chunkFileAlias + "." + chunkNumber.ToString("00", CultureInfo.InvariantCulture), chunkNumber, chunkCount);
        }

        public string CheckChunkRequestUrl(ChunkInfoElement chunkInfo)
        {
            // Returns null because this form builds no per-chunk URL.
            return null;
        }
    }

    /// <summary>
    /// Represents chunk upload state
    /// </summary>
    [Serializable]
    public struct FilePositionInfo
    {
        public string FilePath { get; set; }

        public long FileLength { get; set; }

        public long ChunkStart { get; set; }

        public long ChunkUploadedBytes { get; set; }

        /// <summary>
        /// Calculates sum of data bytes uploaded using FilePositionInfo value pairs.
        /// </summary>
        /// <param name="source">Collection of FilePositionInfo values.</param>
        public static FilePositionInfo CalculateTotal(System.Collections.Generic.IEnumerable<FilePositionInfo> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            FilePositionInfo total = new FilePositionInfo();
            // Maps each distinct chunk start to the largest uploaded count seen for it, so
            // repeated reports for one chunk count once.
            System.Collections.Generic.Dictionary<long, long> starts = new System.Collections.Generic.Dictionary<long, long>();

            foreach (FilePositionInfo info in source)
            {
                if (total.FilePath == null)
                {
                    total.FilePath = info.FilePath;
                    total.ChunkStart = info.ChunkStart;
                }
                else if (total.FilePath != info.FilePath)
                {
                    // All reports must share one path and any other path throws; an empty source
                    // returns a total with a null path and zeros.
                    throw new InvalidOperationException();
                }

                long bytesUploaded = info.ChunkUploadedBytes;
                if (!starts.ContainsKey(info.ChunkStart) || starts[info.ChunkStart] < bytesUploaded)
                {
                    starts[info.ChunkStart] = bytesUploaded;
                }

                // The total takes the largest reported file length and the smallest chunk start.
                if (total.FileLength < info.FileLength)
                    total.FileLength = info.FileLength;
                if (total.ChunkStart > info.ChunkStart)
                    total.ChunkStart = info.ChunkStart;
            }
            var list = new System.Collections.Generic.List<long>(starts.Keys);
            list.Sort();

            long realUploaded;
            if (list.Count >= 1)
            {
                // Bytes before the lowest start are counted as already uploaded, and the file
                // length is appended as the end of the last range.
                realUploaded = list[0];
                list.Add(total.FileLength);
                for (int i = 0; i < list.Count - 1; i++)
                {
                    long from = list[i];
                    var val = starts[from];
                    long newFrom = list[i + 1];
                    // Each start adds its bytes capped at the gap to the next start: file 300 with
                    // {0:100, 100:80} gives 0 + min(100, 100) + min(80, 200) = 180; with a lowest
                    // start of 50 the sum begins at 50.
                    realUploaded += Math.Min(val, newFrom - from);
                }
            }
            else
            {
                realUploaded = 0;
            }
            total.ChunkUploadedBytes = realUploaded;

            return total;
        }
    }
}
