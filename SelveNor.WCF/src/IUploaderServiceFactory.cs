/*
 * Creates uploader services and takes each back through DisposeService; the factory is also
 * disposable.
 */
using System;

namespace SelveNor.WCF
{
    public interface IUploaderServiceFactory : IDisposable
    {
        IUploaderService CreateService();

        void DisposeService(IUploaderService uploaderService);

        bool IsSingleton { get; }
    }
}
