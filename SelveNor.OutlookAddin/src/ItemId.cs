using System;

namespace SelveNor
{
    /// <summary>
    /// Identifies an Outlook item across the wrappers Outlook hands out for it: the id the add-in
    /// stamped on the item (kept in its Mileage property), its store entry id once saved, and the
    /// key it is looked up by, which is the first of the two that is set.
    /// </summary>
    public struct ItemId : IEquatable<ItemId>
    {
        public readonly string Key;
        public readonly string MileageId;
        public readonly string EntryId;

        public ItemId(string mileageId, string entryId)
        {
            MileageId = string.IsNullOrEmpty(mileageId) ? null : mileageId;
            EntryId = string.IsNullOrEmpty(entryId) ? null : entryId;
            Key = MileageId ?? EntryId;
        }

        public bool IsEmpty
        {
            get { return Key == null; }
        }

        /// <summary>
        /// True when both ids name the same item: the same stamped id, or the same entry id.
        /// </summary>
        public bool CanOriginateFrom(ItemId other)
        {
            return !IsEmpty && !other.IsEmpty &&
                ((MileageId != null && MileageId == other.MileageId) || (EntryId != null && EntryId == other.EntryId));
        }

        public bool Equals(ItemId other)
        {
            return Key == other.Key && MileageId == other.MileageId && EntryId == other.EntryId;
        }

        public override bool Equals(object obj)
        {
            return obj is ItemId && Equals((ItemId)obj);
        }

        public override int GetHashCode()
        {
            return Key == null ? 0 : Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key ?? string.Empty;
        }
    }
}
