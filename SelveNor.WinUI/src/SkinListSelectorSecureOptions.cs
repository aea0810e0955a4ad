/*
 * Maps the secure-sharing options that the settings allow onto positions in a skinned list
 * selector, and keeps an index-to-option dictionary in step with the display strings. Init
 * rebuilds both from the settings and hands the strings to the selector. It then restores the
 * earlier choice or selects the first preferred default that is still offered, falling back to the
 * first item, and finally shows or hides the selector. GetSelectedOption and SelectOption
 * translate between the selector's index and the option it stands for.
 */
using SelveNor.WinUI;
using SelveNor.WinUI.Skins;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SelveNor
{
    internal class SkinListSelectorSecureOptions
    {
        readonly ISkinListSelector _selector;

        /// <summary>
        /// Keys run from 0 in the order options are added, so each key is the position of its
        /// display string in comboItems.
        /// </summary>
        Dictionary<int, SecureOption> options = new Dictionary<int, SecureOption>();
        List<string> comboItems = new List<string>();

        public SkinListSelectorSecureOptions(ISkinListSelector selector)
        {
            _selector = selector;
        }

        /// <summary>
        /// Returns null when there is no selector or when the selected index has no entry in the
        /// dictionary.
        /// </summary>
        public SecureOption? GetSelectedOption()
        {
            if (_selector != null)
                if (options.ContainsKey(_selector.SelectedIndex))
                    return options[_selector.SelectedIndex];
            return null;
        }

        /// <summary>
        /// Scans indexes in ascending order and selects the first one holding the option; returns
        /// false when the option is not offered or there is no selector.
        /// </summary>
        public bool SelectOption(SecureOption option)
        {
            if (_selector != null)
                foreach (KeyValuePair<int, SecureOption> o in options.OrderBy(k => k.Key))
                    if (o.Value == option)
                    {
                        _selector.SelectedIndex = o.Key;
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Selects the first item, whichever option it is.
        /// </summary>
        public void SetDefaultOption()
        {
            if (_selector != null)
                _selector.SelectedIndex = 0;
        }

        void AddOption(SecureOption option)
        {
            // Using the current count as the key gives the next position, so after a Clear the
            // keys stay 0, 1, 2 and so on.
            options.Add(options.Count, option);
            switch (option)
            {
            case SecureOption.SpecifiedRecipientsOnly:
                this.comboItems.Add(Messages._SelectSecure_Option1_SelectedOnly);
                break;

            case SecureOption.SpecifiedRecipientsAndLocal:
                this.comboItems.Add(Messages._SelectSecure_Option2_SelectedAndLocal);
                break;

            case SecureOption.SpecifiedRecipientsAndDomain:
                this.comboItems.Add(Messages._SelectSecure_Option21_SelectedAndDomain);
                break;

            case SecureOption.AnyAuthenticatedUser:
                this.comboItems.Add(Messages._SelectSecure_Option3_AnyAuthenticated);
                break;

            case SecureOption.Anyone:
                this.comboItems.Add(Messages._SelectSecure_Option4_Anyone);
                break;

            // Any other option value throws NotSupportedException.
            default:
                throw new NotSupportedException(option.ToString());
            }
        }

        public void Init(SharedSettings settings)
        {
            // Read before clearing, because once the dictionary is rebuilt the old index may map
            // to a different option.
            var prevSelected = GetSelectedOption();
            options.Clear();
            comboItems.Clear();

            if (settings.CanUseSpecifiedRecipients)
                AddOption(SecureOption.SpecifiedRecipientsOnly);
            if (settings.CanUseSpecifiedRecipientsAndLocal)
                AddOption(SecureOption.SpecifiedRecipientsAndLocal);
            if (settings.CanUseSpecifiedRecipientsAndDomains)
                AddOption(SecureOption.SpecifiedRecipientsAndDomain);
            if (settings.CanUseAnyoneWithAuthentication)
                AddOption(SecureOption.AnyAuthenticatedUser);
            if (settings.CanUseAnyone)
                AddOption(SecureOption.Anyone);
            // When the settings allow no option, the first default preference is added so the list
            // is never empty; LINQ First throws if there are no preferences.
            if (comboItems.Count == 0)
                AddOption(settings.GetDefaultSecureOptionPreferences().First());

            // The items are set before any selection, because SelectOption sets an index into this
            // list.
            _selector.SetItems(comboItems.ToArray());

            // Restore previous selected index or try to select a appropriate default                
            if (prevSelected == null || !SelectOption(prevSelected.Value))
            {
                // Stays true only when none of the preferred defaults could be selected.
                bool noneSelected = true;
                // For example, if the earlier choice was Anyone and it is no longer offered, the
                // first preference found in the new list is selected; if none is found, index 0 is
                // used.
                foreach (SecureOption so in settings.GetDefaultSecureOptionPreferences())
                    if (SelectOption(so))
                    {
                        noneSelected = false;
                        break;
                    }
                if (noneSelected)
                    SetDefaultOption();
            }

            // The options are still loaded when the selector is hidden, so GetSelectedOption keeps
            // returning the chosen option.
            _selector.SetVisible(settings.AllowChangeSecureOptions);
        }

    }
}
