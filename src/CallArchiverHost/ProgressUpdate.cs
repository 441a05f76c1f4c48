using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Threading;

namespace CallArchiverHost
{
	/// <summary>
	/// Shows a ProgressScreen on its own thread while the caller's thread does the work.
	/// </summary>
	public class ProgressUpdate {
		/// <summary>
		/// Stays null until init starts a window, which is why the Join calls below check for null.
		/// </summary>
		private Thread th;
		/// <summary>
		/// The same window object is shown again on each init.
		/// </summary>
		public ProgressScreen pgs = new ProgressScreen();
		public String  m_appname = "";
		public String	m_shop = "";
		public String  m_showprogress = "true";
		public bool	   m_regkey_visible;
		public long    m_regkey;
		
		public ProgressUpdate() {

		}

		/// <summary>
		/// Any value other than "true" starts no thread. The wait-for-thread calls below then skip
		/// their Join.
		/// </summary>
		public void init() {
			if (m_showprogress == "true") {
				th = new Thread(new ThreadStart(slave));
				th.Start();
				// wait until the window thread owns the window and shows it, so that calls reach it and
				// shutdown closes it
				while (!(pgs.IsHandleCreated && pgs.InvokeRequired && pgs.Visible) && th.IsAlive) Thread.Sleep(10);
			}
		}

		public void setupStuff() {
			// Turns off the cross-thread check for every control in the process, not just this
			// window.
			Control.CheckForIllegalCrossThreadCalls = false;
			pgs.m_appname = m_appname;
			pgs.m_regkey = m_regkey;
			pgs.m_shop = m_shop;

			// ShowDialog blocks this worker thread until the window closes. That is why shutdown
			// and showDeviceNotConnected Join it afterwards.
			if (!pgs.Visible) {
				pgs.ShowDialog();
			}
		}

		public void slave() {
			setupStuff();
		}
		
		public void updateStatus(String text) {
			// a closed window (after Retry, before init) has no thread to take the call
			if (pgs.IsHandleCreated)
				pgs.updateStatus(text);
		}

		public void showExceptionMode(StringCollection sc)
		{
			pgs.showExceptionMode(sc);
		}

		public DialogResult showDeviceNotConnected() {
			pgs.showDeviceNotConnected();
			if (th != null)
				th.Join();
			// Read after Join, so the value is the one set when the dialog closed.
			return pgs.DialogResult;
		}
		
		/// <summary>
		/// Closes the window only when it is visible, then waits for the window thread to end.
		/// </summary>
		public void shutdown() {
			if (pgs.Visible) {
				pgs.CloseWindow();
			}
			if (th != null)
				th.Join();
		}
		
	}
}
