/*
 * Looks up resource messages by property name and reports the resource type.
 */
using System;

namespace SelveNor
{
	public interface IResourceMessages
	{
		string this[string propertyName] { get; }
		Type ResourceType { get; }
	}
}
