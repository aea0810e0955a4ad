using System;
using System.Collections.Generic;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// Turns a control into the skin interface asked for, through the adapters that the control
    /// libraries register (see WindowsFormsSkinFactory).
    /// </summary>
    public sealed class SkinFactory
    {
        static readonly SkinFactory instance = new SkinFactory();

        readonly Dictionary<KeyValuePair<Type, Type>, Func<object, object>> creators = new Dictionary<KeyValuePair<Type, Type>, Func<object, object>>();

        public static SkinFactory Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Registers how a TControl becomes a TSkin; a later registration of the same pair
        /// replaces the earlier one.
        /// </summary>
        public void Register<TSkin, TControl>(Func<TControl, TSkin> creator)
            where TSkin : class
        {
            if (creator == null)
                throw new ArgumentNullException("creator");

            lock (creators)
                creators[new KeyValuePair<Type, Type>(typeof(TSkin), typeof(TControl))] = c => creator((TControl)c);
        }

        /// <summary>
        /// Creates the skin of control. An adapter registered for a base class of the control
        /// serves derived controls too; the nearest class wins.
        /// </summary>
        public void Create<TSkin, TControl>(TControl control, out TSkin skin)
            where TSkin : class
        {
            if (control == null)
                throw new ArgumentNullException("control");

            for (Type type = control.GetType(); type != null; type = type.BaseType)
            {
                Func<object, object> creator;
                lock (creators)
                    creators.TryGetValue(new KeyValuePair<Type, Type>(typeof(TSkin), type), out creator);

                if (creator != null)
                {
                    skin = (TSkin)creator(control);
                    return;
                }
            }

            throw new NotSupportedException(string.Format("No {0} is registered for {1}", typeof(TSkin).Name, control.GetType().FullName));
        }
    }
}
