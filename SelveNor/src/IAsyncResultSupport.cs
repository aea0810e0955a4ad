/*
 * Small shared contracts: an optional value, a source object, a reset hook, and a keyed delegate
 * list whose entries are added and removed per key.
 */
using System;

namespace SelveNor
{
	#region interface IHasValue

	interface IHasValue
	{
		bool HasValue { get; }
		object Value { get; }
	}

	#endregion

	#region interface IHasSourceInfo

	interface IHasSourceInfo
	{
		object SourceInfo { get; }
	}

	#endregion

	#region interface IResetHandler

	public interface IResetHandler
	{
		void Reset();
	}

	#endregion

	#region interface IDelegateListProvider

	public interface IDelegateListProvider : IDisposable
	{
		Delegate this[object key] { get; }
		void Add(object key, Delegate value);
		void Remove(object key, Delegate value);
	}
	#endregion
}
