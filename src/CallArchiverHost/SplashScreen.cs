/*
 * A borderless, topmost form that shows the application name, assembly version and a licence
 * status line for m_regkey, and lets the user enter a registration key. Loading calls setUI, which
 * picks status text and control visibility from Register's status for m_regkey. The first register
 * click reveals the key box by setting m_regkey_visible and rerunning setUI; the next click tests
 * the typed key. A key that passes is recorded, the edition text is updated, entry controls are
 * hidden and a browser address built from m_config is opened. Callers set the public fields before
 * the form is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Drawing;
using System.Reflection;

namespace CallArchiverHost
{
  public class SplashScreen : Form
  {
    public string m_appname = "";
    public string m_shop = "";
    public bool m_regkey_visible = false;
    public bool m_bShowUpgrade = false;
    public long m_regkey = 0;
    public int m_ma_basekey = 0;
    public int m_ca_basekey = 0;
    public int m_sa_basekey = 0;
    /// <summary>
    /// The post-registration address reads "appversion", "shop" and "edition"; "installguid" is
    /// optional.
    /// </summary>
    public Dictionary<string,string> m_config;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private Label appname;
    private Button btn_dismiss;
    private Label evaluation;
    private Button btn_register;
    private Label label_regkey;
    private TextBox regkey;
    private Label notvalid;
    private Label labelVersion;

    public SplashScreen(Dictionary<string,string> cfg)
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      m_config = cfg;
    }

    private void btn_dismiss_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void setVersionString(ref Label target)
    {
      target.Text = "version " + Assembly.GetExecutingAssembly().GetName().Version;
    }
    private void setUI()
    {
      // Starts true so trial and expired states keep key entry available; only the registered
      // branch clears it.
      bool bShow_regkey = true;

      setVersionString(ref this.labelVersion);
      appname.Text = this.m_appname;
      if (Register.IsRegistered(m_regkey) == Register.KeyStatus.TrialPeriod)
      {
        // With 12 days left this reads "12 days evaluation left. Please register at " followed by
        // m_shop.
        evaluation.Text = "" + Register.DaysLeft(m_regkey) + 
          " days evaluation left. Please register at " + m_shop;
      }
      else if (Register.IsRegistered(m_regkey) == Register.KeyStatus.Registered)
      {
        bool bCallRegistered = Register.IsCallRegistered(m_regkey) > 0;
        bool bSMSRegistered = Register.IsSMSRegistered(m_regkey) > 0;
        // Both editions clear the status line; a single edition names it and sets m_bShowUpgrade
        // so the register button stays available.
        if (bCallRegistered && bSMSRegistered)
          evaluation.Text = "";
        else if (bCallRegistered)
        {
          evaluation.Text = "CallArchiver Edition";
          m_bShowUpgrade = true;
        }
        else if (bSMSRegistered)
        {
          evaluation.Text = "SMSArchiver Edition";
          m_bShowUpgrade = true;
        }
        bShow_regkey = false;
        
      }
      else
      {
        evaluation.Text = m_appname + " has expired. Please register at " + m_shop;
      }
      if (!bShow_regkey)
      {
        btn_register.Visible = false;
        label_regkey.Visible = false;
        regkey.Visible = false;
        notvalid.Visible = false;
      }
      // This re-shows the register button that the registered branch just hid, so a single-edition
      // user can still enter a key.
      if (m_bShowUpgrade)
      {
        btn_register.Visible = true;
      }
      // Before the first register click the entry box stays hidden and the caption reads Upgrade
      // or Register; afterwards the box is shown and the error label is reset.
      if (!m_regkey_visible)
      {
        if (m_bShowUpgrade)
          btn_register.Text = "Upgrade";
        else
          btn_register.Text = "Register";
        label_regkey.Visible = false;
        regkey.Visible = false;
        notvalid.Visible = false;
      }
      else
      {
        label_regkey.Visible = true;
        regkey.Visible = true;
        notvalid.Visible = false;
      }
    }

    private void SplashScreen_Load(object sender, EventArgs e)
    {
      setUI();
    }

    private void btn_register_Click(object sender, EventArgs e)
    {
      // The first click only reveals the entry controls; nothing is tested until the next click.
      if (!m_regkey_visible)
      {
        m_regkey_visible = true;
        setUI();
        return;
      }
      if (Register.testkey(regkey.Text))
      {
        Register.RegisterKey(m_appname, regkey.Text);
        // Parsing happens only after testkey accepts the text, and the parsed key decides which
        // edition label is shown.
        bool bCallRegistered = Register.IsCallRegistered(Int64.Parse(regkey.Text)) > 0;
        bool bSMSRegistered = Register.IsSMSRegistered(Int64.Parse(regkey.Text)) > 0;
        Register.IsSendingSMSRegistered(Int64.Parse(regkey.Text));
        label_regkey.Text = "Thank you";
        if (bCallRegistered && bSMSRegistered)
          evaluation.Text = "";
        else if (bCallRegistered)
        {
          evaluation.Text = "CallArchiver Edition";
        }
        else if (bSMSRegistered)
        {
          evaluation.Text = "SMSArchiver Edition";
        }
        btn_dismiss.Text = "Ok";
        regkey.Visible = false;
        btn_register.Visible = false;
        notvalid.Visible = false;

        // A missing config key or a failed launch is caught here, so the thank-you state remains
        // either way.
        try
        {
          // This text is sent when the config has no install guid.
          string guid = "<no guid set>";
          if (m_config.ContainsKey("installguid"))
            guid = m_config["installguid"];
          
          string url = string.Format("http://registration.example/postregister.php?installguid={0}&v={1}&s={2}&edit={3}",
            guid, m_config["appversion"], m_config["shop"], m_config["edition"]);
          
          Process.Start(url);
        }
        catch (Exception)
        {
        }
      }
      else
      {
        // validation failed
        notvalid.Visible = true;
      }
    }

    private void regkey_KeyDown(object sender, KeyEventArgs e)
    {
      // Any keystroke hides the message left by a previous failed attempt.
      notvalid.Visible = false;
    }

    private void regkey_KeyPress(object sender, KeyPressEventArgs e)
    {
      
    }

    private void regkey_TextChanged(object sender, EventArgs e)
    {
      if (regkey.Text.Length < 4)
      {
        
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Child components are disposed only on an explicit Dispose, not during finalization.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }



    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
      this.appname = new System.Windows.Forms.Label();
      this.btn_dismiss = new System.Windows.Forms.Button();
      this.evaluation = new System.Windows.Forms.Label();
      this.btn_register = new System.Windows.Forms.Button();
      this.label_regkey = new System.Windows.Forms.Label();
      this.regkey = new System.Windows.Forms.TextBox();
      this.notvalid = new System.Windows.Forms.Label();
      this.labelVersion = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // appname
      // 
      this.appname.AutoSize = true;
      this.appname.Font = new System.Drawing.Font ("Arial Unicode MS", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
      this.appname.Location = new System.Drawing.Point(12, 10);
      this.appname.Name = "appname";
      this.appname.Size = new System.Drawing.Size(112, 33);
      this.appname.TabIndex = 0;
      this.appname.Text = "appname";
      // 
      // btn_dismiss
      // 
      this.btn_dismiss.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_dismiss.Location = new System.Drawing.Point(400, 148);
      this.btn_dismiss.Name = "btn_dismiss";
      this.btn_dismiss.Size = new System.Drawing.Size(75, 23);
      this.btn_dismiss.TabIndex = 1;
      this.btn_dismiss.Text = "Dismiss";
      this.btn_dismiss.UseVisualStyleBackColor = true;
      this.btn_dismiss.Click += new System.EventHandler (this.btn_dismiss_Click);
      // 
      // evaluation
      // 
      this.evaluation.AutoSize = true;
      this.evaluation.Location = new System.Drawing.Point(15, 46);
      this.evaluation.Name = "evaluation";
      this.evaluation.Size = new System.Drawing.Size(56, 13);
      this.evaluation.TabIndex = 3;
      this.evaluation.Text = "evaluation";
      // 
      // btn_register
      // 
      this.btn_register.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_register.Location = new System.Drawing.Point(319, 148);
      this.btn_register.Name = "btn_register";
      this.btn_register.Size = new System.Drawing.Size(75, 23);
      this.btn_register.TabIndex = 4;
      this.btn_register.Text = "Register";
      this.btn_register.UseVisualStyleBackColor = true;
      this.btn_register.Click += new System.EventHandler (this.btn_register_Click);
      // 
      // label_regkey
      // 
      this.label_regkey.AutoSize = true;
      this.label_regkey.Location = new System.Drawing.Point(229, 107);
      this.label_regkey.Name = "label_regkey";
      this.label_regkey.Size = new System.Drawing.Size(84, 13);
      this.label_regkey.TabIndex = 5;
      this.label_regkey.Text = "Registration Key";
      // 
      // regkey
      // 
      this.regkey.BackColor = System.Drawing.Color.Red;
      this.regkey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.regkey.Font = new System.Drawing.Font ("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
      this.regkey.ForeColor = System.Drawing.SystemColors.WindowText;
      this.regkey.Location = new System.Drawing.Point(319, 105);
      this.regkey.MaxLength = 30;
      this.regkey.Name = "regkey";
      this.regkey.Size = new System.Drawing.Size(134, 20);
      this.regkey.TabIndex = 6;
      this.regkey.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.regkey.KeyPress += new System.Windows.Forms.KeyPressEventHandler (this.regkey_KeyPress);
      this.regkey.TextChanged += new System.EventHandler (this.regkey_TextChanged);
      this.regkey.KeyDown += new System.Windows.Forms.KeyEventHandler (this.regkey_KeyDown);
      // 
      // notvalid
      // 
      this.notvalid.AutoSize = true;
      this.notvalid.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
      this.notvalid.Location = new System.Drawing.Point(316, 128);
      this.notvalid.Name = "notvalid";
      this.notvalid.Size = new System.Drawing.Size(121, 13);
      this.notvalid.TabIndex = 7;
      this.notvalid.Text = "registration key not valid";
      // 
      // labelVersion
      // 
      this.labelVersion.AutoSize = true;
      this.labelVersion.Location = new System.Drawing.Point(15, 153);
      this.labelVersion.Name = "labelVersion";
      this.labelVersion.Size = new System.Drawing.Size(41, 13);
      this.labelVersion.TabIndex = 8;
      this.labelVersion.Text = "version";
      // 
      // SplashScreen
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Red;
      this.ClientSize = new System.Drawing.Size(487, 183);
      this.ControlBox = false;
      this.Controls.Add (this.labelVersion);
      this.Controls.Add (this.notvalid);
      this.Controls.Add (this.regkey);
      this.Controls.Add (this.label_regkey);
      this.Controls.Add (this.btn_register);
      this.Controls.Add (this.evaluation);
      this.Controls.Add (this.btn_dismiss);
      this.Controls.Add (this.appname);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SplashScreen";
      this.ShowIcon = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "CallArchiver";
      this.TopMost = true;
      this.Load += new System.EventHandler (this.SplashScreen_Load);
      this.ResumeLayout (false);
      this.PerformLayout();

    }
    #endregion


  }
}
