// Stand-in for the Infragistics UltraNumericEditor, written from the forms' calls (frmEditMessage,
// FormUtils): a text box holding a whole number, or nothing, between MinValue and MaxValue.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Infragistics.Win.UltraWinMaskedEdit;

namespace Infragistics.Win.UltraWinMaskedEdit
{
	/// <summary>
	/// How the mask's literals and prompts are treated when the text is shown or copied.
	/// </summary>
	public enum MaskMode
	{
		Raw
	}
}

namespace Infragistics.Win.UltraWinEditors
{
	/// <summary>
	/// Holds a whole number, or null when empty. Value, MinValue and MaxValue are objects holding an
	/// int; the mask and format settings are kept as properties.
	/// </summary>
	public class UltraNumericEditor : TextBox, ISupportInitialize
	{
		private object minValue = int.MinValue;
		private object maxValue = int.MaxValue;

		public object MinValue
		{
			get { return minValue; }
			set { minValue = Convert.ToInt32(value); }
		}

		public object MaxValue
		{
			get { return maxValue; }
			set { maxValue = Convert.ToInt32(value); }
		}

		/// <summary>
		/// The number typed, moved into [MinValue, MaxValue], or null when the box is empty. Setting a
		/// number outside [MinValue, MaxValue] is rejected; null empties the box.
		/// </summary>
		public object Value
		{
			get
			{
				int number;
				if (!int.TryParse(Text, out number))
					return null;
				return Math.Min((int)maxValue, Math.Max((int)minValue, number));
			}
			set
			{
				if (value == null) {
					Text = string.Empty;
					return;
				}
				int number = Convert.ToInt32(value);
				if (number < (int)minValue || number > (int)maxValue)
					throw new ArgumentOutOfRangeException("value");
				Text = number.ToString(FormatString);
			}
		}

		/// <summary>
		/// The .NET format the value is shown with.
		/// </summary>
		public string FormatString { get; set; }

		public string MaskInput { get; set; }

		public MaskMode MaskClipMode { get; set; }

		public MaskMode MaskDisplayMode { get; set; }

		public bool Nullable { get; set; }

		public char PromptChar { get; set; }

		/// <summary>
		/// Lets only digits (and a minus sign when MinValue is negative) be typed.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !(e.KeyChar == '-' && (int)minValue < 0))
				e.Handled = true;
			base.OnKeyPress(e);
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}
}
