// Host example for the Outlook add-in (SelveNor.OutlookAddin): it does what Outlook and Add-in Express do for the
// add-in and no more. It creates the add-in module, raises its start events and the ribbon loads,
// opens a compose inspector on a stand-in mail and activates it, runs the steps given on the
// command line (ribbon buttons by their control ids, send, close), then raises the shutdown
// events. A mail that goes out is printed: recipients, subject, body and attachments.
//
//   OutlookHostExample.exe [/to:addr]... [/cc:addr]... [/subject:text] [/body:text] [/html:text]
//                          [/attach:path]... [step]...
//   steps: click:<ribbon control id>   send   close   wait:<seconds>
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using SelveNor;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookHostExample
{
	internal static class Program
	{
		/// <summary>
		/// What Outlook hands to a ribbon callback: the control's id and the window it was pressed in.
		/// </summary>
		private sealed class RibbonControl : IRibbonControl
		{
			public RibbonControl(string id, object context)
			{
				Id = id;
				Context = context;
			}

			public string Id { get; }
			public object Context { get; }
		}

		private static AddinModule module;
		private static ADXOutlookAppEvents appEvents;
		private static Application outlook;
		private static Inspector inspector;
		private static int exitCode;

		[STAThread]
		private static int Main(string[] args)
		{
			var mail = new MailItem();
			var steps = new List<string>();
			foreach (var arg in args)
			{
				var colon = arg.IndexOf(':');
				var name = arg.StartsWith("/") && colon > 0 ? arg.Substring(1, colon - 1).ToLowerInvariant() : null;
				var value = name == null ? null : arg.Substring(colon + 1);
				switch (name)
				{
					case "to":
					case "cc":
					case "bcc":
						mail.Recipients.Add(new Recipient
						{
							Name = value,
							Address = value,
							Type = name == "to" ? OlMailRecipientType.olTo : name == "cc" ? OlMailRecipientType.olCC : OlMailRecipientType.olBCC,
							AddressEntry = new AddressEntry { Address = value, Type = "SMTP" }
						});
						break;
					case "subject":
						mail.Subject = value;
						break;
					case "body":
						mail.Body = value;
						break;
					case "html":
						mail.HTMLBody = value;
						mail.BodyFormat = OlBodyFormat.olFormatHTML;
						break;
					case "attach":
						mail.Attachments.Add(value);
						break;
					default:
						steps.Add(arg);
						break;
				}
			}

			System.Windows.Forms.Application.EnableVisualStyles();
			outlook = new Application();
			module = new AddinModule { HostApplication = outlook, HostMajorVersion = 16, HostVersion = "16.0.0.0", HostStartMode = ADXHostStartMode.MailCompose };
			appEvents = module.GetContainer().Components.OfType<ADXOutlookAppEvents>().First();

			module.RaiseAddinInitialize();
			foreach (var ribbonId in new[] { "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Explorer" })
				module.RaiseRibbonBeforeLoad(new ADXRibbonBeforeLoadEventArgs(ribbonId, RibbonXml()));
			module.RaiseRibbonLoaded(null);
			module.RaiseAddinStartupComplete();

			// The compose window: the mail in an inspector, in front.
			mail.SendRequested += (s, e) => Send(mail);
			inspector = new Inspector(mail);
			outlook.CurrentInspector = inspector;
			appEvents.RaiseInspectorActivate(inspector, "Drafts");

			foreach (var button in RibbonButtons(ADXRibbons.Ribbon_SendMessages).Where(b => b.Visible))
				Console.WriteLine("ribbon {0}: {1}", button.Id, button.Caption);

			// The steps run one after another on the UI thread, while its messages are pumped.
			var queue = new Queue<string>(steps);
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				timer.Stop();
				if (queue.Count == 0)
				{
					Shutdown();
					System.Windows.Forms.Application.ExitThread();
					return;
				}
				var step = queue.Dequeue();
				var delay = RunStep(step, mail);
				timer.Interval = Math.Max(delay, 100);
				timer.Start();
			};
			timer.Start();
			System.Windows.Forms.Application.Run();
			return exitCode;
		}

		/// <summary>
		/// Runs one step; returns how long to wait before the next.
		/// </summary>
		private static int RunStep(string step, MailItem mail)
		{
			Console.WriteLine("step " + step);
			try
			{
				if (step.StartsWith("click:"))
					Click(step.Substring("click:".Length));
				else if (step == "send")
					Send(mail);
				else if (step == "close")
				{
					appEvents.RaiseInspectorClose(inspector, "Drafts");
					outlook.CurrentInspector = null;
				}
				else if (step.StartsWith("wait:"))
					return int.Parse(step.Substring("wait:".Length)) * 1000;
				else
				{
					Console.WriteLine("unknown step " + step);
					exitCode = 2;
				}
			}
			catch (System.Exception ex)
			{
				Console.WriteLine("step failed: " + ex);
				exitCode = 1;
			}
			return 100;
		}

		/// <summary>
		/// Presses a ribbon control of the add-in by its id, in the compose window.
		/// </summary>
		private static void Click(string id)
		{
			var control = module.GetContainer().Components.OfType<ADXRibbonCustomControl>().FirstOrDefault(c => c.Id == id);
			var ribbonControl = new RibbonControl(id, inspector);
			if (control is ADXRibbonButton button)
				button.RaiseOnClick(ribbonControl, false);
			else if (control is ADXRibbonSplitButton split)
				split.RaiseOnClick(ribbonControl, false);
			else if (control is ADXRibbonDialogBoxLauncher launcher)
				launcher.RaiseOnAction(ribbonControl, false);
			else
				throw new ArgumentException("No ribbon button " + id);
		}

		/// <summary>
		/// Outlook's send: ItemSend, and unless the add-in cancels it, the mail goes out.
		/// </summary>
		private static void Send(MailItem mail)
		{
			var e = new ADXOlItemSendEventArgs(mail);
			appEvents.RaiseItemSend(e);
			if (e.Cancel)
			{
				Console.WriteLine("send cancelled");
				return;
			}
			mail.Sent = true;
			var text = new StringBuilder("sent\n");
			for (var i = 1; i <= mail.Recipients.Count; i++)
				text.AppendFormat("{0}: {1}\n", mail.Recipients.Item(i).Type, mail.Recipients.Item(i).Address);
			text.AppendFormat("Subject: {0}\n", mail.Subject);
			text.AppendFormat("Body: {0}\n", mail.Body);
			if (!string.IsNullOrEmpty(mail.HTMLBody))
				text.AppendFormat("HTMLBody: {0}\n", mail.HTMLBody);
			for (var i = 1; i <= mail.Attachments.Count; i++)
				text.AppendFormat("Attachment: {0}\n", mail.Attachments.Item(i).FileName);
			Console.Write(text);
			if (inspector != null && inspector.CurrentItem == mail)
			{
				appEvents.RaiseInspectorClose(inspector, "Drafts");
				outlook.CurrentInspector = null;
			}
		}

		/// <summary>
		/// Outlook closing: the add-in's shutdown events.
		/// </summary>
		private static void Shutdown()
		{
			module.RaiseAddinBeginShutdown();
			module.RaiseAddinFinalize();
			module.Dispose();
			Console.WriteLine("shutdown");
		}

		private static IEnumerable<ADXRibbonCustomControl> RibbonButtons(ADXRibbons ribbon)
		{
			return module.GetContainer().Components.OfType<ADXRibbonCustomControl>()
				.Where(c => (c is ADXRibbonButton || c is ADXRibbonSplitButton) && (c.Ribbons & ribbon) != 0 && !string.IsNullOrEmpty(c.Id));
		}

		/// <summary>
		/// The ribbon XML Add-in Express hands Outlook for the add-in's tabs: each tab with its
		/// groups and their controls, by id and caption.
		/// </summary>
		private static string RibbonXml()
		{
			XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
			Func<ADXRibbonCustomControl, XElement> element = null;
			element = c =>
			{
				var kind = c is ADXRibbonTab ? "tab" : c is ADXRibbonGroup ? "group" : c is ADXRibbonSplitButton ? "splitButton" : c is ADXRibbonMenu ? "menu" : "button";
				var e = new XElement(ns + kind, new XAttribute("id", c.Id ?? ""), new XAttribute("label", c.Caption ?? ""));
				if (c is ADXRibbonContainerControl container)
					e.Add(container.Controls.Select(element));
				return e;
			};
			var tabs = module.GetContainer().Components.OfType<ADXRibbonTab>().Select(element);
			return new XElement(ns + "customUI", new XElement(ns + "ribbon", new XElement(ns + "tabs", tabs))).ToString();
		}
	}
}
