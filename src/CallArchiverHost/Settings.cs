/*
 * Dialog that edits the archive.gmail settings held in the shared config dictionary. The first
 * activation fills the controls from config or from built-in defaults. OK copies every control
 * back into config and has Program.SaveWebMailSettings write the values to the registry; Cancel
 * closes without saving. m_config must be set before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CallArchiverHost
{
    public partial class Settings : Form
    {
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared with the caller, so OK changes the caller's dictionary as well as the registry.
        /// </summary>
        public Dictionary<string, string> m_config = null;

        private void btnOk_Click(object sender, EventArgs e)
        {
            m_config["archive.gmail.subject_label"] = txtAppName.Text;
            m_config["archive.gmail.host"] = txtHost.Text;
            m_config["archive.gmail.port"] = txtPort.Text;
            m_config["archive.gmail.username"] = txtUsername.Text;
            m_config["archive.gmail.password"] = txtPassword.Text;
            m_config["archive.gmail.max_days"] = nupDays.Value.ToString();
            // The combo box text is stored as it is, for example enabled.
            m_config["archive.gmail.gds"] = cbSSL.Text;

            Program.SaveWebMailSettings(m_config);
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void Settings_Load(object sender, EventArgs e)
        {
        }

        private void Settings_Activated(object sender, EventArgs e)
        {
            // the fields are filled once; a later activation keeps the user's edits
            this.Activated -= Settings_Activated;
            // The limits are set before the saved value is assigned. A stored value outside 0 to
            // 360 makes the assignment throw, and the catch leaves the control's earlier value.
            nupDays.Minimum = 0;
            nupDays.Maximum = 360;

            if (m_config.ContainsKey("archive.gmail.subject_label"))
            {
                txtAppName.Text = m_config["archive.gmail.subject_label"];
            }

            if (m_config.ContainsKey("archive.gmail.host"))
            {
                txtHost.Text = m_config["archive.gmail.host"];
            }
            else
            {
                // Only host, port and the SSL box have defaults; the other fields keep their
                // designer values when config has no entry.
                txtHost.Text = "smtp.gmail.com";
            }

            if (m_config.ContainsKey("archive.gmail.port"))
            {
                txtPort.Text = m_config["archive.gmail.port"];
            }
            else
            {
                txtPort.Text = "465";
            }

            if (m_config.ContainsKey("archive.gmail.username"))
            {
                txtUsername.Text = m_config["archive.gmail.username"];
            }
            if (m_config.ContainsKey("archive.gmail.password"))
            {
                txtPassword.Text = m_config["archive.gmail.password"];
            }

            if (m_config.ContainsKey("archive.gmail.max_days"))
            {
                
                try
                {
                    nupDays.Value = int.Parse(m_config["archive.gmail.max_days"]);
                }
                catch (Exception)
                {
                }
            }

            if (m_config.ContainsKey("archive.gmail.gds"))
            {
                cbSSL.Text = m_config["archive.gmail.gds"];
            }
            else
            {
                cbSSL.Text = "enabled";
            }
        }
    }
}
