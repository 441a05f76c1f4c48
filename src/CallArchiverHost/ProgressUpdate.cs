using System;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace CallArchiverHost
{
    public class ProgressUpdate
    {
        public ProgressUpdate()
        {
        }

        private MessageForm m_messageform = null;

        public string m_appname = "";
        public string m_shop = "";

        public long m_regkey = 0;

        public string m_showprogress = "true";

        public void init()
        {
            if (m_showprogress == "false")
            {
                return;
            }

            if (this.m_messageform == null)
            {
                this.m_messageform = new MessageForm();
                m_messageform.m_appname = m_appname;
                m_messageform.m_shop = m_shop;
                m_messageform.m_regkey = m_regkey;
                m_messageform.status = this;
                m_messageform.mode = MessageMode.Status;
                m_messageform.Show();
            }
        }

        public void updateStatus(string status)
        {
            if (m_showprogress == "false")
            {
                return;
            }

            if (m_messageform != null)
            {
                m_messageform.progresstext = status;
            }
        }

        public DialogResult showDeviceNotConnected()
        {
            if (m_showprogress == "false")
            {
                return DialogResult.Cancel;
            }

            if (m_messageform != null)
            {
                m_messageform.mode = MessageMode.NoDevice;
                return m_messageform.ShowDialog();
            }
            else
            {
                return DialogResult.Abort;
            }
        }

        public void showExceptionMode(StringCollection log)
        {
            if (m_showprogress == "false")
            {
                return;
            }

            if (m_messageform != null)
            {
                m_messageform.log = log;
                m_messageform.mode = MessageMode.Exception;
                m_messageform.ShowDialog();
            }
        }

        public void shutdown()
        {
            if (m_showprogress == "false")
            {
                return;
            }

            if (this.m_messageform != null)
            {
                this.m_messageform.ShouldClose = true;
                this.m_messageform.Close();
            }
        }
    }
}
