namespace CallArchiverHost
{
    partial class DeviceScreen
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceScreen));
            this.btnBrowseIPD = new System.Windows.Forms.Button();
            this.textBBIPDpath = new System.Windows.Forms.TextBox();
            this.labelVersion = new System.Windows.Forms.Label();
            this.evaluation = new System.Windows.Forms.Label();
            this.appname = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.panelDeviceChoice = new System.Windows.Forms.Panel();
            this.btnSyncWin = new System.Windows.Forms.Button();
            this.btnSyncBB = new System.Windows.Forms.Button();
            this.panelBBOptions = new System.Windows.Forms.Panel();
            this.btnProcessBB = new System.Windows.Forms.Button();
            this.labelBBdesc = new System.Windows.Forms.Label();
            this.linkBuyNow = new System.Windows.Forms.LinkLabel();
            this.panelDeviceChoice.SuspendLayout();
            this.panelBBOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowseIPD
            // 
            this.btnBrowseIPD.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnBrowseIPD.Location = new System.Drawing.Point(389, 52);
            this.btnBrowseIPD.Name = "btnBrowseIPD";
            this.btnBrowseIPD.Size = new System.Drawing.Size(70, 22);
            this.btnBrowseIPD.TabIndex = 16;
            this.btnBrowseIPD.Text = "browse...";
            this.btnBrowseIPD.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnBrowseIPD.UseVisualStyleBackColor = true;
            this.btnBrowseIPD.Click += new System.EventHandler(this.btnBrowseIPD_Click);
            // 
            // textBBIPDpath
            // 
            this.textBBIPDpath.BackColor = System.Drawing.Color.Red;
            this.textBBIPDpath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBBIPDpath.Location = new System.Drawing.Point(0, 52);
            this.textBBIPDpath.Name = "textBBIPDpath";
            this.textBBIPDpath.Size = new System.Drawing.Size(383, 20);
            this.textBBIPDpath.TabIndex = 15;
            // 
            // labelVersion
            // 
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(20, 38);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(41, 13);
            this.labelVersion.TabIndex = 13;
            this.labelVersion.Text = "version";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // evaluation
            // 
            this.evaluation.AutoSize = true;
            this.evaluation.Location = new System.Drawing.Point(20, 38);
            this.evaluation.Name = "evaluation";
            this.evaluation.Size = new System.Drawing.Size(56, 13);
            this.evaluation.TabIndex = 19;
            this.evaluation.Text = "evaluation";
            // 
            // appname
            // 
            this.appname.AutoSize = true;
            this.appname.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.appname.Location = new System.Drawing.Point(17, 9);
            this.appname.Name = "appname";
            this.appname.Size = new System.Drawing.Size(174, 29);
            this.appname.TabIndex = 18;
            this.appname.Text = "MobileArchiver";
            // 
            // btnClose
            // 
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(462, 2);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(23, 20);
            this.btnClose.TabIndex = 20;
            this.btnClose.Text = "x";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "ipd";
            this.openFileDialog.FileName = "openFileDialog1";
            this.openFileDialog.Filter = "IPD files|*.ipd";
            this.openFileDialog.Title = "Browse for Blackberry Backup files";
            // 
            // panelDeviceChoice
            // 
            this.panelDeviceChoice.Controls.Add(this.btnSyncWin);
            this.panelDeviceChoice.Controls.Add(this.btnSyncBB);
            this.panelDeviceChoice.Location = new System.Drawing.Point(-1, 54);
            this.panelDeviceChoice.Name = "panelDeviceChoice";
            this.panelDeviceChoice.Size = new System.Drawing.Size(485, 121);
            this.panelDeviceChoice.TabIndex = 21;
            // 
            // btnSyncWin
            // 
            this.btnSyncWin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSyncWin.Location = new System.Drawing.Point(71, 69);
            this.btnSyncWin.Name = "btnSyncWin";
            this.btnSyncWin.Size = new System.Drawing.Size(335, 36);
            this.btnSyncWin.TabIndex = 19;
            this.btnSyncWin.Text = "Sync Windows Mobile to Outlook";
            this.btnSyncWin.UseVisualStyleBackColor = true;
            this.btnSyncWin.Click += new System.EventHandler(this.btnSyncWin_Click);
            // 
            // btnSyncBB
            // 
            this.btnSyncBB.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSyncBB.Location = new System.Drawing.Point(71, 18);
            this.btnSyncBB.Name = "btnSyncBB";
            this.btnSyncBB.Size = new System.Drawing.Size(335, 36);
            this.btnSyncBB.TabIndex = 18;
            this.btnSyncBB.Text = "Sync BlackBerry to Outlook";
            this.btnSyncBB.UseVisualStyleBackColor = true;
            this.btnSyncBB.Click += new System.EventHandler(this.btnSyncBB_Click);
            // 
            // panelBBOptions
            // 
            this.panelBBOptions.Controls.Add(this.btnProcessBB);
            this.panelBBOptions.Controls.Add(this.labelBBdesc);
            this.panelBBOptions.Controls.Add(this.btnBrowseIPD);
            this.panelBBOptions.Controls.Add(this.textBBIPDpath);
            this.panelBBOptions.Location = new System.Drawing.Point(20, 54);
            this.panelBBOptions.Name = "panelBBOptions";
            this.panelBBOptions.Size = new System.Drawing.Size(464, 131);
            this.panelBBOptions.TabIndex = 22;
            // 
            // btnProcessBB
            // 
            this.btnProcessBB.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnProcessBB.Location = new System.Drawing.Point(336, 89);
            this.btnProcessBB.Name = "btnProcessBB";
            this.btnProcessBB.Size = new System.Drawing.Size(123, 32);
            this.btnProcessBB.TabIndex = 20;
            this.btnProcessBB.Text = "Import Records";
            this.btnProcessBB.UseVisualStyleBackColor = true;
            this.btnProcessBB.Click += new System.EventHandler(this.btnProcessBB_Click);
            // 
            // labelBBdesc
            // 
            this.labelBBdesc.AutoSize = true;
            this.labelBBdesc.Location = new System.Drawing.Point(-1, 18);
            this.labelBBdesc.Name = "labelBBdesc";
            this.labelBBdesc.Size = new System.Drawing.Size(302, 13);
            this.labelBBdesc.TabIndex = 19;
            this.labelBBdesc.Text = "Select the Blackberry Backup file you want to sync to Outlook.";
            // 
            // linkBuyNow
            // 
            this.linkBuyNow.AutoSize = true;
            this.linkBuyNow.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkBuyNow.Location = new System.Drawing.Point(409, 6);
            this.linkBuyNow.Name = "linkBuyNow";
            this.linkBuyNow.Size = new System.Drawing.Size(47, 13);
            this.linkBuyNow.TabIndex = 23;
            this.linkBuyNow.TabStop = true;
            this.linkBuyNow.Text = "buy now";
            this.linkBuyNow.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkBuyNow_LinkClicked);
            // 
            // DeviceScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Red;
            this.ClientSize = new System.Drawing.Size(486, 187);
            this.Controls.Add(this.linkBuyNow);
            this.Controls.Add(this.panelBBOptions);
            this.Controls.Add(this.panelDeviceChoice);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.evaluation);
            this.Controls.Add(this.appname);
            this.Controls.Add(this.labelVersion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DeviceScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MobileArchiver for Outlook";
            this.Load += new System.EventHandler(this.DeviceScreen_Load);
            this.panelDeviceChoice.ResumeLayout(false);
            this.panelBBOptions.ResumeLayout(false);
            this.panelBBOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnBrowseIPD;
        private System.Windows.Forms.TextBox textBBIPDpath;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label evaluation;
        private System.Windows.Forms.Label appname;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Panel panelDeviceChoice;
        private System.Windows.Forms.Button btnSyncWin;
        private System.Windows.Forms.Button btnSyncBB;
        private System.Windows.Forms.Panel panelBBOptions;
        private System.Windows.Forms.Label labelBBdesc;
        private System.Windows.Forms.Button btnProcessBB;
        private System.Windows.Forms.LinkLabel linkBuyNow;
    }
}
