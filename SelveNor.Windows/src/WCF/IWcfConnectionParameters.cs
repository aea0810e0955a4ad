using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace SelveNor.WCF
{
	/// <summary>
	/// Where the agent's uploader service listens and how clients reach it.
	/// </summary>
	public interface IWcfConnectionParameters
	{
		/// <summary>
		/// Base addresses of the service for this user session.
		/// </summary>
		IEnumerable<string> SessionSingleUri();

		Binding CreateServiceBinding();
	}
}
