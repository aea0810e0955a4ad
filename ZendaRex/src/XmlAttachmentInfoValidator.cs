using System;
using System.IO;
using System.Security.Cryptography;

namespace SelveNor.FTA
{
	/// <summary>
	/// Checks a downloaded file against the server's record of the attachment.
	/// </summary>
	internal static class XmlAttachmentInfoValidator
	{
		/// <summary>
		/// Returns null when the file has the size and SHA1 checksum the server gave, otherwise
		/// the exception telling what differs. An empty checksum is not compared.
		/// </summary>
		public static Exception ValidateLocalFile( XmlAttachmentInfo info, string filePath )
		{
			var fi = new FileInfo( filePath );
			if ( !fi.Exists )
				return new FileNotFoundException( Program.Format( "File {0} does not exist", filePath ), filePath );
			if ( fi.Length != info.Size )
				return new InvalidDataException( Program.Format( "File size is {0}, expected {1}", fi.Length, info.Size ) );
			if ( !string.IsNullOrEmpty( info.Checksum ) )
			{
				string hash;
				using ( var sha1 = SHA1.Create() )
				using ( var data = File.OpenRead( filePath ) )
					hash = BitConverter.ToString( sha1.ComputeHash( data ) ).Replace( "-", string.Empty );
				if ( !string.Equals( hash, info.Checksum, StringComparison.OrdinalIgnoreCase ) )
					return new InvalidDataException( Program.Format( "File checksum is {0}, expected {1}", hash, info.Checksum ) );
			}
			return null;
		}
	}
}
