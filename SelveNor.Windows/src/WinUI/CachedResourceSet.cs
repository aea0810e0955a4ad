using System;
using System.Collections.Generic;

namespace SelveNor.WinUI.Localization
{
	/// <summary>
	/// A set of localized values.
	/// </summary>
	public interface IDataResourceSet
	{
		/// <summary>
		/// Gets all names and values of the set.
		/// </summary>
		IEnumerable<KeyValuePair<string, object>> AllCachedValues { get; }

		/// <summary>
		/// Gets the value of the name, or null when the set has none.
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

		public bool IsEmpty
		{
			get { return values.Count == 0; }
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

		public bool Contains(string name)
		{
			return values.ContainsKey(name);
		}

		public void Clear()
		{
			values.Clear();
		}

		/// <summary>
		/// Copies all values of the other set into this one; its values replace those of the same name.
		/// </summary>
		public void Import(CachedResourceSet other)
		{
			foreach (var entry in other.values)
				values[entry.Key] = entry.Value;
		}
	}
}
