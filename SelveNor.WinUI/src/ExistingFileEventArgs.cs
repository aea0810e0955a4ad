/*
 * Event data that carries a ResendFileInfo, which only this assembly can set.
 */
using System;

namespace SelveNor
{
    [Serializable]
    public class ExistingFileEventArgs : EventArgs
    {
        public ResendFileInfo FileInfo { get; internal set; }
    }
}
