/*
 * Creates instances of T and carries the dependency factory used for them.
 */
namespace SelveNor
{
	public interface IFactory<T>
		: IHasDependencyFactory
	{
		T Create();
	}
}
