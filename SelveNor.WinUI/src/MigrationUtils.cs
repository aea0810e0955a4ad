/*
 * Acts as a shared hub for settings, sign-in, UI and uploader service access: one instance is
 * created through ClassFactory on first use and reused from then on. Auto sign-in calls are
 * forwarded to the validator service together with the settings provider. Every uploader service
 * call is routed through WcfHelper.ExecuteAction, and the config dialog is shown either locally or
 * by the service, depending on the current settings.
 */
using System;

using SelveNor.FTA;
using SelveNor.WCF;

namespace SelveNor
{
    public class MigrationUtils
    {
        private static MigrationUtils instance;
        /// <summary>
        /// Created through ClassFactory on the first read, then the same instance is returned on
        /// every later read.
        /// </summary>
        public static MigrationUtils Instance => instance ?? (instance = ClassFactory.Instance.CreatePolicy<MigrationUtils>());

        private readonly ISettingsLoader sharedLoader;
        private readonly ISettingsProvider sharedProvider;
        public ISettingsLoader SettingsLoader => sharedLoader;
        public ISettingsProvider SettingsProvider => sharedProvider;

        private readonly WcfHelper wcfHelper; 
        private TempFileHandler tempFilesHandler;
        public TempFileHandler TempFiles
        {
            // Created through ClassFactory on first access and reused afterwards.
            get => tempFilesHandler ?? (tempFilesHandler = ClassFactory.Instance.CreatePolicy<TempFileHandler>());
        }

        private ISettingsValidatorService validatorService;
        private readonly UiHelperWinForm uiHelper;

        public MigrationUtils(ISettingsLoader settingsLoader, ISettingsProvider settingsProvider, 
            UiHelperWinForm uiHelper, ISettingsValidatorService settingsValidationService, WcfHelper wcfHelper)
        {
            sharedLoader = settingsLoader;
            sharedProvider = settingsProvider;
            this.uiHelper = uiHelper;
            validatorService = settingsValidationService;
            this.wcfHelper = wcfHelper;
        }

        /// <summary>
        /// Subscriptions are passed straight to the loader's event, so the loader holds the
        /// handlers.
        /// </summary>
        public event EventHandler CultureChanged
        {
            add{ sharedLoader.CultureChanged += value; }
            remove{ sharedLoader.CultureChanged -= value; }
        }

        public ISettingsValidatorService ValidatorService => validatorService;

        public bool CanAttemptAutoSignIn(bool withUiPermission)
        {
            return validatorService.CanAttemptAutoSignIn(sharedProvider, withUiPermission);
        }

        public void AttemptAutoSignIn(bool withUiPermission)
        {
            validatorService.AttemptAutoSignIn(sharedProvider, withUiPermission);
        }

        public SharedSettings CurrentSettings
        {
            get
            {
                var currentSettings = sharedProvider.CurrentSettings;
                // The loader is seeded with the provider's settings only while it has none; later
                // reads never replace settings it already holds.
                if (sharedLoader.Settings == null) { sharedLoader.Settings = currentSettings; }
                return currentSettings;
            }
        }

        public WcfHelper WcfHelper => wcfHelper;
        public IUploaderService UploaderService => wcfHelper.GetCachedUploaderService();

        public T ActOnUploaderService<T>(Func<IUploaderService, T> action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }

            // ExecuteAction takes an Action with no return value, so the lambda copies the result
            // out through this local; if the action is never run, default(T) is returned.
            var result = default(T);
            wcfHelper.ExecuteAction(uploaderService =>
            {
                result = action(uploaderService);                
            });
            return result;
        }

        public ShowConfigResult DisplayConfigDialog(bool syncOnly)
        {
            // With in-process login the dialog is shown locally through UiHelper; otherwise the
            // uploader service displays it and its result is passed back.
            if (SettingsProvider.CurrentSettings.UseInProcessLogin)
            {
                return UiHelper.ShowConfig(SettingsProvider, false, syncOnly, false);
            }

            return ActOnUploaderService(s => s.DisplayConfigDialog(syncOnly));
        }

        public void ActOnUploaderService(Action<IUploaderService> action)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }
            wcfHelper.ExecuteAction(action);
        }

        public void ActOnUploaderService(Action<IUploaderService> action, Action<Exception> handleException)
        {
            if (action == null) { throw new ArgumentNullException(nameof(action)); }
            if (handleException == null) { throw new ArgumentNullException(nameof(handleException)); }

            // Any exception from ExecuteAction is handed to handleException and not rethrown; an
            // exception thrown by handleException itself still propagates.
            try
            {
                wcfHelper.ExecuteAction(action);
            }
            catch (Exception ex)
            {
                handleException(ex);
            }
        }

        public UiHelperWinForm UiHelper => uiHelper;
    }
}
