using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SelveNor.WCF
{
	/// <summary>
	/// NetTcp on 127.0.0.1; the port is the policy value AgentPort, else DefaultPort.
	/// </summary>
	public class DefaultWcfConnectionParameters : IWcfConnectionParameters
	{
		private const int DefaultPort = 48717;

		private readonly ISharedSettingsValueProvider _settings;

		public DefaultWcfConnectionParameters(ISharedSettingsValueProvider settings)
		{
			this._settings = settings;
		}

		public IEnumerable<string> SessionSingleUri()
		{
			int port = this._settings.GetIntPolicySetting("AgentPort") ?? DefaultPort;
			yield return string.Format(CultureInfo.InvariantCulture, "net.tcp://127.0.0.1:{0}/SelveNor/UploaderService", port);
		}

		public Binding CreateServiceBinding()
		{
			// Only the local machine connects; large status arrays must fit in one message.
			return new NetTcpBinding(SecurityMode.None)
			{
				MaxReceivedMessageSize = int.MaxValue,
				ReaderQuotas = { MaxArrayLength = int.MaxValue, MaxStringContentLength = int.MaxValue }
			};
		}
	}
}
