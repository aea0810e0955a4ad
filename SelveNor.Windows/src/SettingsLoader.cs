/*
 * Keeps shared settings, fetched lazily from a provider, and keeps the current thread's UI culture
 * in step with their language id. The first read of Settings, any assignment to it, and any change
 * of language id all call SetUiCulture. That method resolves the id to a culture and raises
 * CultureChanged only when the UI culture name really changes.
 */
namespace SelveNor
{
    using System;
    using System.Threading;
    using System.Text.RegularExpressions;
    using SelveNor;

    internal class SettingsLoader : ISettingsLoader
    {
        private readonly ISettingsProvider _defaultProvider;

        /// <summary>
        /// Matches ids made only of word characters, such as "de" but not "de-DE".
        /// </summary>
        private static Regex checkForNeutralCultureId = new Regex(@"^\w+$");

        public SettingsLoader(ISettingsProvider settingsProvider)
        {
            _defaultProvider = settingsProvider;
        }

        private SharedSettings _settings;

        public SharedSettings Settings
        {
            get
            {
                // The first read loads from the provider; _settings is set before SetUiCulture
                // reads Settings again, so the getter does not recurse.
                if (_settings == null)
                {
                    _settings = _defaultProvider.CurrentSettings;
                    SetUiCulture();
                }
                return _settings;
            }
            set
            {
                _settings = value;
                SetUiCulture();
            }
        }

        public void SetLanguageId(string value)
        {
            if (Settings.LanguageId != value)
            {
                Settings.LanguageId = value;
                SetUiCulture();
            }
        }

        public void SetUiCulture()
        {
            string languageId = Settings.LanguageId;

            var oldName = Thread.CurrentThread.CurrentUICulture.Name;

            // The fallback is the thread's formatting culture, not its UI culture: an empty id, or
            // "de" under de-DE, sets the UI culture to de-DE.
            var culture = Thread.CurrentThread.CurrentCulture;

            if (!string.IsNullOrEmpty(languageId))
            {
                if (checkForNeutralCultureId.IsMatch(languageId) && culture.TwoLetterISOLanguageName == languageId)
                {
                    // Do nothing if culture is a neutral culture and if the language is the same as the neutral
                    // culture
                }
                else
                {
                    // If culture is not a neutral culture or if language is not the same as the neutral culture
                    var ciMatcher = new CultureInfoMatcher();
                    var findCulture = ciMatcher.GetCultureInfo(languageId);

                    // An id that cannot be resolved is cleared and the lock flag is reset, so
                    // CurrentCulture is used.
                    if (findCulture == null)
                    {
                        Settings.LanguageId = "";
                        Settings.DisallowChangeLanguageId = false;
                    }
                    else
                    {
                        culture = findCulture;
                    }
                }
            }

            Thread.CurrentThread.CurrentUICulture = culture;

            // The name is compared with the name from before, so setting the same culture again
            // raises no event.
            if (Thread.CurrentThread.CurrentUICulture.Name != oldName)
            {
                if (CultureChanged != null)
                    CultureChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler CultureChanged;
    }
}
