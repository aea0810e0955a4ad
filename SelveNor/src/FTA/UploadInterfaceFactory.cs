/*
 * Chooses the upload interface from the "IUploadInterface" policy setting, ignoring case. BINARY
 * selects binary uploads, while MULTIPART or LEGACY select multipart. Any other value, including a
 * missing setting, falls back to whether the server supports binary uploads.
 */
namespace SelveNor.FTA
{
	internal class UploadInterfaceFactory
	{
		private readonly SharedSettings _sharedSettings;
		private readonly IClassFactory _classFactory;

		public UploadInterfaceFactory(SharedSettings sharedSettings, IClassFactory classFactory)
		{
			_sharedSettings = sharedSettings;
			_classFactory = classFactory;
		}

		public IUploadInterface CreateUploadInterface()
		{
			bool useBinaryMethod;
			switch ((_sharedSettings.GetStringPolicySetting("IUploadInterface") ?? "").ToUpperInvariant())
			{
				case "BINARY":
					useBinaryMethod = true;
					break;
				case "MULTIPART":
				case "LEGACY":
					useBinaryMethod = false;
					break;
				default:
					useBinaryMethod = _sharedSettings.IsFeatureSupported(SelveNorServerFeature.BinaryUploads);
					break;
			}


			// Retrieve the suitable upload interface
			if (useBinaryMethod)
				return _classFactory.CreatePolicy<BinaryUploadInterface>();
			else
				return _classFactory.CreatePolicy<MultipartUploadInterface>();
		}
	}
}
