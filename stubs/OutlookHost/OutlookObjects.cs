// Stand-in for the host (Outlook): the objects that answer the add-in's calls, written from the
// add-in's calls. The add-in reaches an item late-bound, by member name (Subject, Body,
// HTMLBody, Recipients, Attachments, Sent, SaveAs, Save, Send), and by the _MailItem type test; the
// members below carry those names. They hold what the host and the add-in set; sending is left to
// the host.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// Outlook: the windows the host has open and in front, and its session.
	/// </summary>
	public class Application : _Application
	{
		/// <summary>
		/// The inspector in front, or null.
		/// </summary>
		public Inspector CurrentInspector { get; set; }

		/// <summary>
		/// The explorer in front, or null.
		/// </summary>
		public Explorer CurrentExplorer { get; set; }

		public Explorers Explorers { get; } = new Explorers();

		/// <summary>
		/// The session (the add-in reads its Exchange stores late-bound); none unless the host sets one.
		/// </summary>
		public object Session { get; set; }

		public Inspector ActiveInspector() => CurrentInspector;

		public Explorer ActiveExplorer() => CurrentExplorer;

		/// <summary>
		/// The inspector in front, else the explorer.
		/// </summary>
		public object ActiveWindow() => (object)CurrentInspector ?? CurrentExplorer;
	}

	/// <summary>
	/// A window showing one item.
	/// </summary>
	public class Inspector : _Inspector
	{
		public Inspector(object currentItem)
		{
			CurrentItem = currentItem;
		}

		public object CurrentItem { get; set; }
		public object WordEditor { get; set; }
		public int Width { get; set; }

		/// <summary>
		/// Brings the window to the front; there is no screen window here, so nothing moves.
		/// </summary>
		public void Activate()
		{
		}
	}

	/// <summary>
	/// The main window.
	/// </summary>
	public class Explorer : _Explorer
	{
		/// <summary>
		/// The Word document of the inline reply shown in the reading pane, or null.
		/// </summary>
		public object ActiveInlineResponseWordEditor { get; set; }
	}

	/// <summary>
	/// A list counted from 1, as Outlook's collections are.
	/// </summary>
	public class OutlookCollection<T>
	{
		protected readonly List<T> items = new List<T>();

		public int Count => items.Count;

		public T Item(int index) => items[index - 1];
	}

	public class Explorers : OutlookCollection<Explorer>
	{
		public void Add(Explorer explorer) => items.Add(explorer);
	}

	/// <summary>
	/// A mail as the host composes it: subject, plain and HTML body, recipients and attachments.
	/// </summary>
	public class MailItem : _MailItem
	{
		/// <summary>
		/// Raised when Send is called; the host then raises ItemSend and, unless it is cancelled, sends
		/// the item.
		/// </summary>
		public event EventHandler SendRequested;

		private OlBodyFormat bodyFormat = OlBodyFormat.olFormatPlain;
		private string body;

		public string Subject { get; set; }
		public string HTMLBody { get; set; }

		/// <summary>
		/// Setting the text of an HTML mail replaces its HTML body with that text, as Outlook does.
		/// </summary>
		public string Body
		{
			get => body;
			set
			{
				body = value;
				if (bodyFormat == OlBodyFormat.olFormatHTML)
					HTMLBody = TextAsHtml();
			}
		}

		/// <summary>
		/// Switching a plain mail to HTML gives it an HTML body made from its text, as Outlook does.
		/// </summary>
		public OlBodyFormat BodyFormat
		{
			get => bodyFormat;
			set
			{
				if (value == OlBodyFormat.olFormatHTML && string.IsNullOrEmpty(HTMLBody))
					HTMLBody = TextAsHtml();
				bodyFormat = value;
			}
		}

		private string TextAsHtml() => "<html><body><p>" + System.Net.WebUtility.HtmlEncode(Body ?? "").Replace("\n", "<br>") + "</p></body></html>";

		/// <summary>
		/// Whether the item has been sent; the host sets it when it sends the item.
		/// </summary>
		public bool Sent { get; set; }

		public Recipients Recipients { get; } = new Recipients();
		public Attachments Attachments { get; } = new Attachments();

		/// <summary>
		/// A free text field of the item that add-ins may use.
		/// </summary>
		public string Mileage { get; set; }

		/// <summary>
		/// The item's id in its store: empty until it is first saved.
		/// </summary>
		public string EntryID { get; private set; }

		/// <summary>
		/// The item holds its values itself; saving gives it its store id.
		/// </summary>
		public void Save()
		{
			if (EntryID == null)
				EntryID = Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Writes the item to path as text: the HTML body for olHTML, the plain body for any other
		/// format.
		/// </summary>
		public void SaveAs(string path, object type)
		{
			var html = type != null && Convert.ToInt32(type) == (int)OlSaveAsType.olHTML;
			File.WriteAllText(path, (html ? HTMLBody : Body) ?? "");
		}

		public void Send() => SendRequested?.Invoke(this, EventArgs.Empty);
	}

	public class Recipients : OutlookCollection<Recipient>
	{
		public void Add(Recipient recipient) => items.Add(recipient);
	}

	/// <summary>
	/// A recipient of a mail: its address, its role and its address book entry.
	/// </summary>
	public class Recipient
	{
		public string Name { get; set; }
		public string Address { get; set; }
		public OlMailRecipientType Type { get; set; }
		public AddressEntry AddressEntry { get; set; }
	}

	/// <summary>
	/// An address book entry; Type is the address kind ("SMTP", or "EX" for Exchange).
	/// </summary>
	public class AddressEntry
	{
		public string Address { get; set; }
		public string Type { get; set; }
	}

	public class Attachments : OutlookCollection<Attachment>
	{
		public Attachment this[int index] => Item(index);

		/// <summary>
		/// Attaches a copy of the file at path.
		/// </summary>
		public Attachment Add(string path)
		{
			var attachment = new Attachment(this, path);
			items.Add(attachment);
			return attachment;
		}

		internal void Remove(Attachment attachment) => items.Remove(attachment);
	}

	/// <summary>
	/// A file attached to an item, kept as the path of the file it was copied from.
	/// </summary>
	public class Attachment
	{
		private readonly Attachments owner;
		private readonly string source;

		internal Attachment(Attachments owner, string source)
		{
			this.owner = owner;
			this.source = source;
			FileName = Path.GetFileName(source);
			DisplayName = FileName;
		}

		public string FileName { get; set; }
		public string DisplayName { get; set; }

		/// <summary>
		/// The path of a linked file; empty, as attachments here are copies.
		/// </summary>
		public string PathName { get; set; }

		/// <summary>
		/// The size in bytes (the add-in reads it by name).
		/// </summary>
		public int Size => (int)new FileInfo(source).Length;

		public void SaveAsFile(string path) => File.Copy(source, path, true);

		public void Delete() => owner.Remove(this);
	}
}
