/*
 * Drives the progress UI: whether sending is allowed, control visibility, shared settings, skin
 * refresh, the selected secure option and cancelling one item's upload.
 */
using System;
using System.Runtime.InteropServices;
using SelveNor.WinUI.Skins.Controls;

namespace SelveNor
{
    [ComVisibleAttribute(false)]
    public interface IProgressWindowHandler : IDisposable
    {
        bool CanSend();
        bool ShowControls { get; set; }
        SharedSettings Settings { get; set; }
        void UpdateSkin();
        SecureOption? SelectedSecureOption { get; }
        void CancelUpload(object item);
        IProgressControlSkin Skin { get; }
    }
}
