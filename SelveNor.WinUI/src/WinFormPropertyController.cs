using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    /// <summary>
    /// Provides Localization of properties which are of Windows Forms *and not* derived from Component.
    /// </summary>
    internal class WinFormPropertyController : ILocalizationPropertyController
    {
        /// <summary>
        /// Gets the instance of the <see cref="WinFormPropertyController"/>.
        /// </summary>
        /// <value>The instance.</value>
        public static ILocalizationPropertyController Instance { get; } = new WinFormPropertyController();

        /// <summary>
        /// Apply the specified text to the specified value.
        /// </summary>
        /// <param name="value">The target value to receive the localized text.</param>
        /// <param name="text">The text value to apply to the specified value.</param>
        public void ApplyText(object value, string text)
        {
            // Only Control targets receive text; any other object type is ignored without error.
            if (value is Control control)
            {
                // Assigning Text can raise TextChanged and relayout, so the write is skipped when
                // the localized value already matches.
                if (control.Text != text)
                {
                    control.Text = text;
                }
            }
        }

        /// <summary>
        /// Yields one provider per ToolTip in the array; a null array yields nothing, and
        /// non-ToolTip entries are skipped.
        /// </summary>
        public IEnumerable<ActionProviderData> FindProviders(object[] propertyProviders, IBrandingFilter brandingFilter)
        {
            if (propertyProviders != null)
            {
                foreach (var itemObj in propertyProviders)
                {
                    if (itemObj is ToolTip toolTip)
                    {
                        // The setter assumes its first argument is a Control and the value is a
                        // string once branded; other types throw an InvalidCastException when the
                        // setter runs.
                        yield return new ActionProviderData
                        {
                            Provider = toolTip, SetValue = (c, v) => toolTip.SetToolTip(((Control)c),
                                                                                        (string)brandingFilter.BrandValue(v))
                        };
                    }
                }
            }
        }
    }
}
