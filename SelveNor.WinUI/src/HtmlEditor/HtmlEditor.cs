using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SelveNor.HtmlEditor {
	/// <summary>
	/// The message body editor placed on frmEditMessage: hosts an HtmlEditorComponent filling the
	/// control and passes the browser's key events on as its own.
	/// </summary>
	[ComVisible( false )]
	public class HtmlEditor : UserControl {
		private readonly HtmlEditorComponent editor;
		private bool designModeSet;

		public HtmlEditor() {
			editor = new HtmlEditorComponent();
			editor.Dock = DockStyle.Fill;
			// The browser may not have its document yet when the component sets design mode in its
			// constructor, so it is set again once the document has loaded.
			editor.DocumentCompleted += delegate {
				if( !designModeSet ) {
					designModeSet = true;
					editor.SetDesignMode( true );
				}
			};
			// The browser takes no KeyDown handler; its PreviewKeyDown is raised as both events.
			editor.PreviewKeyDown += delegate( object sender, PreviewKeyDownEventArgs e ) {
				OnPreviewKeyDown( e );
				OnKeyDown( new KeyEventArgs( e.KeyData ) );
			};
			Controls.Add( editor );
		}

		/// <summary>
		/// The whole document as html, or null while the browser has no document. Under Mono the
		/// browser never has one, so the body can't be edited there: it is the empty document the
		/// editor is loaded with.
		/// </summary>
		public string FullHtml {
			get { return editor.GetFullHtml() ?? ( Type.GetType( "Mono.Runtime" ) != null ? "<html><body></body></html>" : null ); }
		}

		protected override void OnGotFocus( EventArgs e ) {
			base.OnGotFocus( e );
			editor.Focus();
		}
	}
}
