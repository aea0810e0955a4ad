/*
 * Keeps one cached uploader service, created lazily through a factory, and runs caller actions
 * against it with one retry. ExecuteAction calls TryExecuteActionInner at most twice. The inner
 * step runs the action on the cached service and clears that service after a communication or
 * disposed-object error. It then builds a new service, taking the factory from the injected
 * IFactory when none is set. lockService guards reading and creating the service, and disposal
 * hands the service back to its factory before the factory itself is disposed.
 */
using System;
using System.ServiceModel;

namespace SelveNor.WCF
{
    public sealed class WcfHelper : IDisposable
    {
        private readonly IFactory<IUploaderServiceFactory> _classFactory;


        /// <summary>
        /// Created lazily, and set back to null after a failed action so that a new one is built.
        /// </summary>
        private IUploaderService _uploaderService;
        private IUploaderServiceFactory _uploaderFactory;
        private readonly object lockService = new object();

        public WcfHelper(IFactory<IUploaderServiceFactory> classFactory)
        {
            _classFactory = classFactory;
        }

        /// <summary>
        /// The service goes first, because it is handed back through the factory's DisposeService
        /// before the factory itself is disposed.
        /// </summary>
        private void DisposeFactory()
        {
            if (_uploaderService != null)
            {
                _uploaderFactory.DisposeService(_uploaderService);
                _uploaderService = null;
            }

            if (_uploaderFactory != null)
            {
                _uploaderFactory.Dispose();
                _uploaderFactory = null;
            }
        }
       
        public void Dispose()
        {
            DisposeFactory();
        }

        /// <summary>
        /// Mocking Point: To use an external factory for Tests, otherwise an internal base factory will be used.
        /// </summary>
        public IUploaderServiceFactory UploaderFactory { get { return _uploaderFactory; } set { DisposeFactory(); _uploaderFactory = value; } }

        /// <summary>
        /// Returns a caught CommunicationException or ObjectDisposedException instead of throwing
        /// it; any other exception propagates. Example: the cached service throws
        /// CommunicationException, so the error is kept, the service is cleared and a new one is
        /// created, and the error is returned so the caller can retry.
        /// </summary>
        private Exception TryExecuteActionInner(Action<IUploaderService> action)
        {
            Exception error = null;

            IUploaderService uploaderService;
            lock (lockService)
            {
                uploaderService = _uploaderService;
            }

            if (uploaderService != null)
            {
                try
                {
                    action.Invoke(uploaderService);
                }
                catch (CommunicationException exc)
                {
                    error = exc;
                }
                catch (ObjectDisposedException disposedException)
                {
                    error = disposedException;
                }

                // The service is cleared only if it is still the cached one, so a service that has
                // already been replaced is kept.
                if (error != null && uploaderService == _uploaderService)
                    _uploaderService = null;
            }

            if (_uploaderService == null)
            {
                lock (lockService)
                {
                    // Checked again inside the lock, so that only one caller creates the service.
                    if (_uploaderService == null)
                    {
                        if (_uploaderFactory == null)
                        {
                            _uploaderFactory = _classFactory.Create();
                        }

                        // If Create gives null, the call ends with this exception instead of a
                        // retry.
                        if (_uploaderFactory == null)
                            throw new InvalidOperationException("Unable to create IUploaderServiceFactory");

                        _uploaderService = _uploaderFactory.CreateService();
                    }
                }
            }

            // A service that was missing at the start has not run the action yet.
            if (uploaderService == null && _uploaderService != null)
                return TryExecuteActionInner(action);

            return error;
        }

        /// <summary>
        /// Created WCF Factory and Initiate WCF EndPoint
        /// </summary>
        public void ExecuteAction(Action<IUploaderService> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            Exception currentError = null;

            // Two attempts: after a failure, the inner call has already put a new service in
            // place, so the second attempt runs on it; a second failure is rethrown.
            for (int i = 0; i < 2; i++)
            {
                currentError = TryExecuteActionInner(action);
                if (currentError == null) // no error during service execution
                    return; // exit

                // error during service execution. May be Agent agent connection was closed previously.

                // let's retry with a new service instance.
            }

            throw currentError;
        }

        private void EnsureUploaderService()
        {

            lock (lockService)
            {
                // Runs a status query with an empty id array only so that a service gets created;
                // the returned error is ignored. The inner locks on the same object re-enter,
                // since Monitor locks are re-entrant on one thread.
                TryExecuteActionInner(s => s.QuerySessionStatus(new Guid[0]));
            }
        }

        public IUploaderService GetCachedUploaderService()
        {
            EnsureUploaderService();
            return _uploaderService;
        }

        public void TerminateAgent()
        {
            // Any exception from the terminate call is caught and ignored.
            try
            {
                if (_uploaderService != null)
                {
                    _uploaderService.TerminateAgent();
                }
            }
            catch
            {
                
            }
        }
    }
}
