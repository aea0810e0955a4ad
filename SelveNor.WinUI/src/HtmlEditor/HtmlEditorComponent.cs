using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using mshtml;

namespace SelveNor.HtmlEditor {
	[ComVisible( false )]
	internal class HtmlEditorComponent : WebBrowser {
		private IHTMLDocument2 _doc;

		public string GetFullHtml() {
			// The cast passes null through, letting the null check below cover a document that was
			// never captured.
			HTMLDocument doc = (HTMLDocument)_doc;
			if( doc != null ) {
				IHTMLElement h = doc.documentElement;
				if( h != null ) {
					try {
						return h.outerHTML;
					} finally {
						Marshal.ReleaseComObject( h );
					}
				}
			}
			return null;
		}

		public HtmlEditorComponent() {
			AllowNavigation = false;
			AllowWebBrowserDrop = false;
			ScriptErrorsSuppressed = true;

			// Once document text has been loaded with a non-null value,
			// appending new html to DocumentText creates a full-fledged 
			// html document. Setting it to "" doesn't work as expected.
			DocumentCompleted += OnInitialDocumentCompleted;
			DocumentText = "<html><body></body></html>";

			SetDesignMode( true );
		}

		private void OnInitialDocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e ) {
			DocumentCompleted -= OnInitialDocumentCompleted;
			SetDesignMode( true );
		}

		public void SetDesignMode( bool on ) {
			if( Document != null ) {
				// Caches the document interface that GetFullHtml, BodyHtml and GetCurrentTextRange
				// read; until this runs with a loaded Document, _doc stays null.
				_doc = (IHTMLDocument2)Document.DomDocument;
				_doc.designMode = on ? "On" : "Off";
			}
		}

		public string BodyHtml {
			get {
				IHTMLElement b = _doc != null ? _doc.body : null;
				if( b == null )
					return null;
				try {
					return b.innerHTML;
				} finally {
					Marshal.ReleaseComObject( b );
				}
			}
			set {
				IHTMLElement b = _doc != null ? _doc.body : null;
				if( b == null ) {
					if( !String.IsNullOrEmpty( value ) )
						Document.Write( value );
				} else {
					// Released only on this branch; the null branch has no body to release, so it
					// writes the markup straight into the document instead.
					b.innerHTML = value;
					Marshal.ReleaseComObject( b );
				}
			}
		}

		public TextRange GetCurrentTextRange() {
			// Before a document is captured there is no selection, and the range is not valid.
			IHTMLSelectionObject selection = _doc != null ? _doc.selection : null;
			TextRange range = new TextRange( selection );
			try {
				// The TextRange keeps what it needs from the selection, so if releasing fails it
				// is disposed before the error propagates.
				if( selection != null )
					Marshal.ReleaseComObject( selection );
				return range;
			} catch {
				range.Dispose();
				throw;
			}
		}
	}
}
