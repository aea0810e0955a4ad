using System.Collections.Generic;
using SelveNor.Settings;

namespace SelveNor
{
	/// <summary>
	/// Class to make Windows specific services and implementations available.
	/// </summary>
	public class WindowsBootstrapper : IClassFactoryBootstrapper
	{
		/// <seealso cref="IClassFactoryBootstrapper.AllFactoryAssemblyServices"/>
		public IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
		{
			get
			{
				// This bootstrapper contributes one assembly service, the Windows service
				// registration.
				yield return new RegisterServices();
			}
		}

		/// <seealso cref="IClassFactoryBootstrapper.Dependencies"/>
		public IEnumerable<IClassFactoryBootstrapper> Dependencies
		{
			get
			{
				// It depends on no other bootstrapper, so the sequence is empty rather than null.
				yield break;
			}
		}
	}
}
