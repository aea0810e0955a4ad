/*
 * A lifecycle contract shared by browser controllers: the hosted Control, asynchronous
 * initialization, and navigation and load events; implementers are disposable.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SelveNor.BrowserController
{
    public interface IBrowserControllerBase : IDisposable
    {
        Control Control { get; }

        Task InitAsync();

        bool IsInitialized { get; }

        event EventHandler<BrowserBeforeNavigatingEventArgs> BeforeNavigating;

        event EventHandler DocumentLoaded;
    }
}
