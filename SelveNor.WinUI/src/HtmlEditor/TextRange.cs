/*
 * Wraps the text range of an MSHTML selection and runs editing commands on it for an HTML editor.
 * The constructor asks the selection for a range and keeps it only when it casts to IHTMLTxtRange;
 * otherwise the wrapper is empty and IsValid is false. Every member goes through the Range
 * property, which throws InvalidOperationException on an empty wrapper, so callers check IsValid
 * first. Reads use queryCommandState or queryCommandValue, and writes use execCommand or pasteHTML
 * on that same range. Dispose releases the COM range.
 */
using mshtml;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SelveNor.HtmlEditor
{
    [ComVisible(false)]
    public sealed class TextRange : System.IDisposable
    {
        /// <summary>
        /// Null when the selection gave no text range; IsValid and Range both test it.
        /// </summary>
        private readonly IHTMLTxtRange range;

        internal TextRange(IHTMLSelectionObject sel)
        {
            try
            {
                // A control selection yields a control range, so this cast throws; the empty catch
                // absorbs that and any createRange failure, leaving range null.
                range = (IHTMLTxtRange)sel.createRange();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Check this before using any other member, since each one reads Range and throws when
        /// this is false.
        /// </summary>
        public bool IsValid
        {
            get { return range != null; }
        }

        /// <summary>
        /// The single access point for every command here, so an empty wrapper fails with one clear
        /// message instead of a NullReferenceException at each call.
        /// </summary>
        internal mshtml.IHTMLTxtRange Range
        {
            get
            {
                // to get the dev message
                if (range == null)
                    throw new System.InvalidOperationException("Current range is not a text range");

                return range;
            }
        }
        #region Fonts

        /// <summary>
        /// Hidden from designer serialization, so the Windows Forms designer never stores this live
        /// selection value.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FontSize
        {
            // queryCommandValue can return null when the selection mixes sizes; that reads as an
            // empty string.
            get { return System.Convert.ToString(Range.queryCommandValue("FontSize")); }
            set
            {
                // Null or empty is skipped, so writing back an empty value read from a mixed-size
                // selection changes nothing.
                if (!string.IsNullOrEmpty(value))
                {
                    Range.execCommand("FontSize", false, value);
                }
            }
        }

        /// <summary>
        /// Insert a image into selected position.
        /// </summary>
        public void InsertImage()
        {
            // showUI is true and no source is given, so the browser opens its own image dialog.
            Range.execCommand("InsertImage", true, null);
        }

        /// <summary>
        /// Insert a html 
        /// </summary>
        /// <param name="html">The html code to be inserted.</param>
        public void InsertHtml(string html)
        {
            // Replaces the range's current content with the markup, bypassing execCommand.
            Range.pasteHTML(html);
        }

        /// <summary>
        /// Insert paragraph. 
        /// It does not support repeating insertion.
        /// </summary>
        public void InsertParagraph()
        {
            Range.execCommand("insertparagraph", false, null);
        }
        #endregion Fonts

        #region Format
        public bool Bold
        {
            get { return Range.queryCommandState("Bold"); }
            set
            {
                // The command toggles on the range, so it is only sent when the state differs.
                if (value != Range.queryCommandState("Bold"))
                    Range.execCommand("Bold", false, value);
            }
        }
        public bool Italic
        {
            get { return Range.queryCommandState("Italic"); }
            set
            {
                // Uses the same compare-then-send as Bold: with Italic already on, setting true
                // sends no command.
                if (value != Range.queryCommandState("Italic"))
                    Range.execCommand("Italic", false, value);
            }
        }
        public bool Underline
        {
            get { return Range.queryCommandState("Underline"); }
            set
            {
                // Uses the same state check, so setting Underline false on plain text does
                // nothing.
                if (value != Range.queryCommandState("Underline"))
                    Range.execCommand("Underline", false, value);
            }
        }

        /// <summary>
        /// Insert a ordered list into selection.
        /// </summary>
        public void InsertOrderedList()
        {
            Range.execCommand("InsertOrderedList", false, null);
        }

        /// <summary>
        /// Insert a unord ered list into selection.
        /// </summary>
        public void InsertUnorderedList()
        {
            Range.execCommand("InsertUnorderedList", false, null);
        }
        #endregion Format
        #region Clipboard

        public void Copy()
        {
            Range.execCommand("Copy", false, null);
        }

        public void Cut()
        {
            Range.execCommand("Cut", false, null);
        }

        public void Paste()
        {
            Range.execCommand("Paste", false, null);
        }
        #endregion Clipboard
        #region Editing

        public void Delete()
        {
            Range.execCommand("Delete", false, null);
        }

        public void Indent()
        {
            Range.execCommand("Indent", false, null);
        }

        public void Outdent()
        {
            Range.execCommand("Outdent", false, null);
        }

        public void InsertLink()
        {
            // No URL is given here: showUI true lets the browser ask for it in its own link dialog.
            Range.execCommand("CreateLink", true, null);
        }
        #endregion Editing
        #region Paragraph Alignment
        /// <summary>
        /// The alignment setters act only on true; to change alignment, set a different Justify
        /// property to true.
        /// </summary>
        public bool JustifyLeft
        {
            get
            {
                return Range.queryCommandState("JustifyLeft");
            }
            set
            {
                // False is ignored, so JustifyLeft = false on a left-aligned paragraph leaves it
                // left-aligned.
                if (value)
                    Range.execCommand("JustifyLeft", false, value);
            }
        }

        public bool JustifyRight
        {
            get { return Range.queryCommandState("JustifyRight"); }
            set
            {
                if (value)
                    Range.execCommand("JustifyRight", false, value);
            }
        }
        public bool JustifyCenter
        {
            get { return Range.queryCommandState("JustifyCenter"); }
            set
            {
                if (value)
                    Range.execCommand("JustifyCenter", false, value);
            }
        }
        public bool JustifyFull
        {
            get { return Range.queryCommandState("JustifyFull"); }
            set
            {
                if (value)
                    Range.execCommand("JustifyFull", false, value);
            }
        }

        /// <summary>
        /// Insert a horizontal line into selected position.
        /// </summary>
        public void InsertRule()
        {
            Range.execCommand("InsertHorizontalRule", false, null);
        }
        #endregion Paragraph Alignment
        /// <summary>
        /// Follows the FontSize rules: a null command value reads as an empty string, and an empty
        /// value is not applied.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FontName
        {
            get { return System.Convert.ToString(Range.queryCommandValue("FontName")); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Range.execCommand("FontName", false, value);
                }
            }
        }
        public string ForeColor
        {
            get { return Range.queryCommandValue("ForeColor").ToString(); }
            set
            {
                // Null or empty is skipped; any other string goes to the ForeColor command
                // unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    Range.execCommand("ForeColor", false, value);
                }
            }
        }
        /// <summary>
        /// Dispose the object itself.
        /// </summary>
        public void Dispose()
        {
            // An invalid wrapper has no range, so disposing it does nothing.
            if (range != null)
            {
                // Drops the runtime wrapper's reference now, so the COM range is not kept until
                // garbage collection.
                Marshal.ReleaseComObject(range);
            }
        }
    }
}
