using System;
using System.Runtime.Serialization;

namespace SelveNor.FTA
{
	/// <summary>
	/// An error the server reported.
	/// </summary>
	[Serializable]
	public class ServerReportedException : TransparentException
	{
		public ServerReportedException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// The server's raw reply is not kept: nothing reads it.
		/// </summary>
		public ServerReportedException(string message, string response)
			: base(message)
		{
		}

		protected ServerReportedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
