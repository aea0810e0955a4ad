using System.Linq;
using System.ServiceModel;

namespace SelveNor.WCF
{
	/// <summary>
	/// Connects to the uploader service of a running agent, at the address and binding that
	/// IWcfConnectionParameters gives. Proxies are released with Abort, which does not wait for
	/// the session to close.
	/// </summary>
	public sealed class ConnectUploaderServiceFactory : IUploaderServiceFactory
	{
		private DuplexChannelFactory<IUploaderService> _channelFactory;

		public IUploaderService CreateService()
		{
			if (_channelFactory == null)
			{
				IWcfConnectionParameters parameters = ClassFactory.Instance.CreatePolicy<IWcfConnectionParameters>();
				EndpointAddress address = new EndpointAddress(parameters.SessionSingleUri().First());
				_channelFactory = new DuplexChannelFactory<IUploaderService>(new InstanceContext(new UploaderServiceCallback()), parameters.CreateServiceBinding(), address);
			}
			return _channelFactory.CreateChannel();
		}

		public void DisposeService(IUploaderService uploaderService)
		{
			((ICommunicationObject)uploaderService).Abort();
		}

		public bool IsSingleton
		{
			get { return false; }
		}

		public void Dispose()
		{
			if (_channelFactory != null)
			{
				_channelFactory.Abort();
				_channelFactory = null;
			}
		}

		/// <summary>
		/// The duplex contract needs a callback object; the agent pushes nothing through it, so
		/// clients read the status with QuerySessionStatus.
		/// </summary>
		private sealed class UploaderServiceCallback : IUploaderServiceCallback
		{
			public void NotifyStatusChanged(UploadStatusFile currentFile)
			{
			}
		}
	}
}
