using System;
using System.Collections.Generic;

namespace SelveNor.WinUI.Localization
{
	/// <summary>
	/// A set of localized values read by name.
	/// </summary>
	public interface IDataResourceSet
	{
		/// <summary>
		/// Returns the value stored under the name (ignoring case), or null.
		/// </summary>
		object GetValue(string name);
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

		public object GetValue(string name)
		{
			object value;
			return values.TryGetValue(name, out value) ? value : null;
		}
	}
}
