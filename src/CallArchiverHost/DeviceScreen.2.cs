using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CallArchiverHost
{
    public partial class DeviceScreen : Form
    {
        public DeviceScreen(ref Dictionary<string, string> config)
        {
            InitializeComponent();

            this.config = config;
        }

        public enum devicelist
        {
            none,
            winmo,
            blackberry
        };

        public devicelist chosenDevice = devicelist.none;
        private Dictionary<string, string> config = null;

        public void handle(bool winmo, bool blackberry)
        {
            if (winmo == false)
            {
                radioWinMo.Checked = false;
                radioBlackberry.Checked = true;
                radioBlackberry.Select();
                radioWinMo.Enabled = false;

                picOr.Visible = false;
                txtOr.Visible = false;
                picCheck1.Visible = false;
                picCheck2.Visible = false;
            }
            else
            {
                radioWinMo.Checked = false;
                radioBlackberry.Checked = false;
                radioWinMo.Select();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            chosenDevice = devicelist.none;
            DialogResult = DialogResult.Abort;
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;

            if (radioWinMo.Checked)
            {
                chosenDevice = devicelist.winmo;
            }

            if (radioBlackberry.Checked)
            {
                chosenDevice = devicelist.blackberry;
            }

            Close();
        }

        private void DeviceScreen_Load(object sender, EventArgs e)
        {
            picCheck1.Visible = false;
            picCheck2.Visible = false;
        }
    }
}
