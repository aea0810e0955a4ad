/*
 * Gives the class factory one new RegisterServices assembly service and declares a new
 * WindowsBootstrapper as its only dependency.
 */
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    public class WindowsUiBootstrapper : IClassFactoryBootstrapper
    {
        public System.Collections.Generic.IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
        {
            get
            {
                yield return new RegisterServices();
            }
        }

        public System.Collections.Generic.IEnumerable<IClassFactoryBootstrapper> Dependencies
        {
            get { yield return new WindowsBootstrapper(); }
        }
    }
}
