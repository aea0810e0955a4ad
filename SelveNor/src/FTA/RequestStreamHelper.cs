/*
 * Copies a local file, or one byte range of it, into a target stream in fixed-size blocks, raising
 * a progress event along the way and stopping early when a per-file cancel check says so. Event
 * handlers live in a delegate list made by the injected factory, and that list is disposed with
 * the helper. WriteInner reads the buffer size from settings and seeks to the chunk start. It then
 * loops through read, report and write until the range or the file runs out, and flushes only when
 * the copy was not canceled.
 */
namespace SelveNor.FTA {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using SelveNor.FTA.Delegates;

  // wraps the complex request content upload sequence
  internal class RequestStreamHelper : IDisposable {

    /// <summary>
    /// A single static key shared by all instances; it selects this event's handlers inside each
    /// instance's own delegate list.
    /// </summary>
    private static object uploadFileInProgressEventKey = new object();
    public event EventHandler<UploadFileEventArgs> UploadFileInProgress {
      add {
        this.events.Add(RequestStreamHelper.uploadFileInProgressEventKey, value);
      }
      remove {
        this.events.Remove(RequestStreamHelper.uploadFileInProgressEventKey, value);
      }
    }

    public string GetMimeType(string fileName) {

      if (!string.IsNullOrEmpty(fileName)) {
        return this.mimeDatabase.GetMimeTypeByFilePath(fileName);
      }

      // Null or empty names get an empty string without calling the mime database.
      return "";
    }

    private readonly IDelegateListProvider events;
    private readonly ISelveNorServiceRequestSettings _settings;
    private readonly IMimeDatabase mimeDatabase;

    public RequestStreamHelper(ISelveNorServiceRequestSettings settings, IFactory<IDelegateListProvider> eventsFactory, IMimeDatabase mimeDatabase) {
      this._settings = settings;
      this.events = eventsFactory.Create();
      this.mimeDatabase = mimeDatabase;
    }

    /// <summary>
    /// Handler delegate for cancel requests per file.
    /// </summary>
    public CancelUploadHandler CancelUploadHandler {
      get;
      set;
    }

    public void Dispose() {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        this.events.Dispose();
      }
    }

    /// <summary>
    /// Only ever set to true and never reset, so once canceled, any later WriteInner call on the
    /// same instance breaks out of the loop before reading.
    /// </summary>
    public bool Canceled {
      get;
      private set;
    }

    /// <summary>
    /// Writes the HTTP POST content using given multipart/form-data <see cref="Stream"/>
    /// </summary>
    /// <param name="stream">Target stream to use for the content </param>
    /// <param name="localFile"><see cref="ILocalFileInfo"/> for the data to HTTP POST</param>
    /// <param name="chunk">Optional part of the file to write</param>
    public void WriteInner(Stream stream, ILocalFileInfo localFile, ChunkInfoElement? chunk) {

      // The setting is in KB; a missing or non-positive value becomes 256, then it is clamped to
      // 16..100000. For example, 8 becomes 16, which gives a 16384-byte buffer on a 32-bit process
      // and 32768 bytes on a 64-bit one.
      int fileBuffSize = this._settings.Settings.GetValueInt32((ValueKey)"BufferSizeKB").GetValueOrDefault((int?)0) ?? 0;

      if (fileBuffSize <= 0) {
        fileBuffSize = 256;
      }

      if (fileBuffSize < 16) {
        // minimum 16kb
        fileBuffSize = 16;
      } else {

        if (fileBuffSize > 100000) {
          // max 100MB memory
          fileBuffSize = 100000;
        }
      }

      // x64 = 2x buffer!
      var fileArray = new byte[1024 * fileBuffSize * (IntPtr.Size == 4 ? 1 : 2)];

      using (Stream byteStream = localFile.OpenRead()) {

        if (chunk.HasValue) {
          if (chunk.Value.Start > 0) {
            byteStream.Seek(chunk.Value.Start, SeekOrigin.Begin);
          }
        }

        // The hint is 1% of the whole file length, even when only a chunk is sent. Because the
        // threshold starts at 0, the first block always raises an event.
        long streamHint = byteStream.Length / 100; // progress "hint" at each 1%
        long eventThreshold = 0;
        DateTime eventMaximumNext = DateTime.Now;
        long uploaded = 0;
        long prevUploaded = 0;
        DateTime prevStamp = DateTime.Now;

        while (true) {

          if (this.CancelUploadHandler != null) {
            if (this.CancelUploadHandler(localFile.FilePath)) {
              this.Canceled = true;
            }
          }

          if (this.Canceled) {
            break;
          }

          var len = fileArray.Length;

          if (chunk.HasValue) {
            // This is the number of bytes left in the chunk, so the last read is trimmed. For
            // example, Start 1000, Size 500 and Position 1200 give 300. Max keeps it at zero or
            // above, so the len check ends the loop once the range is done.
            long toRead = Math.Max(0, chunk.Value.Start + chunk.Value.Size - byteStream.Position);

            if (toRead < len) {
              len = (int)toRead;
            }
          }

          if (len <= 0) {
            break;
          }

          var read = (uint)byteStream.Read(fileArray, 0, len);

          // A zero-byte first read throws, which also happens when a chunk starts at or past the
          // end of the file.
          if ((read == 0) && (uploaded == 0)) {
            throw new FileNotFoundException("Empty files cannot be uploaded", localFile.FilePath);
          }

          uploaded += read;

          // invoke the event handler if uploaded so far is >= than expected for this OR >= 5 secs has passed
          var h = (EventHandler<UploadFileEventArgs>)this.events[RequestStreamHelper.uploadFileInProgressEventKey];
          if (h != null) {

            if ((uploaded >= eventThreshold) || (DateTime.Now >= eventMaximumNext)) {

              // The rate uses the bytes and seconds since the previous event, not since the start.
              long transferred = Math.Max(0, uploaded - prevUploaded);
              var duration = DateTime.Now.Subtract(prevStamp).TotalSeconds;

              long bytesPerSecond;

              if ((transferred == 0) || (duration <= 0)) {
                bytesPerSecond = 0;
              } else {

                try {
                  bytesPerSecond = (long)(transferred / duration);
                } catch {
                  bytesPerSecond = 0;
                }
              }

              prevUploaded = uploaded;
              prevStamp = DateTime.Now;

              var localinfo = new FilePositionInfo() {
                FilePath = localFile.FilePath,
                FileLength = byteStream.Length,
                ChunkUploadedBytes = byteStream.Position,
              };

              // For chunks, the reported progress is relative to the chunk start; otherwise it is
              // the absolute file position.
              if (chunk.HasValue) {
                localinfo.ChunkStart = chunk.Value.Start;
                localinfo.ChunkUploadedBytes = byteStream.Position - localinfo.ChunkStart;
              }

              h(null, new UploadFileEventArgs(localinfo,
                new UploadStatistics(
                  transferred,
                  bytesPerSecond)));

              eventThreshold += streamHint;
              eventMaximumNext = DateTime.Now.AddSeconds(5);
            }
          }

          // The progress check runs before this break, so the final zero-byte read can still raise
          // an event.
          if (read == 0) {
            break; // no more data to read
          }

          stream.Write(fileArray, 0, (int)read);
        }

      }

      // A canceled copy skips the flush and leaves the target stream as it is.
      if (this.Canceled == false) {
        stream.Flush();
      }
    }

  }
}
