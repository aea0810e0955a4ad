using System;
using System.Runtime.Serialization;
using System.Security;

namespace SelveNor.FTA
{
	/// <summary>
	/// An error the server reported, with the server's raw reply when there is one.
	/// </summary>
	[Serializable]
	public class ServerReportedException : TransparentException
	{
		private const string Response_Field = "Response";
		private readonly string _response;

		public ServerReportedException(string message)
			: base(message)
		{
		}

		public ServerReportedException(string message, string response)
			: base(message)
		{
			_response = response;
		}

		protected ServerReportedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_response = info.GetString(Response_Field);
		}

		/// <summary>
		/// Gets the server's reply
		/// </summary>
		public string Response
		{
			get { return _response; }
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(Response_Field, _response);
			base.GetObjectData(info, context);
		}
	}
}
