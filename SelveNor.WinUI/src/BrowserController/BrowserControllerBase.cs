/*
 * Wraps a Windows Forms control of type T, created with the object, and exposes navigation and
 * document-loaded events that subclasses raise through the protected Fire methods. Handlers live
 * in one EventHandlerList keyed by static objects, so unsubscribed events need no delegate field.
 * InitAsync and IsInitialized default to an already-finished, ready state.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SelveNor.BrowserController
{
    public abstract class BrowserControllerBase<T> : IBrowserControllerBase, IDisposable
        where T : Control, new()
    {
        private static readonly object eventKeyBeforeNavigating = new object();
        public event EventHandler<BrowserBeforeNavigatingEventArgs> BeforeNavigating
        {
            add { handlerList.AddHandler(eventKeyBeforeNavigating, value); }
            remove { handlerList.RemoveHandler(eventKeyBeforeNavigating, value); }
        }

        private static readonly object eventKeyDocumentLoaded = new object();
        public event EventHandler DocumentLoaded
        {
            add { handlerList.AddHandler(eventKeyDocumentLoaded, value); }
            remove { handlerList.RemoveHandler(eventKeyDocumentLoaded, value); }
        }

        protected T browser => control;

        public Control Control => control;

        protected void FireDocumentLoaded()
        {
            handlerList[eventKeyDocumentLoaded]?.DynamicInvoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// All handlers share one args object, so a later handler sees an earlier one's Cancel, and
        /// only the final value is copied to e. With no handlers, e.Cancel keeps whatever the
        /// caller set.
        /// </summary>
        protected void FireBeforeNavigation(Uri uri, CancelEventArgs e)
        {
            var beforeNavigating = (EventHandler<BrowserBeforeNavigatingEventArgs>)handlerList[eventKeyBeforeNavigating];
            if (beforeNavigating != null)
            {
                var args = new BrowserBeforeNavigatingEventArgs(uri);
                beforeNavigating.Invoke(this, args);
                e.Cancel = args.Cancel;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // The wrapped control is released only on the explicit Dispose path, never from a
            // finalizer.
            if (isDisposing)
            {
                browser.Dispose();
            }
        }

        public virtual Task InitAsync()
        {
            return Task.FromResult<object>(null);
        }

        virtual public bool IsInitialized => true;

        private readonly T control = new T();
        private readonly EventHandlerList handlerList = new EventHandlerList();
    }
}
