/*
 * Shows a borderless, draggable form for writing a text message and sending it through a connected
 * device. On load it counts characters and fills an autocomplete list from the default Outlook
 * contacts folder through Redemption, adding one entry per mobile, business or home number. Send
 * checks registration and parses the address box into name/number pairs. It writes those pairs and
 * the message to a binary file, copies that file and the agent folder to the device, and starts
 * the agent executable with "sendsms". The To button opens ContactBook with the same contacts and
 * copies back its address text.
 */
namespace CallArchiverHost
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	
	using Redemption;

	public partial class SendSMS : Form
	{
		/// <summary>
		/// Keys read from it here are shop, agentsmsconfpath, basedevicepath, agentsmsconf,
		/// useragent and agentexe; a missing key throws KeyNotFoundException when Send is clicked.
		/// </summary>
		public Dictionary<string,string> m_config;
		public long m_regkey;
	
		public List<contactdetails> m_addresses = new List<contactdetails>();
		
		#region UI Control / Form Code
	
		#region Constructor
		public SendSMS()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Counts 160-character segments as (length-1)/160+1. Integer division truncates toward
		/// zero, so 0 chars gives 1, 160 gives 1, and 161 gives 2, shown as "161 characters 2
		/// messages". The suffix appears only above one segment.
		/// </summary>
		public void updateWordCount()
		{
			String s = "";
			int nummsgs = (smsbox.Text.Length - 1) / 160 +1;
			if (nummsgs >1)
			{
				s = String.Format("{0} messages",nummsgs);
			}
			
			lblWordCount.Text = String.Format("{0} characters {1}",smsbox.Text.Length,s);
			
		}
		
		void SmsboxTextChanged(object sender, EventArgs e)
		{
			updateWordCount();
		}

		#endregion

		#region Load
		void SendSMS_Load(object sender, EventArgs e)
		{
			updateWordCount();
			
			//if we have issues disable the address book code.
			populateContactBook();
		}
		#endregion
	
		#region Send Button and greprecipients function
		
		public class recipientdata
		{
			public string displayname;
			public string number;
			
			public recipientdata(string dn, string n)
			{
				displayname = dn;
				number = n;
			}
		
			public recipientdata()
			{
			}
		}
		
		/// <summary>
		/// Each match skips leading whitespace, commas and semicolons, lazily takes a name, then a
		/// number: three or more of + digits ( ) -, or anything in angle brackets. The number loses
		/// &lt;, &gt;, spaces, parentheses and hyphens. For "Bob 555-0100, 5550199", cooked becomes
		/// "Bob &lt;5550100&gt;;  &lt;5550199&gt;" and the names are "Bob" and "5550199". With no
		/// match, cooked is "" and the list is empty.
		/// </summary>
		protected List<recipientdata> grepRecipients(string rawrecips, out string cooked)
		{
			Regex regex = new Regex(@"(?:[\s,;]*)(?<name>.*?)(?:\s*)(?<number>[\+\d\(\)\-]{3,}|<.+?>)",RegexOptions.ExplicitCapture);			
			MatchCollection mc = regex.Matches(rawrecips);
			
			cooked = "";
			
			List<recipientdata> result = new List<recipientdata>();
			
			foreach (Match m  in mc)
			{
				
				string contactname = m.Groups["name"].Value;
				string number = m.Groups["number"].Value.Replace("<","").Replace(">","").Replace(" ","").Replace("(","").Replace(")","").Replace("-","");
				
				if (cooked.Length >0)
				{
					cooked += "; ";
				}
				
				cooked += String.Format("{0} <{1}>",(contactname.Length > 0)?contactname : "",number);
				
				if (contactname.Length == 0)
				{
					contactname = number;
				}
				
				result.Add(new recipientdata(contactname,number));
			}
			
			
			return result;
		
		}

		
		/// <summary>
		/// The order matters: first registration, then parsing, then the file write. The file is
		/// written before the device check, so it exists even when no device is present.
		/// </summary>
		void BtnSendClick(object sender, EventArgs e)
		{
			
			if (!(Register.IsSendingSMSRegistered(m_regkey)))		
			{
				smsbox.Text = "Please upgrade to MobileArchiver to be able to send text messages."+
							  "You can register at " +m_config["shop"];
				return;
			}
			
			string converted;
			List<recipientdata> recipients = grepRecipients(addresses.Text, out converted);
			
			if (recipients.Count == 0) 
			{
				addresses.Focus();
				addresses.Text = "Please enter a valid contact number or choose a contact from the address book";
				addresses.SelectAll();
				return;
			}else
			{
				lblWordCount.Text ="Sending message...";
				addresses.Text = converted;
			}

			agentcomms.AgentComms ac = new agentcomms.AgentComms();
			ac.Init();

			// File layout: an Int16 recipient count, then display name and number for each
			// recipient, then the message, all through Program.WriteCountedString on a writer
			// built with Encoding.Unicode.
			using (BinaryWriter bw = new BinaryWriter(System.IO.File.Create(m_config["agentsmsconfpath"]),Encoding.Unicode))
			{
				bw.Write((short)recipients.Count);
				foreach (recipientdata rd  in recipients)
				{
					Program.WriteCountedString(bw,rd.displayname);
					Program.WriteCountedString(bw,rd.number);
				}
				Program.WriteCountedString(bw,smsbox.Text);
			}
			
			if (!ac.isDevicePresent())
			{
				MessageBox.Show("Please connect device");
				lblWordCount.Text ="";
				return;
			}
		
			// The device must be connected before setupAgentFiles and the copies run. The config
			// file goes to basedevicepath/agentsmsconf, and the agent folder is copied before the
			// executable is started.
			ac.ConnectSync();

			Program.setupAgentFiles(m_config);

			string SMSconfig = System.IO.Path.Combine(m_config["basedevicepath"] , m_config["agentsmsconf"]);
			ac.copyFilesToDevice(m_config["agentsmsconfpath"],SMSconfig);
			ac.copyFolderFilesToDevice(m_config["useragent"], m_config["basedevicepath"]);


			string exepath = System.IO.Path.Combine(m_config["basedevicepath"], m_config["agentexe"]);
			ac.createProcess(exepath, "sendsms");
			
			lblWordCount.Text ="Message sent";
		}
		
		#endregion
		
		/// <summary>
		/// Returns the first attachment whose flag field reads true, or null if none does.
		/// </summary>
		public RDOAttachment GetContactPhoto(RDOContactItem contact)
		{
			foreach (RDOAttachment attachment in contact.Attachments)
			{
	    	//looking for the contact photo here
	        bool hasContactPictureProperty=(bool)attachment.Fields["http://schemas.microsoft.com/mapi/proptag/0x7FFF000B"];
	    	    if (hasContactPictureProperty)
				{
					return attachment;
	    	    }
	    	}			
			return null;
		}
		
		#region Contact List
		
		/// <summary>
		/// numbertype is "m", "b" or "h", and DisplayName is "FullName &lt;number&gt;". DisplayName
		/// is used both as the autocomplete entry and as the ListView tag.
		/// </summary>
		public class contactdetails
		{
			public string FullName;
			public string DisplayName;
			public string number;
			public string numbertype;
			public Image pic;
		}
		
		
		/// <summary>
		/// Any logon failure throws out of the Load handler. Items that are not contacts are
		/// skipped, and each contact adds up to three entries.
		/// </summary>
		private void populateContactBook()
		{
			RDOSession s = new RDOSessionClass();
			
			s.Logon("", "", false, true, null, null);

			if (!s.LoggedOn)
			{

				throw new Exception("Failed to logon to Outlook session");
			}
			
			RDOFolder folder = s.GetDefaultFolder(rdoDefaultFolders.rdoDefaultFolderContacts);

			foreach (Object o in folder.Items)
			{
				RDOContactItem ci = null;
				if (o is RDOContactItem )
				{
					ci = (RDOContactItem ) o;
					if (!String.IsNullOrEmpty(ci.MobileTelephoneNumber))
					{
						string s1 = String.Format("{0} <{1}>", ci.FullName, ci.MobileTelephoneNumber);
				
						contactdetails pd1 = new contactdetails();
						pd1.DisplayName = s1;
						pd1.FullName = ci.FullName;
						pd1.number = ci.MobileTelephoneNumber;
						pd1.numbertype="m";
				
				m_addresses.Add(pd1);
			}
			
			if (!String.IsNullOrEmpty(ci.BusinessTelephoneNumber))
			{
				string s2 = String.Format("{0} <{1}>"  , ci.FullName, ci.BusinessTelephoneNumber);
				contactdetails pd2 = new contactdetails();
				pd2.DisplayName=s2;
				pd2.FullName = ci.FullName;
				pd2.number = ci.BusinessTelephoneNumber;
				pd2.numbertype="b";
				m_addresses.Add(pd2);
			}
			
			if (!String.IsNullOrEmpty(ci.HomeTelephoneNumber))
			{
				string s3 = String.Format( "{0} <{1}>"  , ci.FullName, ci.HomeTelephoneNumber);
				
				contactdetails pd3 = new contactdetails();
				pd3.DisplayName = s3;
				pd3.FullName = ci.FullName;
				pd3.number = ci.HomeTelephoneNumber;
				pd3.numbertype="h";
				m_addresses.Add(pd3);
			}
			
			}
			
			}
			
			s.Logoff();
			
	
			// The autocomplete source is filled only when at least one entry exists.
			if (m_addresses.Count > 0)
			{
				m_srange = new string[m_addresses.Count];
				int i = 0;
				foreach ( contactdetails cd in m_addresses)
				{
					m_srange[i++] = cd.DisplayName;
				}
				addresses.AutoCompleteCustomSource.AddRange(m_srange);
			}
		}
		
		#endregion
		
		#region Contact list button UI
		private string[] m_srange;
		
		/// <summary>
		/// Mobile numbers get image 0 and the others get image 1. ShowDialog blocks until the
		/// dialog closes, and a form shown that way is not disposed by closing, hence the explicit
		/// Dispose.
		/// </summary>
		void BtnToClick(object sender, EventArgs e)
		{
			ContactBook cb = new ContactBook();
			
			foreach (contactdetails p in m_addresses)
			{
				ListViewItem lvi = new ListViewItem(p.FullName);
				lvi.SubItems.Add(p.numbertype);
				lvi.SubItems.Add(p.number);
									  
				if (p.numbertype == "m")
				{
					lvi.ImageIndex =0;
				}else
				{
					lvi.ImageIndex=1;
				}
				lvi.Tag=p.DisplayName;
				cb.contactlist.Items.Add(lvi);				
			}

			cb.addresses.Text = addresses.Text;
			cb.addresses.AutoCompleteCustomSource = addresses.AutoCompleteCustomSource;
			
			cb.ShowDialog();
			addresses.Text = cb.addresses.Text;
			cb.Dispose();
		}
		#endregion
		
		#region Dragable form
		
		/// <summary>
		/// The grab point is stored in client coordinates. For a press at (10,10) and a move to
		/// (15,12), the form shifts by (+5,+2), so the grabbed point stays under the cursor.
		/// </summary>
		Point m_starting_mouse;

		void SendSMS_MouseDown(object sender, MouseEventArgs e)
		{
			m_starting_mouse = e.Location;
		}
		
		void SendSMS_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;
			
			Point p = Location;
			p.X += (e.X - m_starting_mouse.X);
			p.Y += (e.Y - m_starting_mouse.Y);
			
			//moving the window where the mouse is.
    		Location = p;
		}
		
		#endregion
		#region Buttons
		
		/// <summary>
		/// With no border, these two buttons take the place of the title-bar close and minimize
		/// controls.
		/// </summary>
		void Button1Click(object sender, EventArgs e)
		{
			Close();
		}
		
		void BtnMinimizeClick(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}
	
		#endregion
		#endregion
	}
}
