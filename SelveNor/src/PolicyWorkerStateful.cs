/*
 * Picks the policy value for one settings property from the value provider, using the provider
 * call that matches the property's attribute and type, then enforces the property's
 * AllowedRangeAttribute lower limit. The caller keeps the range-attribute cache and the convert
 * flag in ref parameters, so repeated calls for the same property look the attribute up only once.
 * The server version is also read from the provider only once and kept for the life of the
 * instance.
 */
using System;
using System.Reflection;

namespace SelveNor
{
    /// <summary>
    /// State of one PolicyWorker pass: reads the policy value of a property from the value
    /// provider, typed after the property and its attribute.
    /// </summary>
    internal class PolicyWorkerStateful
    {
        readonly ISharedSettingsValueProvider provider;
        /// <summary>
        /// Null until Version is first read. After that it holds the result, so later changes in
        /// the provider are not seen by this instance.
        /// </summary>
        int? version;

        public PolicyWorkerStateful(ISharedSettingsValueProvider provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Gets the server version (user/version_numeric), read once per pass; 0 when unknown.
        /// </summary>
        public int Version
        {
            get
            {
                if (version == null)
                {
                    // A null Value becomes 0, and that 0 is cached as well, so the provider is not
                    // asked again.
                    version = provider.GetValueInt32(new ValueKey("ServerVersionSequenceNumber", SharedSettings.VersionNumericXPath)).Value ?? 0;
                }
                return version.Value;
            }
        }

        /// <summary>
        /// Leaves selectedValue null when no usable value exists. mayNeedConvert is only ever set
        /// to true here and never reset, so it carries over from earlier calls.
        /// </summary>
        public void FindSelectedValue(PropertyInfo propInfo, ValueKey valueKey, bool targetNullable, Type targetType,
            ref IHasValue selectedValue, ref bool mayNeedConvert, ref bool rangeAttributeLoaded, ref AllowedRangeAttribute rangeAttribute,
            ServerConfigurableSettingAttribute attribute, object propDefaultValue)
        {
            // Cleared first because each branch below assigns only on success.
            selectedValue = null;
            // The numeric attribute is checked before targetType, so a property marked numeric is
            // always read as Int32 and scaled.
            var numeric = attribute as ServerConfigurableNumericSettingAttribute;
            if (numeric != null)
            {
                var value = provider.GetValueInt32(valueKey);
                if (value.HasValue && value.Value.HasValue)
                {
                    // For example, a server value of 5 with Factor 1024 gives 5120. It is boxed as
                    // object so the caller can convert it to the property type.
                    selectedValue = new ValueSet<object>(value.Value.Value * numeric.Factor, value.SourceInfo);
                    mayNeedConvert = true;
                }
            }
            else if (targetType == typeof(string[]))
            {
                // A real array from the provider takes precedence over a text value.
                var array = provider.GetValueArray(valueKey);
                if (array.HasValue && array.Value != null)
                {
                    selectedValue = array;
                }
                else
                {
                    // A text value is split, e.g. "exe;bat" into { "exe", "bat" }.
                    var value = provider.GetValue(valueKey);
                    if (value.HasValue && value.Value != null)
                    {
                        var separators = (attribute as ServerConfigurableStringArraySettingAttribute)?.ValueSeparators;
                        if (string.IsNullOrEmpty(separators)) separators = SettingsHelper.DEFAULT_STRINGARRAY_SEPARATORS;
                        var items = Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture)
                            .Split(separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Trimming happens after RemoveEmptyEntries, so "exe; bat" gives "exe" and
                        // "bat".
                        for (int i = 0; i < items.Length; i++) items[i] = items[i].Trim();
                        selectedValue = new ValueSet<string[]>(items, value.SourceInfo);
                    }
                }
            }
            else if (targetType == typeof(bool))
            {
                var value = provider.GetValueBool(valueKey);
                // Bool and int values are passed on unwrapped and leave mayNeedConvert as it was.
                if (value.HasValue && value.Value.HasValue) selectedValue = value;
            }
            else if (targetType == typeof(int))
            {
                var value = provider.GetValueInt32(valueKey);
                if (value.HasValue && value.Value.HasValue) selectedValue = value;
            }
            else
            {
                // Strings, enums and other types are converted by the caller.
                var value = provider.GetValue(valueKey);
                if (value.HasValue && value.Value != null)
                {
                    selectedValue = value;
                    mayNeedConvert = true;
                }
            }

            // With no value, the reflection lookup is skipped entirely.
            if (selectedValue == null) return;
            if (!rangeAttributeLoaded)
            {
                rangeAttribute = (AllowedRangeAttribute)Attribute.GetCustomAttribute(propInfo, typeof(AllowedRangeAttribute), true);
                rangeAttributeLoaded = true;
            }
            if (rangeAttribute != null)
            {
                // A value below the range is replaced by the range default, else the property default, else Min.
                var number = Convert.ToInt32(selectedValue.Value, System.Globalization.CultureInfo.InvariantCulture);
                // Values equal to Min are kept. There is no upper bound. Example: with Min 10,
                // value 5, range DefaultValue 0 and property default 30, the result is 30. With
                // range DefaultValue 20 it is 20. With no int property default it is 10.
                if (number < rangeAttribute.Min)
                {
                    int replacement = rangeAttribute.DefaultValue >= rangeAttribute.Min ? rangeAttribute.DefaultValue
                        : propDefaultValue is int ? (int)propDefaultValue : rangeAttribute.Min;
                    // Keeps the original value's source info, so the replacement still reports
                    // where the policy came from.
                    selectedValue = new ValueSet<object>(replacement, ((IHasSourceInfo)selectedValue).SourceInfo);
                    mayNeedConvert = true;
                }
            }
        }
    }
}
