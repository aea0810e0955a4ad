namespace SelveNor
{
    /// <summary>
    /// Creates helper classes through a class factory; taken as a constructor parameter by classes
    /// that build their own helpers.
    /// </summary>
    public class ClassUtilities
    {
        private readonly IClassFactory factory;

        public ClassUtilities(IClassFactory factory)
        {
            this.factory = factory;
        }

        public T Create<T>() where T : class
        {
            return factory.CreatePolicy<T>();
        }

        public void CreatePolicy<T>(out T value) where T : class
        {
            value = factory.CreatePolicy<T>();
        }
    }
}
