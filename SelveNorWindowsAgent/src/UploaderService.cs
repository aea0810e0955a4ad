using System;
using System.Windows.Forms;

namespace SelveNor
{
	/// <summary>
	/// The service the agent hosts: the common uploader service, with the queue window as its
	/// interface.
	/// </summary>
	public class UploaderService : UploaderServiceCommon
	{
		/// <summary>
		/// Shows the main window on the UI thread; the call may arrive on a service thread.
		/// </summary>
		public override bool ShowInterface()
		{
			Form form = Program.MainForm;
			if (form == null)
			{
				return false;
			}

			FormUtils.ExecuteOnUiThread(() =>
			{
				form.Show();
				form.Activate();
			});
			return true;
		}

		public void CancelUpload(Guid elementId)
		{
			CancelUpload(new[] { elementId });
		}
	}
}
