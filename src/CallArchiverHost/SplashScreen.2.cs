using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;

namespace CallArchiverHost
{
    public partial class SplashScreen : Form
    {
        public SplashScreen(Dictionary<string, string> config)
        {
            InitializeComponent();
            this.ControlBox = false;
            this.Text = string.Format("Register {0}", config["appname"]);
            this.Icon = Properties.Resources.envelope_32_01;
        }

        public string m_appname
        {
            get { return this.txtAppName.Text; }
            set { this.txtAppName.Text = value; }
        }

        public long m_regkey
        {
            get { return long.Parse(txtKey.Text); }
            set { txtKey.Text = value.ToString(); }
        }

        public string m_shop
        {
            get { return this.txtPurchaseLink.Text; }
            set { txtPurchaseLink.Text = string.Format("https://www.moneybright.com/cgi-bin/{0}/buyitnow.pl", value); }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Register.SaveRegKey(this.m_appname, this.m_regkey);
            this.Close();
        }

        private void SplashScreen_Load(object sender, EventArgs e)
        {
            this.TopMost = true;
            this.BringToFront();
        }


        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(this.txtPurchaseLink.Text);
        }
    }
}
