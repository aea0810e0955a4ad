using System;

namespace SelveNor
{
    /// <summary>
    /// The Word document that edits an Outlook item's body, driven late-bound.
    /// </summary>
    internal class ComWordEditor : IWordEditor
    {
        /// <summary>
        /// WdExportFormat.wdExportFormatPDF.
        /// </summary>
        private const int WdExportFormatPdf = 17;

        private object document;

        private ComWordEditor(object document)
        {
            this.document = document;
        }

        /// <summary>
        /// Null when there is no context or its window has no Word editor.
        /// </summary>
        public static IWordEditor Create(IOutlookItemContext context)
        {
            var document = context == null ? null : context.GetWordEditor();
            return document == null ? null : new ComWordEditor(document);
        }

        public void ExportAsPdf(string path)
        {
            OutlookProcessingLogic.InvokeComMethod(document, "ExportAsFixedFormat", path, WdExportFormatPdf);
        }

        public void Dispose()
        {
            OutlookProcessingLogic.ReleaseComObject(document);
            document = null;
        }
    }
}
