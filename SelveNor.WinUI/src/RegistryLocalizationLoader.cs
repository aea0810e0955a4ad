/*
 * Supplies localizations from registry resource sets stored under "Localization\" plus the
 * resource type's full name, and registers its lookup with the factory on construction.
 */
using System;
using SelveNor.WinUI.Localization;
using SelveNor.Settings.ValueProviders;

namespace SelveNor
{
    class RegistryLocalizationLoader
    {
        public RegistryLocalizationLoader(ILocalizationFactory localizationFactory)
        {
            localizationFactory.RegisterLocalizationFactory(FindLocalization, false);
        }

        public ILocalization FindLocalization(Type resourceType)
        {
            IDataResourceSet resourceSet = SharedSettingsRegistryValueProvider.CreateResourceSet(@"Localization\" + resourceType.FullName);
            // A missing resource set yields null.
            if (resourceSet == null)
                return null;

            return new LocalizationByResourceSet(resourceSet, WinFormPropertyController.Instance);
        }

    }
}
