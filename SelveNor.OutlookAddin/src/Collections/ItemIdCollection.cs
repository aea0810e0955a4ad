using System;
using System.Collections.Generic;
using System.Linq;

namespace SelveNor.Collections
{
    /// <summary>
    /// Values registered by item id; a lookup finds the value of any id that names the same item
    /// (ItemId.CanOriginateFrom), so a value registered before the item was saved is still found
    /// after. Used from the UI thread only.
    /// </summary>
    public class ItemIdCollection<T> where T : class
    {
        private readonly List<KeyValuePair<ItemId, T>> items = new List<KeyValuePair<ItemId, T>>();

        public IEnumerable<string> Keys
        {
            get { return items.Select(i => i.Key.ToString()).ToArray(); }
        }

        /// <summary>
        /// The value registered for the item, or null.
        /// </summary>
        public T Pick(ItemId id)
        {
            return items.Where(i => i.Key.CanOriginateFrom(id)).Select(i => i.Value).FirstOrDefault();
        }

        /// <summary>
        /// False when the value is already registered for this item.
        /// </summary>
        public bool Register(ItemId id, T value)
        {
            if (id.IsEmpty || items.Any(i => i.Value == value && i.Key.CanOriginateFrom(id)))
                return false;
            items.Add(new KeyValuePair<ItemId, T>(id, value));
            return true;
        }

        /// <summary>
        /// Removes the values registered for the item and hands each to onRemoved.
        /// </summary>
        public void Remove(ItemId id, Action<T> onRemoved)
        {
            var removed = items.Where(i => i.Key.CanOriginateFrom(id)).ToArray();
            foreach (var item in removed)
            {
                items.Remove(item);
                if (onRemoved != null)
                    onRemoved(item.Value);
            }
        }

        public void RemoveByValue(T value)
        {
            items.RemoveAll(i => i.Value == value);
        }
    }
}
