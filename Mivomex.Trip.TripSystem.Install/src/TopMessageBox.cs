using System;
using System.Windows.Forms;
using System.Drawing;

namespace Mivomex.Trip.TripSystem.Install
{
	/// <summary>
	/// This whole class is to work around the Win32 annoyance that one cannot specify
	/// a dialog to "float above" any application, it must be attached to a parent. However,
	/// as there is no other way for an installer class to get a reference to the parent
	/// window for the install this seems to work (show to zero area window that is off 
	/// screen and bring to front and then show the messageBox over it). Kinda sucks, but
	/// seems to work.
	/// </summary>
	internal class TopMessageBox
	{
		/// <summary>
		/// Shows a message box owned by a 1x1 form that is brought to the front, so the box appears
		/// above other windows without a real parent.
		/// </summary>
		public static DialogResult Show(String message, String caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			Form f = new Form();
			f.Size = new Size(1,1);
			f.StartPosition = FormStartPosition.Manual;
			Rectangle extents = SystemInformation.VirtualScreen;
			// Placed beyond the virtual screen extents so the owner form is not seen.
			f.Location = new Point(extents.Bottom+10, extents.Right+10);
			f.Show();
			f.Focus();
			f.BringToFront();
			// The owner is made topmost before the box opens, so the box shows above other
			// applications.
			f.TopMost = true;
			DialogResult result = MessageBox.Show(f, message, caption, buttons, icon, defaultButton);

			// Disposed only after the box has closed and returned its result.
			f.Dispose();
			return result;
		}
	}
}
