/*
 * Builds a multipart/form-data request body. In emulation mode, fields and file headers go to an
 * in-memory buffer, file contents are skipped, and each part is recorded. GetContentLength can
 * then add file or chunk sizes to the buffered length, which is captured when the writer is
 * closed. Replay writes the recorded parts to the real stream, plain fields first and files after,
 * and ends with the closing boundary.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SelveNor.FTA
{
	internal class MultipartRequestStreamHelper : RequestStreamHelper
	{
		private readonly ILocalFileProvider fileProvider;
		private readonly IExceptionFactory exceptionFactory;
		private MemoryStream _writerStream;
		private StreamWriter _writer;
		private long _lastLength;
		private bool _autoClose;
		private bool _emulationMode;

		/// <summary>
		/// The boundary varies per instance because it is the current clock tick count in hex.
		/// </summary>
		public readonly string Boundary = "----------" + System.DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);
		private readonly List<FieldData> _allFields = new List<FieldData>();

		public MultipartRequestStreamHelper(ISelveNorServiceRequestSettings settings, IMimeDatabase mimeDatabase, ILocalFileProvider fileProvider, IFactory<IDelegateListProvider> eventsFactory, IExceptionFactory exceptionFactory) : base(settings, eventsFactory, mimeDatabase)
		{
			_writerStream = new MemoryStream();
			_writer = new StreamWriter(_writerStream);
			_autoClose = true;
			this.fileProvider = fileProvider;
			this.exceptionFactory = exceptionFactory;
		}

		/// <summary>
		/// Writes the closing "--boundary--" unless canceled; in emulation mode the stream position
		/// at that point is the length of everything except file contents. The writer is disposed
		/// only when it owns the in-memory stream; a writer over a replay target is dropped without
		/// disposing that target.
		/// </summary>
		public void CloseWriter()
		{
			if (_writer != null)
			{
				if (!Canceled)
				{
					_writer.Write("--");
					_writer.Write(Boundary);
					_writer.Write("--");
					_writer.Flush();

					// In emulation mode - remember the length of the stream
					if (_emulationMode)
						_lastLength = _writer.BaseStream.Position;
				}

				if (_autoClose)
				{
					_writer.Flush();
					_writer.Dispose();
				}
				_writer = null;
			}
			if (_writerStream != null)
			{
				_writerStream.Dispose();
				_writerStream = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			
			if (disposing)
				CloseWriter();
		}

		/// <summary>
		/// Throws if a writer is still open, so CloseWriter must run before Replay.
		/// </summary>
		private void SetWriter(Stream s)
		{
			if (_writer != null)
				throw new System.InvalidOperationException();

			_writer = new StreamWriter(s);
			_autoClose = false;
		}

		public void Replay(Stream newStream)
		{
			// Emulation is switched off first so replayed parts are not recorded again and file
			// contents are actually streamed.
			_emulationMode = false;
			_autoClose = false;
			SetWriter(newStream);
			foreach (var field in _allFields)
			{
				if (string.IsNullOrEmpty(field.FilePath))
					WriteField(field.FieldName, field.FieldValue);
			}
			foreach (var field in _allFields)
			{
				if (!string.IsNullOrEmpty(field.FilePath))
					WriteFile(field.FieldName, field.FilePath, field.FieldValue, field.ChunkInfo);
			}
			CloseWriter();
		}
		
		private void WriteFieldHeader(string name)
		{
			_writer.Write("--");
			_writer.Write(Boundary);
			_writer.Write("\r\n" + "Content-Disposition: form-data; name=\"");
			_writer.Write(Utils.HtmlEncode(name));
			_writer.Write("\"");
		}

		public void WriteField(string name, string value)
		{
			WriteFieldHeader(name);
			_writer.Write("\r\n\r\n");
			_writer.Write(Utils.HtmlEncode(value));
			_writer.Write("\r\n");

			if (_emulationMode)
			{
				var field = new FieldData
				{
					FieldName = name,
					FieldValue = value
				};
				_allFields.Add(field);
			}
		}

		public bool EmulationMode
		{
			get { return _emulationMode; }
			set { _emulationMode = value; }
		}

		public void WriteFile(string fieldName, string filePath)
		{
			var localFile = fileProvider.GetFile(filePath);
			
			WriteFile(fieldName, localFile, localFile.FileName, null);
		}

		/// <summary>
		/// Adds to the length recorded by CloseWriter, for each file part, its chunk size if
		/// chunked, otherwise the local file length; missing or empty files add nothing. This is
		/// only meaningful after an emulation pass has been closed.
		/// </summary>
		public long GetContentLength()
		{
			var length = _lastLength;

			// Determine local file size
			foreach (var field in _allFields)
			{
				if (string.IsNullOrEmpty(field.FilePath))
					continue;

				if (field.ChunkInfo != null)
				{
					length += field.ChunkInfo.Value.Size;
				}
				else
				{
					var file = fileProvider.GetFile(field.FilePath);
					var fileSize = file != null ? file.Length : 0;

					if (fileSize > 0)
						length += fileSize;
				}
			}

			return length;
		}

		public void WriteFile(string fieldName, string filePath, string alias, ChunkInfoElement? chunk)
		{
			var localFile = fileProvider.GetFile(filePath);

			WriteFile(fieldName, localFile, alias, chunk);
		}

		public void WriteFile(string fieldName, ILocalFileInfo localFile, string alias, ChunkInfoElement? chunk)
		{
			if (!localFile.Exists)
				throw exceptionFactory.CreateFileNotFoundException(localFile);
			
			_writer.Write("--");
			_writer.Write(Boundary);
			_writer.Write("\r\n" + "Content-Disposition: form-data; name=\"");
			_writer.Write(Utils.HtmlEncode(fieldName));
			_writer.Write("\"");
			_writer.Write("; filename=\"");
			_writer.Write(alias);
			_writer.Write("\"");
			_writer.Write("\r\n");
			_writer.Write("Content-Type: ");
			_writer.Write(GetMimeType(alias));
			_writer.Write("\r\n\r\n");
			_writer.Flush();

			// Outside emulation, file bytes are copied straight into the underlying stream, so the
			// writer is flushed first to keep the header bytes ahead of the content.
			if (!EmulationMode)
			{
				_writer.Flush();
				WriteInner(_writer.BaseStream, localFile, chunk);
				_writer.Flush();
			}
			else
			{
				var field = new FieldData
				{
					FieldName = fieldName,
					FilePath = localFile.FilePath,
					FieldValue = alias,
					ChunkInfo = chunk
				};
				_allFields.Add(field);
			}
			_writer.Write("\r\n");
		}

		private struct FieldData
		{
			public string FieldName;
			public string FilePath;
			public string FieldValue;
			public ChunkInfoElement? ChunkInfo;
		}
	}
}
