/*
 * Wraps a System.ComponentModel EventHandlerList as an IDelegateListProvider that stores delegates
 * under key objects. Handlers added under the same key are combined, and the indexer returns the
 * combined delegate, or null when none is registered.
 */
using System;
using System.ComponentModel;
using WinUiSettings = SelveNor.WinUI.Base.Settings;

namespace SelveNor
{
    internal sealed class EventListDelegateProvider : IDelegateListProvider, IDisposable
    {
        public Delegate this[object key]
        {
            get
            {
                return list[key];
            }
        }

        public void Add(object key, Delegate value)
        {
            list.AddHandler(key, value);
        }

        public void Remove(object key, Delegate value)
        {
            list.RemoveHandler(key, value);
        }

        public void Dispose()
        {
            this.list.Dispose();
        }

        private readonly EventHandlerList list = new EventHandlerList();
    }
}
