namespace SelveNor
{
    /// <summary>
    /// What the item events do when Outlook is about to save an attachment into an item (policy
    /// ProcessBeforeAttachmentSave).
    /// </summary>
    internal enum ProcessBeforeAttachmentSave
    {
        /// <summary>
        /// The attachment is saved as Outlook does; only its addition is acted on.
        /// </summary>
        None = 0,

        /// <summary>
        /// An attachment that goes to the secure upload is removed from the item and its save is
        /// cancelled.
        /// </summary>
        RemoveAndCancel = 1
    }
}
