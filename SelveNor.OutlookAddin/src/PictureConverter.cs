using System.Drawing;
using stdole;

namespace SelveNor
{
    /// <summary>
    /// Turns images into the OLE pictures the ribbon's getImage callbacks return; AxHost's
    /// protected converters do the work.
    /// </summary>
    internal class PictureConverter : System.Windows.Forms.AxHost
    {
        private PictureConverter()
            : base(string.Empty)
        {
        }

        public static IPictureDisp ImageToPictureDisp(Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
