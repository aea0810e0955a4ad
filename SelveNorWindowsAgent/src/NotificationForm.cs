/*
 * Gives a form that starts half-transparent, turns opaque while active and is pinned 5 pixels
 * inside the bottom-right corner of the primary screen's working area. When the user closes it, it
 * hides instead, unless Windows shutdown, Task Manager or Application.Exit ends it. FirstInit runs
 * once, from a derived constructor or OnHandleCreated, and records the size. SetLocation places
 * the form by that recorded size until the first show, when OnVisibleChanged restores it, clears
 * it and sets TopMost.
 */
namespace SelveNor
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public partial class NotificationForm : Form
	{
		bool firstInit;
		const double OPACITY_INACTIVE = 0.5;

		Size originalSize;

		public NotificationForm()
		{
			this.InitializeComponent();
			FormUtils.FixDpi(this);
		}

		protected void FirstInit()
		{
			if ( !this.firstInit )
			{
				this.firstInit = true;
				this.Opacity = OPACITY_INACTIVE;

				this.originalSize = this.Size;

				this.SetLocation();
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			this.FirstInit();
			base.OnHandleCreated(e);
		}

		/// <summary>
		/// A Win32Exception from setting Opacity is dropped here; any other error goes to
		/// Utils.ExecuteAndTraceError.
		/// </summary>
		void SetOpacity(double opacity)
		{
			Utils.ExecuteAndTraceError(() =>
			{
				try
				{
					this.Opacity = opacity;
				}
				catch ( Win32Exception )
				{
					// ignore it
				}
			});
		}

		protected override void OnActivated(EventArgs e)
		{
			this.SetOpacity(1);
			base.OnActivated(e);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			this.SetOpacity(OPACITY_INACTIVE);
			base.OnDeactivate(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			switch ( e.CloseReason )
			{
			case CloseReason.WindowsShutDown:
			case CloseReason.TaskManagerClosing:
			case CloseReason.ApplicationExitCall:
				break;
			default:
				// Cancelling keeps the form and its handle, so Show can bring it back later.
				e.Cancel = true;
				this.Hide();
				break;
			}

			base.OnFormClosing(e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if ( this.Visible )
			{
				if ( !this.originalSize.IsEmpty )
				{
					this.Size = this.originalSize;
					// Clearing the recorded size makes this restore and TopMost happen only on the
					// first show; later placements use the current Size.
					this.originalSize = System.Drawing.Size.Empty;
					this.TopMost = true;
				}

				this.SetLocation();

				this.WindowState = FormWindowState.Normal;
			}

			base.OnVisibleChanged(e);
		}

		protected override void CreateHandle()
		{
			this.SetLocation();
			base.CreateHandle();
		}

		private void SetLocation()
		{
			Size size = this.originalSize;

			// Size is used only in Normal state, so a minimized or maximized form with no recorded
			// size is not moved.
			if ( size.IsEmpty && this.WindowState == FormWindowState.Normal )
			{
				size = this.Size;
			}

			if ( !size.IsEmpty )
			{
				Rectangle workingRectangle = Screen.PrimaryScreen.WorkingArea;

				// Example: a working area ending at Right 1920 and Bottom 1040 with a 284x262 form
				// gives location (1631, 773).
				this.Location = new Point(workingRectangle.Right - size.Width - 5, workingRectangle.Bottom - size.Height - 5);

				this.StartPosition = FormStartPosition.Manual;
			}
		}
	}
}
