/*
 * Lets a component be given the class factory it resolves dependencies from.
 */
namespace SelveNor
{
	#region interface IHasDependencyFactory

	public interface IHasDependencyFactory
	{
		IClassFactory DependencyFactory { get; set; }
	}
	#endregion
}
