/*
 * A file picker contract: set a starting folder, show the picker over an owner window, and read
 * the chosen paths.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Ionic.Zip;

namespace SelveNor
{
    public interface IFileDialogWithInitialFolder
    {
        bool ShowDialog(IWin32Window owner);
        string InitialFolder { get; set; }
        string[] SelectedFiles { get; }
    }
}
