namespace SelveNor
{
    using System;
    using System.Runtime.InteropServices;
    using SelveNor.WCF;

    /// <summary>
    /// Provides information about item from batch.
    /// </summary>
    [Serializable, ComVisible(false)]
    public struct BatchElement
    {
        /// <summary>
        /// File item.
        /// </summary>        
        public FileItem FileItem { get; set; }

        /// <summary>
        /// Upload session id.
        /// </summary>
        public Guid SessionId { get; set; }

        /// <summary>
        /// Batch state.
        /// </summary>
        public BatchState BatchState { get; set; }
    }
}
