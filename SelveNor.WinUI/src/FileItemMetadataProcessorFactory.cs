using System;
using System.IO;

namespace SelveNor
{
    /// <summary>
    /// Represent a means to parse the metadata of a given file
    /// </summary>
    public sealed class FileItemMetadataProcessorFactory : IFileItemMetadataProcessorFactory, IDisposable
    {
        private int cacheDepth;
        private FileItemMetadataProcessorSettings cachedSettings;
        private SharedSettings cachedSettingsDependency;
        
        private readonly Func<FileItemMetadataProcessorSettings> settingFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileItemMetadataProcessorFactory"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider to use.</param>
        public FileItemMetadataProcessorFactory(ISettingsProvider settingsProvider)
        {
            settingFactory = () =>
                                     {
                                         var currentSettings = settingsProvider.CurrentSettings;
                                         // While a CacheData scope is open, settings are reused
                                         // only if the provider still returns the same settings
                                         // object.
                                         if ((cacheDepth > 0) &&
                                             (cachedSettings != null) &&
                                             ReferenceEquals(cachedSettingsDependency, currentSettings))
                                         {
                                             return cachedSettings;
                                         }

                                         var ret = new FileItemMetadataProcessorSettings
                                                  {
                                                      DefaultTimeout = TimeSpan.FromSeconds(currentSettings.GetIntPolicySetting("MetadataProcessingTimeoutSeconds") ?? 0),
                                                      ExecutablePath = currentSettings.GetStringPolicySetting("MetadataProcessingExecutablePath"),
                                                      ExecutableParametersMask = currentSettings.GetStringPolicySetting("MetadataProcessingExecutableParametersMask"),
                                                      MaxFileSize = (currentSettings.GetIntPolicySetting("MetadataProcessingMaxFileSizeMb") ?? 0) * 1024L * 1024L,
                                                      OutputErrorCaptureRegex = currentSettings.GetStringPolicySetting("MetadataProcessingOutputErrorCaptureRegex"),
                                                      OutputErrorXPath = currentSettings.GetStringPolicySetting("MetadataProcessingOutputErrorXPath"),
                                                      OutputLogFileName = currentSettings.GetStringPolicySetting("MetadataProcessingOutputLogFileName"),
                                                      OutputSuccessCaptureRegex = currentSettings.GetStringPolicySetting("MetadataProcessingOutputSuccessCaptureRegex"),
                                                      ErrorMessageMask = currentSettings.GetStringPolicySetting("MetadataProcessingErrorMask"),
                                                      MetadataCleanFailureAction = currentSettings.GetEnumPolicySetting<MetadataCleanFailureAction>("MetadataCleanFailureAction") ?? default(MetadataCleanFailureAction),
                                                  };
                                         ret.SetExtensionsToProcess(currentSettings.GetStringArrayPolicySetting("MetadataProcessingExtensionRegexes"));

                                         if (cacheDepth > 0)
                                         {
                                             cachedSettings = ret;
                                             cachedSettingsDependency = currentSettings;
                                         }
                                         else
                                         {
                                             // Outside any cache scope nothing is kept, so every
                                             // call reads the policy again.
                                             cachedSettings = null;
                                             cachedSettingsDependency = null;
                                         }

                                         return ret;
                                     };
        }

        /// <summary>
        /// Cache the current settings and use the same settings until dispose is called.
        /// </summary>
        /// <returns>Instance of <see cref="IDisposable"/> to be released when caching is no longer required.</returns>
        public IDisposable CacheData()
        {
            // Scopes nest through a depth count; each returned handle must be disposed exactly
            // once to decrement it.
            cacheDepth++;
            return new DisposableCacheData { Parent = this };
        }

        /// <summary>
        /// A struct handle: disposing a copy also decrements the shared count, so extra disposals
        /// push the depth too low.
        /// </summary>
        private struct DisposableCacheData : IDisposable
        {
            public FileItemMetadataProcessorFactory Parent { get; set; }

            public void Dispose()
            {
                Parent.cacheDepth--;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileItemMetadataProcessorFactory"/> class.
        /// </summary>
        /// <param name="settings">The settings to use.</param>
        public FileItemMetadataProcessorFactory(FileItemMetadataProcessorSettings settings)
        {
            settingFactory = () => settings;
        }

        private readonly TempFileHandler tempFileHandler = new TempFileHandler("SelveNor.MetadataOutput");

        /// <summary>
        /// releases the temporary file handle.
        /// </summary>
        public void Dispose()
        {
            tempFileHandler?.Dispose();
        }

        public FileItemMetadataProcessorSettings CreateSettings()
        {
            var resultSettings = settingFactory();

            // Wire up the output file handler if not already set 
            if (resultSettings.OutputFileHandler == null)
            {
                // A temp handler already set on the settings object is kept; otherwise the
                // factory's own handler is used.
                resultSettings.OutputFileHandler = tempFileHandler;
            }

            return resultSettings;
        }

        /// <summary>
        /// Gets the file item metadata processor.
        /// </summary>
        /// <param name="item">The item to process</param>
        /// <returns>A configured instance of the <see cref="IFileItemMetadataProcessor"/> based on the given item to process.</returns>
        public IFileItemMetadataProcessor NeedProcess(FileItem item)
        {
            // Bail if we have no file name, we can only process physical files.
            if (string.IsNullOrEmpty(item.FullFileName))
            {
                return null;
            }

            try
            {
                var settings = CreateSettings();
                if (settings != null)
                {
                    // A MaxFileSize of zero or less means no size limit.
                    if (settings.MaxFileSize <= 0 ||
                        settings.MaxFileSize >= new FileInfo(item.FullFileName).Length)
                    {
                        if (settings.IsValid)
                        {
                            // The extension comes from the Alias rather than the physical file
                            // name; "a.DOCX" is matched as "DOCX".
                            if (settings.IsMatch(Path.GetExtension(item.Alias).TrimStart('.')))
                            {
                                return new FileItemMetadataProcessor(settings, item.FullFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a file missing when its length is read, is traced and means
                // the file is not processed.
                Utils.Trace(e);
            }

            return null;
        }
    }
}
