/*
 * Holds a stream and disposes it on Dispose unless ownership was handed off. OpenReader and
 * OpenWriter wrap the stream in UTF-8 (the writer without a BOM) and mark it released, so the
 * returned reader or writer then owns it.
 */
using System;
using System.IO;
using System.Text;

namespace SelveNor.FTA
{
	public sealed class StreamWrapper : IDisposable
	{
		private Stream _stream;
		private bool _released;

		public StreamWriter OpenWriter()
		{
			try
			{
				var result = new StreamWriter(_stream, new UTF8Encoding(false));
				Release();
				return result;
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public void CopyTo(Stream destination)
		{
			_stream.CopyTo(destination);
		}

		public StreamReader OpenReader()
		{
			try
			{
				var result = new StreamReader(_stream, Encoding.UTF8);
				Release();
				return result;
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public StreamWrapper(Stream stream)
		{
			_stream = stream;
		}

		public void Release()
		{
			_released = true;
		}

		public void Dispose()
		{
			if (!_released && _stream != null)
			{
				try
				{
					_stream.Dispose();
				}
				catch (ObjectDisposedException)
				{
					// This object is already disposed of
				}
				_released = true;
			}
		}
	}
}
