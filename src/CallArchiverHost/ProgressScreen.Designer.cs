namespace CallArchiverHost
{
	partial class ProgressScreen
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label evaluation;
		private System.Windows.Forms.Label appname;
		private System.Windows.Forms.Label progressBox;
		private System.Windows.Forms.Button btnSendLogs;
		private System.Windows.Forms.TextBox errorbox;
		private System.Windows.Forms.Button errorcancel;
		private System.Windows.Forms.TextBox contactEmail;
		private System.Windows.Forms.Button btnRetry;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressScreen));
			this.evaluation = new System.Windows.Forms.Label();
			this.appname = new System.Windows.Forms.Label();
			this.progressBox = new System.Windows.Forms.Label();
			this.btnSendLogs = new System.Windows.Forms.Button();
			this.errorbox = new System.Windows.Forms.TextBox();
			this.errorcancel = new System.Windows.Forms.Button();
			this.contactEmail = new System.Windows.Forms.TextBox();
			this.btnRetry = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// evaluation
			// 
			this.evaluation.AutoSize = true;
			this.evaluation.Location = new System.Drawing.Point(16, 40);
			this.evaluation.Name = "evaluation";
			this.evaluation.Size = new System.Drawing.Size(56, 13);
			this.evaluation.TabIndex = 5;
			this.evaluation.Text = "evaluation";
			// 
			// appname
			// 
			this.appname.AutoSize = true;
			this.appname.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.appname.Location = new System.Drawing.Point(13, 11);
			this.appname.Name = "appname";
			this.appname.Size = new System.Drawing.Size(174, 29);
			this.appname.TabIndex = 4;
			this.appname.Text = "MobileArchiver";
			// 
			// progressBox
			// 
			this.progressBox.AutoSize = true;
			this.progressBox.Location = new System.Drawing.Point(18, 158);
			this.progressBox.Name = "progressBox";
			this.progressBox.Size = new System.Drawing.Size(16, 13);
			this.progressBox.TabIndex = 6;
			this.progressBox.Text = "...";
			// 
			// btnSendLogs
			// 
			this.btnSendLogs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSendLogs.Location = new System.Drawing.Point(338, 153);
			this.btnSendLogs.Name = "btnSendLogs";
			this.btnSendLogs.Size = new System.Drawing.Size(84, 23);
			this.btnSendLogs.TabIndex = 7;
			this.btnSendLogs.Text = "Find Solution";
			this.btnSendLogs.UseVisualStyleBackColor = true;
			this.btnSendLogs.Click += new System.EventHandler(this.BtnSendLogsClick);
			// 
			// errorbox
			// 
			this.errorbox.BackColor = System.Drawing.Color.Red;
			this.errorbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.errorbox.Location = new System.Drawing.Point(18, 62);
			this.errorbox.Multiline = true;
			this.errorbox.Name = "errorbox";
			this.errorbox.Size = new System.Drawing.Size(456, 55);
			this.errorbox.TabIndex = 9;
			// 
			// errorcancel
			// 
			this.errorcancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.errorcancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.errorcancel.Location = new System.Drawing.Point(429, 153);
			this.errorcancel.Name = "errorcancel";
			this.errorcancel.Size = new System.Drawing.Size(45, 23);
			this.errorcancel.TabIndex = 10;
			this.errorcancel.Text = "Cancel";
			this.errorcancel.UseVisualStyleBackColor = true;
			this.errorcancel.Click += new System.EventHandler(this.errorcancel_Click);
			// 
			// contactEmail
			// 
			this.contactEmail.BackColor = System.Drawing.Color.Red;
			this.contactEmail.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.contactEmail.Location = new System.Drawing.Point(18, 123);
			this.contactEmail.Name = "contactEmail";
			this.contactEmail.Size = new System.Drawing.Size(277, 20);
			this.contactEmail.TabIndex = 11;
			this.contactEmail.Text = "if you would like to be contacted enter your email here";
			// 
			// btnRetry
			// 
			this.btnRetry.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnRetry.Location = new System.Drawing.Point(338, 153);
			this.btnRetry.Name = "btnRetry";
			this.btnRetry.Size = new System.Drawing.Size(84, 23);
			this.btnRetry.TabIndex = 12;
			this.btnRetry.Text = "Retry";
			this.btnRetry.UseVisualStyleBackColor = true;
			this.btnRetry.Click += new System.EventHandler(this.BtnRetryClick);
			// 
			// ProgressScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Red;
			this.ClientSize = new System.Drawing.Size(486, 187);
			this.ControlBox = false;
			this.Controls.Add(this.btnRetry);
			this.Controls.Add(this.contactEmail);
			this.Controls.Add(this.errorcancel);
			this.Controls.Add(this.errorbox);
			this.Controls.Add(this.btnSendLogs);
			this.Controls.Add(this.progressBox);
			this.Controls.Add(this.evaluation);
			this.Controls.Add(this.appname);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Name = "ProgressScreen";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "MobileArchiver";
			this.Load += new System.EventHandler(this.ProgressScreen_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
