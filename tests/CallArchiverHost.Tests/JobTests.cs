/*
 * Checks the program's non-archive jobs: registration and trial days in the registry, saving
 * config and the install GUID, the auto-start list and the size-capped debug log. Several forms
 * are driven without a user by calling their protected or private handlers through small
 * subclasses or reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using agentcomms;
using CallArchiverHost;
using Microsoft.Win32;
using Xunit;

namespace CallArchiverHost.Tests
{
    public class JobTests
    {
        [Fact]
        public void RegisterRefusesBadKeysAndCountsTrialDays()
        {
            Fixture.NewConfig();
            // Letters, an empty string, a decimal and two whole numbers must all be refused as
            // keys.
            foreach (string text in new[] { "abc", "", "12.5", "20000", "7000000" })
            {
                Assert.False(Register.testkey(text), text);
            }
            // The trial key written by NewConfig does not allow sending SMS.
            Assert.False(Register.IsSendingSMSRegistered(Register.LoadRegKey(Program.APPNAME)));

            RegistryKey key = Registry.CurrentUser.OpenSubKey(Program.APPREGKEY, true);
            // DaysLeft reads expirydate from this key: ten days ahead gives 10, a past date gives
            // 0 rather than a negative count.
            key.SetValue("expirydate", DateTime.Now.AddDays(10).ToString());
            Assert.Equal(10, Register.DaysLeft(0));
            key.SetValue("expirydate", DateTime.Now.AddDays(-3).ToString());
            Assert.Equal(0, Register.DaysLeft(0));
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            Dictionary<string, string> config = Fixture.NewConfig();
            foreach (string name in new[] { "host", "port", "username", "password", "subject_label", "max_days", "gds" })
            {
                config["archive.gmail." + name] = name + "-value";
            }
            // Seven archive.gmail keys are set to "<name>-value"; the first and last are checked
            // after ReadConfig reads them back.
            Program.SaveWebMailSettings(config);
            Dictionary<string, string> read = Program.ReadConfig(AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal("host-value", read["archive.gmail.host"]);
            Assert.Equal("gds-value", read["archive.gmail.gds"]);
        }

        [Fact]
        public void InstallAddsToAutoStartOnce()
        {
            string exe = Assembly.GetExecutingAssembly().Location;
            AgentComms agent = new AgentComms();
            agent.Init();
            agent.AddToAutoStart(exe);
            // The same path in upper case must not add a second value: one remains, under the
            // first spelling, and the key must hold nothing else.
            agent.AddToAutoStart(exe.ToUpper());
            RegistryKey list = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows CE Services\AutoStartOnConnect");
            Assert.Equal(new[] { exe }, list.GetValueNames());
            agent.RemoveFromAutoStart(exe);
            Assert.Empty(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows CE Services\AutoStartOnConnect").GetValueNames());
        }

        [Fact]
        public void PostInstallKeepsOneInstallGuid()
        {
            Dictionary<string, string> config = Fixture.NewConfig();
            // The first call sets config["installguid"] and stores it where ReadConfig finds it;
            // the second, given the reread config, leaves the registry value unchanged.
            Program.setupGUID(true, config);
            string guid = config["installguid"];
            Dictionary<string, string> again = Program.ReadConfig(AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal(guid, again["installguid"]);
            Program.setupGUID(true, again);
            Assert.Equal(guid, (string)Registry.CurrentUser.OpenSubKey(Program.APPREGKEY).GetValue("installguid"));
        }

        [Fact]
        public void DebugLogKeepsItsLast2000Entries()
        {
            Program.DebugLogFile = Path.Combine(Fixture.NewAppData(), "debuglog.xml");
            using (StreamWriter w = new StreamWriter(Program.DebugLogFile))
            {
                w.Write("<entries>");
                for (int i = 0; i < 2000; i++)
                {
                    w.Write("<entry ts=\"\" desc=\"old {0}\" />", i);
                }
                w.Write("</entries>");
            }
            // The file starts full at 2000 entries; two new ones push out "old 0" and "old 1", so
            // the count stays 2000 with "old 2" first and "new 2" last.
            Program.LogInfo("new 1");
            Program.LogException("new 2");
            XmlDocument doc = new XmlDocument();
            doc.Load(Program.DebugLogFile);
            XmlNodeList entries = doc.SelectNodes("entries/entry");
            Assert.Equal(2000, entries.Count);
            Assert.Equal("old 2", entries[0].Attributes["desc"].Value);
            Assert.Equal("new 2", entries[1999].Attributes["desc"].Value);
        }

        [Fact]
        public void ProgressWindowClosesRightAfterItOpens()
        {
            // Twenty rounds make a race between opening and closing more likely to show.
            for (int i = 0; i < 20; i++)
            {
                ProgressUpdate progress = new ProgressUpdate();
                progress.init();
                Thread shutdown = new Thread(progress.shutdown);
                shutdown.Start();
                bool closed = shutdown.Join(5000);
                // On timeout the window is closed directly so it does not outlive the failed
                // round.
                if (!closed)
                {
                    progress.pgs.CloseWindow();
                }
                Assert.True(closed, "shutdown " + i);
            }
        }

        /// <summary>
        /// Exposes the protected OnActivated so the form can be activated without being shown.
        /// </summary>
        private class SettingsWindow : Settings
        {
            public void Activate(EventArgs e)
            {
                OnActivated(e);
            }
        }

        [Fact]
        public void SettingsKeepEditsWhenActivatedAgain()
        {
            SettingsWindow window = new SettingsWindow();
            window.m_config = Fixture.NewConfig();
            TextBox host = (TextBox)typeof(Settings).GetField("txtHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            // The first activation fills txtHost with "smtp.gmail.com"; the second must keep the
            // edit.
            window.Activate(EventArgs.Empty);
            Assert.Equal("smtp.gmail.com", host.Text);
            host.Text = "mail.example";
            window.Activate(EventArgs.Empty);
            Assert.Equal("mail.example", host.Text);
        }

        [Fact]
        public void ErrorMessageCloseButtonClosesIt()
        {
            MessageForm form = new MessageForm();
            form.mode = MessageMode.Exception;
            form.log = new System.Collections.Specialized.StringCollection();
            form.Show();
            // button3_Click is private, so reflection calls it with a null sender.
            typeof(MessageForm).GetMethod("button3_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            Assert.False(form.Visible);
        }

        private class SendWindow : SendSMS
        {
            public List<recipientdata> Recipients(string text, out string cooked)
            {
                return grepRecipients(text, out cooked);
            }
        }

        [Fact]
        public void SendSmsParsesRecipientsAndRefusesWithoutKey()
        {
            SendWindow window = new SendWindow();
            string cooked;
            // Recipients split on commas and semicolons; a name comes before <number> or a number,
            // a bare number is its own name, and spaces, dashes and parentheses leave the number
            // while "+" stays: "+44 12-3" gives "+44123".
            List<SendSMS.recipientdata> r = window.Recipients("Ann Lee <+44 12-3>, 0123456789;Bob (555)-0100", out cooked);
            Assert.Equal(new[] { "Ann Lee", "0123456789", "Bob" }, r.ConvertAll(x => x.displayname).ToArray());
            Assert.Equal(new[] { "+44123", "0123456789", "5550100" }, r.ConvertAll(x => x.number).ToArray());
            // The cooked text parses again to three recipients.
            Assert.Equal(3, window.Recipients(cooked, out cooked).Count);

            window.m_config = Fixture.NewConfig();
            window.m_regkey = Register.LoadRegKey(Program.APPNAME);
            // With only the trial key, sending is refused: smsbox shows the upgrade message and no
            // agentsmsconfpath file is written.
            typeof(SendSMS).GetMethod("BtnSendClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
            TextBox smsbox = (TextBox)typeof(SendSMS).GetField("smsbox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            Assert.StartsWith("Please upgrade", smsbox.Text);
            Assert.False(File.Exists(window.m_config["agentsmsconfpath"]));
        }
    }
}
