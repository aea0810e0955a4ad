/*
 * Serves one fixed SharedSettings object, handing it once to the worker's Update in the
 * constructor and then returning it unchanged. Save, UpdateFromServerResponse and the
 * SettingsUpdated event do nothing, and SharedDataProvider is null.
 */
using System;

namespace SelveNor.Settings
{
    public class SettingsProviderStatic : ISettingsProvider
    {
        private readonly SharedSettings settings;
        private readonly ISettingsProviderWorker worker;

        /// <summary>
        /// Without a worker, a private DummyWorker whose methods do nothing receives the settings.
        /// </summary>
        public SettingsProviderStatic(SharedSettings settings)
            : this(settings, new DummyWorker())
        {

        }


        public ISharedDataProvider SharedDataProvider => null;

        private class DummyWorker : ISettingsProviderWorker
        {
            public void Update(SharedSettings settings)
            {
            }

            public void UpdateFromServerResponse(HttpResponseData response, Uri requestUri)
            {

            }
        }

        public SettingsProviderStatic(SharedSettings settings, ISettingsProviderWorker worker)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            this.settings = settings;

            if (worker == null)
                throw new ArgumentNullException("worker");

            this.worker = worker;
            // Update runs only after both arguments pass their null checks, so the worker never
            // receives null settings.
            worker.Update(settings);
        }

        public SharedSettings CurrentSettings
        {
            get { return settings; }
        }

        public ISettingsProviderWorker SettingsWorker
        {
            get { return worker; }
        }

        public void Save()
        {

        }

        public event EventHandler SettingsUpdated
        {
            // Handlers are discarded, so subscribers are never called.
            add
            {
            }
            remove
            {
            }
        }

        public void UpdateFromServerResponse(IResponseContentParser response, Uri requestUri)
        {

        }
    }
}
