// Stand-in for the host (Outlook's interop types): the interfaces and enums the add-in names, written
// from the add-in's calls. The objects that answer them are in OutlookObjects.cs.
namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// The file format an item is saved as.
	/// </summary>
	public enum OlSaveAsType
	{
		olTXT,
		olRTF,
		olHTML,
		olMSG,
		olDoc
	}

	/// <summary>
	/// The role of a recipient in a mail.
	/// </summary>
	public enum OlMailRecipientType
	{
		olOriginator,
		olTo,
		olCC,
		olBCC
	}

	/// <summary>
	/// The format of an item's body.
	/// </summary>
	public enum OlBodyFormat
	{
		olFormatUnspecified = 0,
		olFormatPlain = 1,
		olFormatHTML = 2,
		olFormatRichText = 3
	}

	/// <summary>
	/// How the session is connected to Exchange.
	/// </summary>
	public enum OlExchangeConnectionMode
	{
		olNoExchange,
		olOnline
	}

	/// <summary>
	/// The kind of Exchange store a store is.
	/// </summary>
	public enum OlExchangeStoreType
	{
		olPrimaryExchangeMailbox
	}

	/// <summary>
	/// Outlook itself: its active windows and its session.
	/// </summary>
	public interface _Application
	{
		Explorers Explorers { get; }

		object Session { get; }

		Inspector ActiveInspector();

		Explorer ActiveExplorer();

		/// <summary>
		/// The window in front: an inspector or an explorer, or null.
		/// </summary>
		object ActiveWindow();
	}

	/// <summary>
	/// A window showing one item.
	/// </summary>
	public interface _Inspector
	{
		object CurrentItem { get; }

		/// <summary>
		/// The Word document that edits the item's body.
		/// </summary>
		object WordEditor { get; }

		int Width { get; }
	}

	/// <summary>
	/// The main window, showing a folder (and an inline reply in its reading pane).
	/// </summary>
	public interface _Explorer
	{
	}

	/// <summary>
	/// A mail, as told apart from meetings and appointments.
	/// </summary>
	public interface _MailItem
	{
	}
}
