/*
 * Holds shared settings and the UI language and culture, with an event for culture changes.
 */
using System;

namespace SelveNor
{
	public interface ISettingsLoader
	{
		SharedSettings Settings { get; set; }
		void SetLanguageId(string value);
		void SetUiCulture();
		event EventHandler CultureChanged;
	}
}
