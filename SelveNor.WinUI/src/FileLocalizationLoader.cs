/*
 * Maps a resource type to a folder path under Resources/<assembly name> and serves localizations
 * from that folder. The constructor registers FindLocalization with the localization factory,
 * which then resolves each type through GetResourcePathByType using the full type name and checks
 * that the folder exists in the shared data provider.
 */
using System;
using SelveNor.FTA;
using SelveNor.Settings;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    internal class FileLocalizationLoader
    {
        private readonly SettingsProviderFile _fileSystemSettings;
        private readonly IMimeDatabase _mimeDb;

        public FileLocalizationLoader(SettingsProviderFile fileSystemSettings, ILocalizationFactory localizationFactory, IMimeDatabase mimeDatabase)
        {
            _fileSystemSettings = fileSystemSettings;
            _mimeDb = mimeDatabase;
            localizationFactory.RegisterLocalizationFactory(FindLocalization, false);
        }

        public ILocalization FindLocalization(Type resourceType)
        {
            var localizedFolder = _fileSystemSettings.SharedDataProvider.GetFolder(GetResourcePathByType(resourceType, ResourcePathByTypeFolderName.FullName));
            // Null when the provider gives no folder or the folder is absent.
            return localizedFolder != null && localizedFolder.Exists
                       ? new FileLocalizationByFolder(localizedFolder, _mimeDb)
                       : null;
        }

        /// <summary>
        /// Case-insensitive; trims the suffix in place and reports whether it was there.
        /// </summary>
        private static bool SplitSuffix(ref string folderName, string suffix)
        {
            if (!folderName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            folderName = folderName.Substring(0, folderName.Length - suffix.Length);
            return true;
        }

        public static string GetResourcePathByType(Type resourceType, ResourcePathByTypeFolderName useFullNameOfTypeAsFolderName)
        {
            var assemblyName = resourceType.Assembly.GetName().Name;

            var resourceName =System.IO.Path.Combine("Resources", assemblyName);
            string typeName;
            switch (useFullNameOfTypeAsFolderName)
            {
                case ResourcePathByTypeFolderName.FullName:
                    typeName = resourceType.FullName;
                    break;
                case ResourcePathByTypeFolderName.NamespaceOnly:
                    // A type named Resources keeps its full name so that its .Resources suffix is
                    // split off below.
                    typeName = resourceType.Name.Equals("Resources", StringComparison.OrdinalIgnoreCase)
                                   ? resourceType.FullName
                                   : resourceType.Namespace;
                    break;
                default:
                    throw new ArgumentException(useFullNameOfTypeAsFolderName.ToString(), nameof(useFullNameOfTypeAsFolderName));
            }

            var resourceLocation = "";
            if (SplitSuffix(ref typeName, ".Resources"))
            {
                // The split-off suffix becomes the last path segment, Resources.
                resourceLocation = ".Resources".Substring(1);
            }

            SplitSuffix(ref typeName, ".Properties");

            // The bare root namespace adds no type segment.
            if (typeName.Equals("SelveNor", StringComparison.OrdinalIgnoreCase))
            {
                typeName = "";
            }

            // Type names equal to the assembly name, or a dotted prefix of it, add no segment.
            // Example: assembly SelveNor.WinUI with type SelveNor.WinUI.Localization.Resources
            // loses .Resources, then the assembly prefix, giving
            // Resources/SelveNor.WinUI/Localization/Resources with the platform separator.
            if (!string.IsNullOrEmpty(typeName) && !string.Equals(typeName, assemblyName, StringComparison.OrdinalIgnoreCase) && !assemblyName.StartsWith(typeName + ".", StringComparison.OrdinalIgnoreCase))
            {
                if (typeName.StartsWith(assemblyName + ".", StringComparison.OrdinalIgnoreCase))
                {
                    typeName = typeName.Substring(assemblyName.Length + 1);
                }
                resourceName = System.IO.Path.Combine(resourceName, typeName);
            }
            if (!string.IsNullOrEmpty(resourceLocation))
            {
                resourceName = System.IO.Path.Combine(resourceName, resourceLocation);
            }

            return resourceName;
        }
    }
}
