/*
 * A modal message window that switches between three layouts: a plain status view, an error view
 * that shows the collected log with copy and submit actions, and a prompt to connect the phone.
 * Load calls messageFormMode with the mode property, so callers set mode, log and the app name and
 * version before showing the form. button2 has no fixed role; its caption decides what its click
 * does. The closing handler turns an ordinary close into the connect-phone prompt with a Retry
 * result unless ShouldClose is set or the owner or application is exiting.
 */
using System;
using System.Windows.Forms;
using System.Collections.Specialized;
using OpenNETCF.Desktop.Communication;
using agentcomms;

namespace CallArchiverHost
{
    /// <summary>
    /// Chooses the layout that messageFormMode applies and, through button2, whether the form
    /// copies the log, submits it, or returns OK or Retry.
    /// </summary>
    public enum MessageMode
    {
        Status,
        Exception,
        NoDevice
    }

    public partial class MessageForm : Form
    {
        public MessageForm()
        {
            InitializeComponent();

            // With no control box the title bar offers no close button, so Escape and button3 are
            // the deliberate ways out.
            this.ControlBox = false;
            this.Height = 240;
            this.Width = 320;
        }

        /// <summary>
        /// Set just before a deliberate Close so that FormClosing lets the close through instead of
        /// cancelling it and switching to the connect-phone prompt.
        /// </summary>
        public bool ShouldClose = false;

        /// <summary>
        /// Optional. When set, switching to the error or no-device layout clears its status line.
        /// </summary>
        public ProgressUpdate status = null;
        public string progresstext
        {
            get
            {
                return label1.Text;
            }
            set
            {
                // An empty string hides the label rather than showing blank text. Callers must
                // pass a non-null value because Length is read.
                if (value.Length == 0)
                {
                    label1.Visible = false;
                }
                else
                {
                    label1.Visible = true;
                    label1.Text = value;
                }
            }
        }

        /// <summary>
        /// Holds the lines shown in the error view and copied by Copy. It must be set before Load
        /// in Exception mode, because Load iterates it.
        /// </summary>
        public StringCollection log;

        public long m_regkey = 0;

        public string m_shop = "";

        public MessageMode mode
        {
            get;
            set;
        }

        public string email
        {
            get
            {
                return txtEmail.Text;
            }
            set
            {
                txtEmail.Text = value;
            }
        }

        public string m_appname
        {
            get;
            set;
        }

        public string m_appversion
        {
            get;
            set;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The caption that messageFormMode gave button2 selects the action: Copy fills the
            // clipboard, Submit posts the log, and any other caption closes the form with a
            // result.
            if (button2.Text == "Copy")
            {
                string content = "";

                if (this.mode == MessageMode.Exception)
                {
                    foreach (string line in this.log)
                    {
                        // Blank lines are dropped, and each kept line ends in CRLF so the pasted
                        // text keeps its line breaks.
                        if (line.Trim().Length != 0)
                        {
                            content += line + "\r\n";
                        }
                    }

                    if (email != "")
                    {
                        content += "\r\nEmail <" + email + ">\r\n";
                    }

                }
                else if (this.mode == MessageMode.NoDevice)
                {
                    content = "No windows mobile device found";
                }

                // Status mode produces no content. The guard skips the clipboard call then, since
                // Clipboard.SetText rejects an empty string.
                if (content.Length > 0)
                {
                    Clipboard.SetText(content);
                }
            }
            else if(button2.Text == "Submit")
            {
                // After the log is posted, the error layout is applied again, which also clears
                // the status line of the attached progress object.
                Program.LogSubmit();
                messageFormMode(MessageMode.Exception);
            }
            else
            {
                // The result depends on mode, not on the caption: Exception gives OK and NoDevice
                // gives Retry. Setting DialogResult is what ends the modal dialog.
                if (mode == MessageMode.Exception)
                {
                    DialogResult = DialogResult.OK;
                }
                else if (mode == MessageMode.NoDevice)
                {
                    DialogResult = DialogResult.Retry;
                }
            }
        }

        public void messageFormMode(MessageMode mode)
        {
            switch (mode)
            {
                case MessageMode.Exception:
                    {
                        this.Text = " An error occurred - please submit log files to support@archiver.example";
                        label1.Text = "Please submit entire contents of this window to support@archiver.example";

                        txtEmail.Visible = true;
                        button3.Visible = true;

                        txtLog.Visible = true;
                        button1.Text = "OK";
                        button2.Text = "Submit";

                        if (status != null)
                        {
                            status.updateStatus("");
                        }

                        // scroll to bottom of text box
                        txtLog.Select(txtLog.TextLength, 0);
                        txtLog.ScrollToCaret();
                        break;
                    }
                case MessageMode.NoDevice:
                    {
                        Height = 240;
                        this.Text = "IMPORTANT";
                        label1.Text = "Please make sure you have connected your phone/device to your PC";

                        txtEmail.Visible = false;
                        button3.Visible = false;

                        txtLog.Visible = false;
                        button1.Text = "Retry";
                        button2.Text = "Cancel";

                        if (status != null)
                        {
                            status.updateStatus("");
                        }
                        break;
                    }
                // Status leaves the title and label untouched and hides button2, so only button1
                // remains.
                case MessageMode.Status:
                    {
                        Height = 240;

                        txtEmail.Visible = false;
                        button3.Visible = false;

                        txtLog.Visible = true;
                        button1.Text = "OK";
                        button2.Visible = false;
                        break;
                    }
            }
        }

        private void MessageForm_Load(object sender, EventArgs e)
        {
            // The log is appended to the text box only in Exception mode. This happens before the
            // layout call, so the scroll-to-end in messageFormMode lands on the last line; each
            // append also fires txtLog_TextChanged.
            if (mode == MessageMode.Exception)
            {
                foreach (string line in log)
                {
                    txtLog.Text += line + "\r\n";
                }
            }

            // The Exception and NoDevice layouts replace this caption next, so the app name and
            // version caption stays only in Status mode.
            this.Text = string.Format("{0} {1}", m_appname, m_appversion);

            messageFormMode(mode);

            // The label starts 10 pixels right of the picture and fills the client width minus the
            // picture width minus 5. For example, a 300-pixel client area with a 48-pixel picture
            // gives a 247-pixel label starting at 58.
            label1.Left = pictureBox1.Width + 10;
            label1.Width = this.ClientRectangle.Width - pictureBox1.Width - 5;
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // ShouldClose is set first so that FormClosing does not cancel this close.
            this.ShouldClose = true;
            this.Close();
        }

        private void txtLog_TextChanged(object sender, EventArgs e)
        {
            // scroll to bottom of text box
            txtLog.Select(txtLog.TextLength, 0);
            txtLog.ScrollToCaret();
        }

        private void MessageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close may proceed only on an application exit, an owner closing, or a close
            // flagged through ShouldClose.
            bool isClosing = (e.CloseReason == CloseReason.ApplicationExitCall) ||
                      (e.CloseReason == CloseReason.FormOwnerClosing) ||
                      this.ShouldClose;

            // Any other close is cancelled. The form switches to the connect-phone layout with
            // Retry as its result and stays open.
            if (!isClosing)
            {
                Height = 240;
                mode = MessageMode.NoDevice;
                messageFormMode(MessageMode.NoDevice);
                this.ShouldClose = false;
                DialogResult = DialogResult.Retry;
                e.Cancel = true;
            }
        }

        private void MessageForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void MessageForm_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void MessageForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape counts as a flagged close, so it passes the FormClosing check.
            if (e.KeyCode == Keys.Escape)
            {
                this.ShouldClose = true;
                this.Close();
            }
        }
    }
}
