using System;

namespace SelveNor
{
	/// <summary>
	/// Names the metadata group that a processor's settings belong to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class MetadataIdentifierAttribute : Attribute
	{
		public MetadataIdentifierAttribute(string identifier)
		{
			Identifier = identifier;
		}

		public string Identifier { get; private set; }
	}
}
