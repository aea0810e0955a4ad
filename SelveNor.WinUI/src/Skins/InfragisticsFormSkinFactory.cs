/*
 * Adds to the shared SkinFactory the adapters that let UltraCalendarCombo and UltraNumericEditor
 * serve as date and numeric selectors. Each adapter keeps the editor it was made for and passes
 * every read and write through to the editor's own properties. Register has to run before a form
 * asks the factory for these skins, or SkinFactory.Create throws NotSupportedException.
 */
using System;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinSchedule;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// Registers the adapters that skin the Infragistics editors the forms use.
    /// </summary>
    public static class InfragisticsFormSkinFactory
    {
        public static void Register()
        {
            var factory = SkinFactory.Instance;

            // The pairs are keyed by the exact editor types; SkinFactory.Create also reaches
            // subclasses of these editors, and calling Register again replaces the same pairs.
            factory.Register<ISkinDateSelector, UltraCalendarCombo>(c => new CalendarComboSkin(c));
            factory.Register<ISkinNumericSelector, UltraNumericEditor>(c => new NumericEditorSkin(c));
        }

        /// <summary>
        /// The range is the calendar's MinDate and MaxDate.
        /// </summary>
        sealed class CalendarComboSkin : ControlSkin<UltraCalendarCombo>, ISkinDateSelector
        {
            public CalendarComboSkin(UltraCalendarCombo control)
                : base(control)
            {
            }

            public DateTime MinValue
            {
                get { return control.CalendarInfo.MinDate; }
                set { control.CalendarInfo.MinDate = value; }
            }

            public DateTime MaxValue
            {
                get { return control.CalendarInfo.MaxDate; }
                set { control.CalendarInfo.MaxDate = value; }
            }

            public DateTime SelectedDate
            {
                // Value is an object here, so the unboxing cast expects it to hold a DateTime.
                get { return (DateTime)control.Value; }
                set { control.Value = value; }
            }
        }

        /// <summary>
        /// The editor keeps its value and range as objects holding an int; an empty editor reads as
        /// null.
        /// </summary>
        sealed class NumericEditorSkin : ControlSkin<UltraNumericEditor>, ISkinNumericSelector
        {
            public NumericEditorSkin(UltraNumericEditor control)
                : base(control)
            {
            }

            public int MinValue
            {
                // Convert.ToInt32 reads whatever numeric object the editor stores and rounds
                // fractions to even, so 2.5 reads as 2 and 3.5 as 4.
                get { return Convert.ToInt32(control.MinValue); }
                set { control.MinValue = value; }
            }

            public int MaxValue
            {
                get { return Convert.ToInt32(control.MaxValue); }
                set { control.MaxValue = value; }
            }

            public int? Value
            {
                // Null is checked first because Convert.ToInt32 of a null object returns 0, which
                // would make an empty editor look like it holds zero.
                get { return control.Value == null ? (int?)null : Convert.ToInt32(control.Value); }
                // A null int? boxes to null, which leaves the editor empty.
                set { control.Value = value; }
            }
        }
    }
}
