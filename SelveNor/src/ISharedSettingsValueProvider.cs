/*
 * Reads settings by ValueKey as ValueSet results, either untyped or as nullable bool, nullable int
 * or string array.
 */
namespace SelveNor {
	public interface ISharedSettingsValueProvider {
		ValueSet<object> GetValue(ValueKey key);
		ValueSet<bool?> GetValueBool(ValueKey key);
		ValueSet<int?> GetValueInt32(ValueKey key);
		ValueSet<string[]> GetValueArray(ValueKey key);

		/// <summary>
		/// BeginInit and EndInit bracket an initialization phase.
		/// </summary>
		void BeginInit();
		void EndInit();
	}
}
