namespace CallArchiverHost
{
	partial class SendSMS
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.Label lblWordCount;
		private System.Windows.Forms.ImageList smallImageList;
		private System.Windows.Forms.ImageList largeImageList;
		private System.Windows.Forms.TextBox addresses;
		private System.Windows.Forms.TextBox smsbox;
		private System.Windows.Forms.Button btnTo;
		private System.Windows.Forms.Button btnMinimize;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendSMS));
			this.btnSend = new System.Windows.Forms.Button();
			this.lblWordCount = new System.Windows.Forms.Label();
			this.smallImageList = new System.Windows.Forms.ImageList(this.components);
			this.largeImageList = new System.Windows.Forms.ImageList(this.components);
			this.addresses = new System.Windows.Forms.TextBox();
			this.smsbox = new System.Windows.Forms.TextBox();
			this.btnTo = new System.Windows.Forms.Button();
			this.btnMinimize = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnSend
			// 
			this.btnSend.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnSend.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.btnSend.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnSend.BackgroundImage");
			this.btnSend.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
			this.btnSend.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSend.Location = new System.Drawing.Point(7, 61);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(49, 80);
			this.btnSend.TabIndex = 2;
			this.btnSend.Text = "Send";
			this.btnSend.UseVisualStyleBackColor = false;
			this.btnSend.Click += new System.EventHandler(this.BtnSendClick);
			// 
			// lblWordCount
			// 
			this.lblWordCount.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.lblWordCount.AutoSize = true;
			this.lblWordCount.BackColor = System.Drawing.Color.Transparent;
			this.lblWordCount.Location = new System.Drawing.Point(66, 127);
			this.lblWordCount.Name = "lblWordCount";
			this.lblWordCount.Size = new System.Drawing.Size(74, 13);
			this.lblWordCount.TabIndex = 4;
			this.lblWordCount.Text = "<placeholder>";
			// 
			// smallImageList
			// 
			this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.smallImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.smallImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// largeImageList
			// 
			this.largeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.largeImageList.ImageSize = new System.Drawing.Size(64, 64);
			this.largeImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// addresses
			// 
			this.addresses.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.addresses.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.addresses.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.addresses.BackColor = System.Drawing.SystemColors.Window;
			this.addresses.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.addresses.Location = new System.Drawing.Point(63, 33);
			this.addresses.Name = "addresses";
			this.addresses.Size = new System.Drawing.Size(509, 20);
			this.addresses.TabIndex = 0;
			// 
			// smsbox
			// 
			this.smsbox.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.smsbox.BackColor = System.Drawing.SystemColors.Window;
			this.smsbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.smsbox.Location = new System.Drawing.Point(63, 61);
			this.smsbox.Multiline = true;
			this.smsbox.Name = "smsbox";
			this.smsbox.Size = new System.Drawing.Size(509, 63);
			this.smsbox.TabIndex = 1;
			this.smsbox.TextChanged += new System.EventHandler(this.SmsboxTextChanged);
			// 
			// btnTo
			// 
			this.btnTo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.btnTo.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.btnTo.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnTo.BackgroundImage");
			this.btnTo.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
			this.btnTo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnTo.Location = new System.Drawing.Point(7, 30);
			this.btnTo.Name = "btnTo";
			this.btnTo.Size = new System.Drawing.Size(49, 23);
			this.btnTo.TabIndex = 3;
			this.btnTo.Text = "To:";
			this.btnTo.UseVisualStyleBackColor = false;
			this.btnTo.Click += new System.EventHandler(this.BtnToClick);
			// 
			// btnMinimize
			// 
			this.btnMinimize.BackColor = System.Drawing.Color.Transparent;
			this.btnMinimize.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnMinimize.BackgroundImage");
			this.btnMinimize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.btnMinimize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnMinimize.Location = new System.Drawing.Point(507, 2);
			this.btnMinimize.Name = "btnMinimize";
			this.btnMinimize.Size = new System.Drawing.Size(26, 17);
			this.btnMinimize.TabIndex = 5;
			this.btnMinimize.TabStop = false;
			this.btnMinimize.UseVisualStyleBackColor = false;
			this.btnMinimize.Click += new System.EventHandler(this.BtnMinimizeClick);
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.Transparent;
			this.button1.BackgroundImage = (System.Drawing.Image)resources.GetObject("button1.BackgroundImage");
			this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.button1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Red;
			this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 128, 0);
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button1.Location = new System.Drawing.Point(532, 2);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(43, 17);
			this.button1.TabIndex = 6;
			this.button1.TabStop = false;
			this.button1.UseVisualStyleBackColor = false;
			this.button1.Click += new System.EventHandler(this.Button1Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.label1.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
			this.label1.Location = new System.Drawing.Point(6, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "MobileArchiver";
			// 
			// SendSMS
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = (System.Drawing.Image)resources.GetObject("$this.BackgroundImage");
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(579, 149);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btnMinimize);
			this.Controls.Add(this.smsbox);
			this.Controls.Add(this.btnTo);
			this.Controls.Add(this.addresses);
			this.Controls.Add(this.lblWordCount);
			this.Controls.Add(this.btnSend);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.Name = "SendSMS";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "MobileArchiver";
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SendSMS_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SendSMS_MouseDown);
			this.Load += new System.EventHandler(this.SendSMS_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
