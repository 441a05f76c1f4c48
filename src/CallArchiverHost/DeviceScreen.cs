/*
 * Lets the user pick which device kind to import from and returns that choice through chosenDevice
 * and DialogResult. The caller passes a shared settings dictionary, and calls handle to say which
 * options to offer. On Load, setupUI shows the device-choice panel, or goes straight to the IPD
 * options panel when only that option is offered. The IPD path comes from settings or the browse
 * dialog and is checked before the form closes with Yes. A successful IPD choice also writes the
 * path back into the settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace CallArchiverHost
{
    public partial class DeviceScreen : Form
    {
        public enum devicelist { noneselected, winmo, blackberry };
        /// <summary>
        /// Holds the caller's dictionary itself, so keys written here, such as ipdfilename, are
        /// seen by the caller.
        /// </summary>
        public Dictionary<string, string> m_config;

        public devicelist chosenDevice;

        protected bool showWinmo;
        protected bool showBB;
        protected int bbstate;

        public DeviceScreen(ref Dictionary<string, string> cfg)
        {
            InitializeComponent();
            m_config = cfg;
            setVersionString(ref labelVersion);
        }

        /// <summary>
        /// Must run before the form loads: setupUI reads these flags only in the Load handler, and
        /// both default to false.
        /// </summary>
        public void handle(bool _winmo, bool _bb)
        {
            showWinmo = _winmo;
            showBB = _bb;
        }

        private void setVersionString(ref Label target)
        {
            // setup the unregistered version number:
            target.Text = "version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            target.Text += " - evaluation";
        }

        private void btnSyncBB_Click(object sender, EventArgs e)
        {
            panelDeviceChoice.Visible = false;
            panelBBOptions.Visible = true;
        }

        private void btnSyncWin_Click(object sender, EventArgs e)
        {
            chosenDevice = devicelist.winmo;
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // When the form is shown with ShowDialog, setting DialogResult alone closes it.
            DialogResult = DialogResult.Abort;
        }

        public static void LogString(string ErrorDescription)
        {
            string source = "MobileArchiver";

            try
            {
                // Checking or creating an event source can throw when the process lacks rights;
                // the catch then falls back to the existing "Application" source.
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(source, source);
                }
            }
            catch (Exception)
            {
                source = "Application";
            }
            // Any failure while writing the entry is swallowed, so logging never stops the caller.
            try
            {
                using (System.Diagnostics.EventLog log = new System.Diagnostics.EventLog())
                {
                    log.Source = source;
                    log.WriteEntry(ErrorDescription);
                }
            }
            catch (Exception)
            {
            }
        }

        private void DeviceScreen_Load(object sender, EventArgs e)
        {
            setupUI();
        }

        private void setupUI()
        {
            panelDeviceChoice.Visible = true;
            panelBBOptions.Visible = false;
            if (this.showWinmo)
            {
                btnSyncWin.Visible = true;
            }
            else
            {
                btnSyncWin.Visible = false;
            }
            if (this.showBB)
            {
                btnSyncBB.Visible = true;
                // A path saved by an earlier successful import is shown again; otherwise the box
                // starts at the user's documents folder.
                if (this.m_config.ContainsKey("ipdfilename"))
                {
                    textBBIPDpath.Text = this.m_config["ipdfilename"];
                }
                else
                {
                    textBBIPDpath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            else
            {
                btnSyncBB.Visible = false;
            }
            // With only the IPD option offered, the choice step is skipped and the options panel
            // is shown at once.
            if(this.showBB && !this.showWinmo)
            {
                this.panelDeviceChoice.Visible = false;
                this.panelBBOptions.Visible = true;
            }
            this.evaluation.Visible = false;
            this.labelVersion.Visible = true;
            linkBuyNow.Visible = true;
        }

        private void btnBrowseIPD_Click(object sender, EventArgs e)
        {
            // For "C:\Docs\backup.ipd" the dialog opens in "C:\Docs" with "backup.ipd" pre-filled;
            // an empty box gives an empty start directory.
            string path = textBBIPDpath.Text.Length == 0 ? "" : Path.GetDirectoryName(textBBIPDpath.Text);
            openFileDialog.FileName = Path.GetFileName(textBBIPDpath.Text);
            openFileDialog.InitialDirectory = path;
            DialogResult result = openFileDialog.ShowDialog();
            if(result == DialogResult.OK)
            {
                this.textBBIPDpath.Text = this.openFileDialog.FileName;
            }
        }

        /// <summary>
        /// The existence check runs before format validation, and only a file that passes both is
        /// saved to settings and ends the dialog.
        /// </summary>
        private void btnProcessBB_Click(object sender, EventArgs e)
        {
            // check if file exists:
            if (!File.Exists(textBBIPDpath.Text))
            {
                MessageBox.Show("File does not exist", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // check if valid IPD file:
            if (ipdparserlib.IPDParser.validate(textBBIPDpath.Text) == false)
            {
                MessageBox.Show("Invalid file format.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.m_config["ipdfilename"] = this.textBBIPDpath.Text;
            chosenDevice = devicelist.blackberry;
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void linkBuyNow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only the install id has a fallback; the other three values are read straight from
            // the settings.
            string installGuid = "<no guid set>";
            if (m_config.ContainsKey("installguid"))
            {
                installGuid = m_config["installguid"];
            }
            System.Diagnostics.Process.Start(string.Format("http://shop.example/goto.php?buynow&installguid={0}&v={1}&s={2}&edit={3}",
                installGuid,
                m_config["appversion"],
                m_config["shop"],
                m_config["edition"]));
        }
    }
}
