/*
 * Hands out the one service given at construction: CreateService returns it on every call, and
 * DisposeService and Dispose do nothing, so the caller keeps ownership of that service.
 */
using System;

namespace SelveNor.WCF
{
    public sealed class SingletonUploaderServiceFactory : IUploaderServiceFactory, IDisposable
    {
        private readonly IUploaderService _innerService;

        public SingletonUploaderServiceFactory(IUploaderService service)
        {
            _innerService = service;
        }

        public IUploaderService CreateService()
        {
            return _innerService;
        }

        public bool IsSingleton { get { return true; } }

        public void DisposeService(IUploaderService uploaderService)
        {
            // no-op;
        }

        public void Dispose()
        {
            // no-op
        }
    }
}
