namespace SelveNor.WCF
{
	/// <summary>
	/// Hands out the IUploaderService registered with the class factory; that service belongs to
	/// whoever registered it, so releasing it here does nothing.
	/// </summary>
	public sealed class PassThroughUploaderServiceFactory : IUploaderServiceFactory
	{
		public IUploaderService CreateService()
		{
			return ClassFactory.Instance.CreatePolicy<IUploaderService>();
		}

		public void DisposeService(IUploaderService uploaderService)
		{
		}

		public bool IsSingleton
		{
			get { return false; }
		}

		public void Dispose()
		{
		}
	}
}
