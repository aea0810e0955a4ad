// Stand-in for the outside CredentialStore library (a wrapper of the Windows Credential Manager),
// which is not served here. It keeps the credentials in an XML file under the user's
// application data folder (~/.config/CredentialStore/credentials.xml under Mono), one entry per
// target. Passwords are stored as given.
using System;
using System.IO;
using System.Xml;

namespace CredentialStore
{
	public enum CredentialType
	{
		Generic = 1
	}

	public enum PersistanceType
	{
		Enterprise = 3
	}

	/// <summary>
	/// One credential, found by its target name.
	/// </summary>
	public class Credential
	{
		private static readonly object lockObject = new object();

		public CredentialType Type { get; set; }
		public PersistanceType PersistanceType { get; set; }
		public string Target { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }

		/// <summary>
		/// The file holding the credentials.
		/// </summary>
		private static string StorePath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				                    "CredentialStore", "credentials.xml");
			}
		}

		/// <summary>
		/// Reads the user name and password stored for Target; false, with no password, when there is none.
		/// </summary>
		public bool Load()
		{
			lock (lockObject)
			{
				XmlElement entry = Find(Read(), this.Target, this.Type);
				if (entry == null)
				{
					this.Password = null;
					return false;
				}
				this.Username = entry.GetAttribute("username");
				this.Password = entry.InnerText;
				this.PersistanceType = (PersistanceType)Enum.Parse(typeof(PersistanceType), entry.GetAttribute("persistence"));
				return true;
			}
		}

		/// <summary>
		/// Stores the user name and password for Target, replacing what was stored for it.
		/// </summary>
		public bool Save()
		{
			if (string.IsNullOrEmpty(this.Target))
			{
				throw new InvalidOperationException("Target must be set");
			}
			lock (lockObject)
			{
				XmlDocument doc = Read();
				XmlElement entry = Find(doc, this.Target, this.Type);
				if (entry == null)
				{
					entry = doc.CreateElement("credential");
					doc.DocumentElement.AppendChild(entry);
				}
				entry.SetAttribute("target", this.Target);
				entry.SetAttribute("type", this.Type.ToString());
				entry.SetAttribute("persistence", this.PersistanceType.ToString());
				entry.SetAttribute("username", this.Username ?? "");
				entry.InnerText = this.Password ?? "";

				Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
				doc.Save(StorePath);
				return true;
			}
		}

		private static XmlDocument Read()
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			if (File.Exists(StorePath))
			{
				doc.Load(StorePath);
			}
			else
			{
				doc.AppendChild(doc.CreateElement("credentials"));
			}
			return doc;
		}

		private static XmlElement Find(XmlDocument doc, string target, CredentialType type)
		{
			foreach (XmlElement entry in doc.DocumentElement.GetElementsByTagName("credential"))
			{
				if (entry.GetAttribute("target") == target && entry.GetAttribute("type") == type.ToString())
				{
					return entry;
				}
			}
			return null;
		}
	}
}
