/*
 * Declares the same settings, language and culture members as ISettingsLoader, under the UI helper
 * name.
 */
using System;
using SelveNor.DefaultServices;
using SelveNor.FTA;
using SelveNor.Integration;

namespace SelveNor
{
	#region interface IUiHelper

	public interface IUiHelper
	{
		SharedSettings Settings { get; set; }
		void SetLanguageId(string value);
		void SetUiCulture();

		event EventHandler CultureChanged;
	}

	#endregion

}
