using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// Late-bound access to an Outlook mail, which also has an HTML body.
    /// </summary>
    internal sealed class ComMailItemWrapper : ComItemWrapper, IComItemHtmlBody
    {
        /// <summary>
        /// OlBodyFormat.olFormatHTML.
        /// </summary>
        private const int OlFormatHtml = 2;

        internal ComMailItemWrapper(object item)
            : base(item, false)
        {
        }

        /// <summary>
        /// False also when the format cannot be read.
        /// </summary>
        public bool IsInHtmlFormat
        {
            get { return OutlookProcessingLogic.IsFormatHtml(Item) == true; }
        }

        public string HTMLBody
        {
            get { return OutlookProcessingLogic.GetComProperty(Item, "HTMLBody") as string; }
            set { OutlookProcessingLogic.SetComProperty(Item, "HTMLBody", value); }
        }

        public void ConvertToHtml()
        {
            OutlookProcessingLogic.SetComProperty(Item, "BodyFormat", Enum.ToObject(typeof(Outlook.OlBodyFormat), OlFormatHtml));
        }

        /// <summary>
        /// A mail has no associated item.
        /// </summary>
        public override IComItemWrapper GetAssociatedItem()
        {
            return null;
        }
    }
}
