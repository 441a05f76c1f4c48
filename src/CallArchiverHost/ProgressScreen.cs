/*
 * Shows a borderless status window with progress text and an evaluation notice, and can switch
 * into an error-report panel or a device-not-connected prompt. Other threads call updateStatus,
 * showExceptionMode, showDeviceNotConnected and CloseWindow, and each one re-invokes itself on the
 * UI thread before it touches any control. The mode flags and error lines are kept on the form,
 * and setUI turns them into control visibility. Cancel/Close ends the form with DialogResult OK
 * and Retry ends it with DialogResult Retry.
 */
namespace CallArchiverHost
{
	using System;


	using System.IO;

	using System.Windows.Forms;
	using System.Net;
	using System.Collections.Specialized;
	using System.Text;

	public partial class ProgressScreen : Form
	{
		
		public bool m_regkey_visible;
	
	
		public ProgressScreen()
		{
			InitializeComponent();
		}
		
		
		#region Methods to Update UI from another thread
		
		/// <summary>
		/// The first three delegates match the signatures of updateStatus, showExceptionMode and
		/// showDeviceNotConnected, so those methods can pass themselves to Invoke.
		/// </summary>
		delegate void SetTextCallback(string text);
		delegate void SetErrorModeCallback(StringCollection text);
		delegate int SetDeviceNotConnectedCallback();
		delegate void SetVisibilityCallback(Control control, bool visibile);
		
		/// <summary>
		/// Called from a non-UI thread, it re-calls itself through Invoke, which blocks the caller
		/// until the label has changed.
		/// </summary>
		public void updateStatus(string text)
		{
		    // InvokeRequired required compares the thread ID of the
		    // calling thread to the thread ID of the creating thread.
		    // If these threads are different, it returns true.
		    if (this.progressBox.InvokeRequired)
		    {   
		        SetTextCallback d = new SetTextCallback(updateStatus);
				this.Invoke(d, new object[] { text });
		    }
		    else
		    {
		        this.progressBox.Text = text;
		    }
		} 
		
		public bool m_exceptionmode;
		
		/// <summary>
		/// Holds the error lines passed to showExceptionMode; BtnSendLogsClick later appends the
		/// contact text to this same collection.
		/// </summary>
		StringCollection m_sc;
		public void showExceptionMode(StringCollection sc)
		{
		    if (this.InvokeRequired)
		    {   
		        SetErrorModeCallback d = new SetErrorModeCallback(showExceptionMode);
				this.Invoke(d, new object[] { sc });
		    }
		    else
		    {
		    	// The flag and the collection are set before setUI runs, because setUI reads the
		    	// flag to decide which controls to show. AppendText adds the lines without
		    	// separators, so each string must carry its own line breaks.
		    	m_exceptionmode=true;
		    	m_sc = sc;
		        
		        foreach (string err in sc)
		        {
		        	errorbox.AppendText(err);
		        }
		    	setUI();
		    }
		}
		
		public bool m_devicenotconnected;
		/// <summary>
		/// Returns 0 on both paths, because the value from Invoke is discarded.
		/// </summary>
		public int showDeviceNotConnected()
		{
		    if (this.InvokeRequired)
		    {   
		        SetDeviceNotConnectedCallback d = new SetDeviceNotConnectedCallback(showDeviceNotConnected);
				this.Invoke(d);
		    }
		    else
		    {
		    	m_devicenotconnected = true;
		    	setUI();
		    }	
		    
		    return 0;
		}

		public void CloseWindow()
		{
		    if (this.InvokeRequired)
		    {   
		        SetCloseCallback d = new SetCloseCallback(CloseWindow);
				this.Invoke(d);
		    }
		    else
		    {
		    	Close();
		    }
		
		}
		
		private delegate void SetCloseCallback();
		
		#endregion
		
		/// <summary>
		/// Appends "version" plus the executing assembly's version and " - evaluation", with two
		/// spaces in front if the label already has text.
		/// </summary>
		private void setVersionString(ref Label target)
		{
			if (target.Text.Length >0)
			{
				target.Text +="  ";
			}
		    target.Text += "version " +System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		    
		    target.Text += " - evaluation";
		}
		public string m_appname = "";
		public string m_shop = "";
		public long m_regkey;
		
