/*
 * Registers the WinForms UI services with the class factory: the UI helper, progress action, skin
 * factories, WCF helper, localization loaders, metadata processor factory and browser controller.
 * Register also applies settings-driven effects: the UI culture, the shell icon policy, and the
 * localization cache and branding. It then wraps the global Utils.Messages so that localized
 * strings are tried before the existing messages, and branding is applied to fallback text.
 */
using System;
using SelveNor.FTA;
using SelveNor.Settings;
using SelveNor.Settings.ValueProviders;
using SelveNor.WCF;
using SelveNor.WinUI.Localization;
using SelveNor.WinUI.Skins;

namespace SelveNor
{
    public class RegisterServices : IClassFactoryAssemblyService
    {
        #region IClassFactoryAssemblyService Members
        public void Preregister()
        {
        }

        public void Register(IClassFactory factory)
        {
            // A null factory throws before anything is registered.
            if (factory == null)
                throw new ArgumentNullException("factory");

            factory.Register<IUiHelper, UiHelperWinForm>();
            factory.Register<IProgressWindowAction, ProgressControlAction>();
            UiHelperWinForm.Register();

            WindowsFormsSkinFactory.Register();
            InfragisticsFormSkinFactory.Register();
            
            factory.CreatePolicy<ISettingsLoader>().SetUiCulture();
            
            // The EnableShellIcons policy wins when it is set; otherwise shell icons are enabled
            // only in 32-bit processes.
            ShellIcon.EnableGetIcon = ClassFactory.Instance.SettingsProvider.CurrentSettings.GetBoolPolicySetting("EnableShellIcons") ??
                Environment.Is64BitProcess == false;


            factory.Register<WcfHelper, WcfHelper>(true);

            var settingsProvider = WindowsClassFactory.Instance.SettingsProvider;
            var localizationFactory = LocalizationFactory.Instance;
            // NoCache falls back to false when the policy is absent.
            localizationFactory.NoCache = settingsProvider.CurrentSettings.GetBoolPolicySetting("NoXmlResourceManagerLocalizationCache") ?? false;
            // This must be set before the message wrapper below is built, because the wrapper
            // captures this filter.
            localizationFactory.BrandingFilter = new SettingsDrivenBrandingProvider { SettingsProvider = settingsProvider };

            factory.Register(new FileLocalizationLoader(settingsProvider, localizationFactory, factory.CreatePolicy<IMimeDatabase>()));


            factory.Register(new XmlResourceManagerLocalizationLoader(settingsProvider, localizationFactory));

            // Building this loader registers its lookup with the localization factory in its
            // constructor, so the call matters for that side effect.
            factory.Register(new RegistryLocalizationLoader(localizationFactory));

            IResourceMessages existingResourceMessages = Utils.Messages;
            // The type check stops a repeated Register call from wrapping an already wrapped
            // messages object.
            if (!(existingResourceMessages is LocalizedResourceMessages))
                Utils.Messages = new LocalizedResourceMessages(localizationFactory.GetLocalization(existingResourceMessages.ResourceType), existingResourceMessages, localizationFactory.BrandingFilter);

            factory.Register<IFileItemMetadataProcessorFactory>(new FileItemMetadataProcessorFactory(settingsProvider));
            factory.Register<BrowserController.IBrowserController, BrowserController.BrowserControllerWebBrowser>();
        }


        /// <summary>
        /// Message lookup that tries the localization first and falls back to the wrapped messages.
        /// </summary>
        private class LocalizedResourceMessages : IResourceMessages
        {
            private readonly ILocalization _lookup;
            private readonly IResourceMessages _fallback;
            private readonly IBrandingFilter _branding;

            public LocalizedResourceMessages(ILocalization lookup, IResourceMessages fallback, IBrandingFilter branding)
            {
                _lookup = lookup;
                _fallback = fallback;
                _branding = branding;
            }

            public Type ResourceType
            {
                get { return _fallback.ResourceType; }
            }

            public string this[string propertyName]
            {
                get
                {
                    // A null or empty localized string counts as missing. For example, a key
                    // absent from the localization returns the fallback's text for that key after
                    // ReplaceBrandingInformation; localized text is returned without branding.
                    var value = _lookup.GetString(propertyName);
                    if (! String.IsNullOrEmpty(value))
                        return value;

                    return _branding.ReplaceBrandingInformation(_fallback[propertyName]);
                }
            }
        }

        /// <summary>
        /// Branding filter that applies the current settings' branding, or returns the text
        /// unchanged when there is no provider or no settings.
        /// </summary>
        private class SettingsDrivenBrandingProvider : IBrandingFilter
        {
            public ISettingsProvider SettingsProvider { get; set; }

            public string ReplaceBrandingInformation(string value)
            {
                if (SettingsProvider != null)
                {
                    var settings = SettingsProvider.CurrentSettings;
                    if (settings != null)
                        return settings.ApplyBranding(value);
                }

                return value;
            }
        }
        #endregion
    }
}
