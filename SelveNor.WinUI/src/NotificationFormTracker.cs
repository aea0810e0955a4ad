using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace SelveNor
{
	/// <summary>
	/// The Notification form tracker.
	/// 
	/// Ensures that no two notifications are displayed on top of each other, 
	/// </summary>
	class NotificationFormTracker
	{
		/// <summary>
		/// The list of forms that are actively being shown
		/// </summary>
		private readonly HashSet<Form> shownNotificationForms = new HashSet<Form>();

		/// <summary>
		/// We need to know when the notification popups are closed.
		/// </summary>
		/// <param name="form">The form that was closed</param>
		public void OnClose(Form form)
		{
			// Called from the form's close handling; without it a closed form keeps its slot and
			// later notices stack above an empty spot.
			shownNotificationForms.Remove(form);
		}

		/// <summary>
		/// Adjusts the notification form so that they don't overlap
		/// </summary>
		/// <param name="form">The form that should be shown</param>
		/// <param name="screenRectangle">The screen rectangle</param>
		public void Adjust(Form form, Rectangle screenRectangle)
		{
			// only perform this action in case we are not already shown the notification popup
			if (!shownNotificationForms.Contains(form))
			{
				// get the initial location 
				Point loc = new Point(screenRectangle.Right - form.Width - 20, screenRectangle.Bottom - form.Height - 10);
				// Kept so a column that runs off the top can restart at the bottom edge.
				Point origLoc = loc;
				// now add to the list of forms we are tracking
				shownNotificationForms.Add(form);

				bool flag = true;
				int tries = 0;
				// At most 100 passes, so a screen too full to fit the form stops looping and
				// leaves it at the last tried spot.
				while (tries < 100 && flag)
				{
					form.StartPosition = FormStartPosition.Manual;
					form.Location = loc;
					flag = false;

					// loop across all the forms and adjust this forms position so that it
					//   doesn't overlap with others
					foreach (Form f in shownNotificationForms)
					{
						// Screen rectangles are compared, so forms are matched by where they
						// really sit on the display.
						if (f != form && f.RectangleToScreen(f.ClientRectangle).IntersectsWith(form.RectangleToScreen(form.ClientRectangle)))
						{
							// move up above the overlapping form
							loc.Y = loc.Y - form.Height - 10;
							// move back to the left if we exceeded the vertical size
							if (loc.Y <= screenRectangle.Top)
							{
								loc.Y = origLoc.Y;
								// Shifts left by one form's width plus 20, starting a new column.
								loc.X -= form.Width + 20;
							}
							// Any move means the new spot must be checked again against every
							// form.
							flag = true;
						}
					}
					tries++;
				}
			}
		}
	}
}
