/*
 * A dialog that Init sets up with a URL and an exception, and that is then shown or adjusted over
 * a parent window.
 */
using System.Windows.Forms;

namespace SelveNor
{
    public interface IShowUrlDialog
    {
        void Show(IWin32Window parentForm);
        void Adjust(IWin32Window parentForm);
        void Init(string useUrl, System.Exception ex);
    }
}
