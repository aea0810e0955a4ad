using System;
using System.Collections.Generic;

namespace SelveNor.WinUI.Localization
{
	/// <summary>
	/// A set of localized values.
	/// </summary>
	public interface IDataResourceSet
	{
	}

	/// <summary>
	/// Resource set holding its values in memory.
	/// </summary>
	public class CachedResourceSet : IDataResourceSet
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public IEnumerable<KeyValuePair<string, object>> AllCachedValues
		{
			get { return values; }
		}

		public void SetValue(string name, object value)
		{
			values[name] = value;
		}
	}
}
