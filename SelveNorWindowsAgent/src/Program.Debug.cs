/*
 * Debug-only helpers that open the drop-configuration dialog or a progress control wired to a live
 * uploader service. Calls to them are removed from non-DEBUG builds by the Conditional attribute.
 */
namespace SelveNor
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Forms;
	using SelveNor.WCF;

	static partial class Program
	{
		[Conditional("DEBUG")]
		private static void DebugShowConfigureDrop(string[] args)
		{
			FormUtils.Install();
			UiHelperWinForm.Register();

			List<string> files = new List<string>(Directory.EnumerateFiles(@"c:\"));

			// The extension of the first file in the root of C:\ becomes the only blocked
			// extension before the dialog opens.
			ClassFactory.Instance.SettingsProvider.CurrentSettings.BlockedExtensionsArray = new string[] { Path.GetExtension(files[0]).TrimStart('.') };

			frmConfigureDrop.Create(files.ToArray(), null).ShowDialog();
		}

		[Conditional("DEBUG")]
		private static void DebugShowProgressControl(string[] args)
		{
			FormUtils.Install();
			UiHelperWinForm.Register();

			Form form = new Form();
			((GenericEnvironmentInformation)Utils.EnvironmentInfo).ActiveWindowHandle = form.Handle;

			var pc = new ProgressControl();
			pc.ProgressWindowInitializer = (a) => { a.ShowControls = true; };
			form.Size = new System.Drawing.Size(1200, 400);
			pc.Dock = DockStyle.Fill;
			pc.Init();
			form.Controls.Add(pc);
			// The processor is subscribed before the service is registered and started, and the
			// dialog shows only after both.
			new ProcessorBase(new FileSelector()).Subscribe(pc);
			UploaderService = new UploaderService();
			ClassFactory.Instance.Register<IUploaderService>((cf) => { return Program.UploaderService; });
			Program.UploaderService.Start();
			form.ShowDialog();
		}
	}
}