		/// <summary>
		/// Runs on Load and again each time a mode method fires, rebuilding the controls from
		/// m_appname, m_shop, m_regkey and the two flags.
		/// </summary>
		private void setUI()
		{
			appname.Text = m_appname;
			setVersionString(ref evaluation);
			evaluation.Text = String.Format("{0} days evaluation left. Please register at {1}",Register.DaysLeft(m_regkey),m_shop);

			progressBox.Visible = true;
			setVersionString(ref progressBox);

			if (m_exceptionmode)
			{
				btnSendLogs.Visible =true;
				errorbox.Visible=errorcancel.Visible=contactEmail.Visible=true;
			}else
			{
				btnSendLogs.Visible =false;
				errorbox.Visible=errorcancel.Visible=contactEmail.Visible=false;
			}


			// This check comes after the exception branch, so its prompt replaces the version text
			// just added to progressBox, and errorcancel is shown even outside exception mode.
			// btnRetry sits at the same position as btnSendLogs.
			if (m_devicenotconnected)
			{
				progressBox.Text = "Please connect your device, then click retry.";
				btnRetry.Visible = true;
				errorcancel.Visible =true;
			}else
			{
				btnRetry.Visible = false;
			}

		}
		
		 /// <summary>
		 /// Posts the lines as UTF-8 plain text and returns the response body as suggested
		 /// solutions. Any failure returns null.
		 /// </summary>
		 public static string LogSubmit(StringCollection sc)
		 {
		 	string result = "";
		 	try
        	{
	            string url = "http://errorreports.example/errreporting.php";

	            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
	            req.Method = "POST";
				req.Headers["application"]= "mobilearchiver";
	            StringBuilder sb = new StringBuilder();

	            foreach (string l in sc)
	            {					
	            	sb.AppendLine(l);
	            }
	            
		 		byte[] data = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
		        
	            req.ContentType = "text/plain";
	            // Content length counts UTF-8 bytes, not characters, and it is set before the
	            // request stream is opened.
	            req.ContentLength = data.Length;
	             
	            using (Stream stwriter = req.GetRequestStream())
	            {
	            	stwriter.Write(data,0,data.Length);
	            }
	            
	            
	            using (WebResponse reqresp = req.GetResponse())
	            {
	                // The body is read only when the declared length is more than 2 bytes; a
	                // shorter or unknown (-1) length leaves result as "", which the click handler
	                // treats as no solutions.
	                if (reqresp.ContentLength > 2)
	           	    {
	           	    	using (Stream stream = reqresp.GetResponseStream())
	           	    	using (StreamReader reader = new StreamReader(stream))
	           	    	{
	           	    		result = reader.ReadToEnd();
	           	    	}
	           	    }
	            }

        	}
            catch (Exception )
            {
            	result = null;
            }
            
            return result;
     }
                                    
		#region Form Events
		void ProgressScreen_Load(object sender, EventArgs e)
		{
			setUI();
		}
		#endregion
		/// <summary>
		/// On failure the contact line is removed again, so a second attempt sends it only once. On
		/// success the box shows the returned text or hides if the text is empty, and the contact
		/// field and button disappear.
		/// </summary>
		void BtnSendLogsClick(object sender, EventArgs e)
		{
			m_sc.Add(contactEmail.Text);
			string listofsolutions = LogSubmit(m_sc);
			if (listofsolutions == null)
			{
				m_sc.RemoveAt(m_sc.Count - 1);
				progressBox.Text = "Logs could not be submitted.";
				return;
			}
			if (listofsolutions.Length > 0)
			{
				errorbox.Text = listofsolutions;
				errorbox.Visible = true;
			}else
			{
				errorbox.Visible = false;
			}
			
			contactEmail.Visible = false;
			progressBox.Text = "Logs submitted. Thanks.";
			btnSendLogs.Visible = false;
			errorcancel.Text="Close";
		}
		

		void errorcancel_Click(object sender, EventArgs e)
		{
			// Setting DialogResult tells this exit apart from the Retry exit for code that reads
			// the form's result.
			DialogResult = DialogResult.OK;
			Close();
		}
		void BtnRetryClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Retry;
			Close();
		}
		

		
	}
}
