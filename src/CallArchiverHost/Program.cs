/*
 * Command-line entry point that copies call records and text messages into Outlook folders in a
 * separate PST store, taken either from a connected phone or from a phone backup file. Each record
 * is also written to a Jet database so that repeats are skipped. Main builds the config dictionary
 * with ReadConfig, handles one-shot commands from the first argument, and checks the trial key and
 * a single-instance mutex. It then opens the database, writes the agent settings, fetches the
 * device log or parses the backup, and runs the import handlers between InitOutlook and
 * ShutdownOutlook. Every log call goes to the event log, LogCollection and a capped XML file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.IO;
using System.Data;
using System.Data.OleDb;
using agentcomms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ipdparserlib;
using System.Xml;
using System.Text;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Redemption;



namespace CallArchiverHost
{
    static class Program
    {
        /// <summary>
        /// Registry path under HKCU that holds both the overriding config values and the trial and
        /// license values written by Register.
        /// </summary>
        public static string APPREGKEY = @"Software\MobileArchiver";
        public static string APPNAME = "MobileArchiver";
        /// <summary>
        /// Edition code sent as the edit query value when the post-install, post-uninstall and
        /// purchase pages are opened.
        /// </summary>
        public static string edition = "ma";
        /// <summary>
        /// Appended to the bodies of the items written by handleBinaryLog and handleIPDbackup;
        /// handleCallLog does not append it.
        /// </summary>
        public static string MA_MESSAGE = "\n\n-----------------------------------------\nMobileArchiver for Outlook - buy full version from http://archiver.example";

        /// <summary>
        /// Builds the settings dictionary in three layers: hard-coded defaults, then every value
        /// name under APPREGKEY in HKCU overriding them, then a few forced values. From the result
        /// it derives absolute paths and checks the files the run needs. It throws if neither the
        /// data file nor its backup copy can be found, or if the agent folder or agent executable
        /// is missing. A caller therefore gets a dictionary whose datasource, localagentfile and
        /// localdumps all exist.
        /// </summary>
        public static Dictionary<string, string> ReadConfig(string workingFolder)
        {
            Dictionary<string, string> config = new Dictionary<string, string>();

            // Keeps the exe folder so that relative datasource and localagentpath values can be
            // rooted against it later in this method.
            config["workingfolder"] = workingFolder;

            config["appregkey"] = APPREGKEY;
            config["appname"] = APPNAME;
            config["edition"] = edition;
            config["shop"] = "archiver.example";

            config["datasourcefilename"] = @"data.mdb";
            // Left unexpanded on purpose. Environment variables are expanded only after the app
            // name has been combined in below, so a registry override may also contain variables.
            config["datasourcefolder"] = @"%APPDATA%";
            config["backupdatasource"] = @"data.mdb";

            config["localdumps"] = @"%APPDATA%";

            config["calllog"] = @"calllog.txt";
            config["agentconf"] = @"agent.conf";
            config["agentsmsconf"] = @"agent.sms.conf";

            config["localagentpath"] = @"agent";
            config["basedevicepath"] = @"/MobileArchiver.agent/";

            config["agentexe"] = "MobileArchiver.agent.exe";
            config["connectdevicewarning"] = "Please connect your Windows Mobile device";


            // Read later as a string. The progress wrapper shows its window only when this is
            // exactly "true".
            config["showprogressscreen"] = "true";

            config["smsstorefolder"] = @"%APPDATA%";
            config["smsstorefilename"] = @"smsstore.pst";
            config["smsstorepath"] = @"";

            config["inboxparent"] = @"\\Personal Folders";
            config["inbox"] = "Calls";
            // The handlers fill the placeholders with call type, contact name and contact number,
            // in that order. For example, Incoming, Home and 5550100 give: Incoming call from
            // "Home" <5550100>.
            config["inboxsubject"] = "{0} call from \"{1}\" <{2}>";

            config["sentitemsparent"] = @"\\Personal Folders";
            config["sentitems"] = "Outbound Calls";
            config["sentitemssubject"] = "{0} call to \"{1}\" <{2}>";

            // Stored as strings like every config value. They are validated as integers at the end
            // of this method and written into the agent settings by setAgentSettings.
            config["maxsms"] = "25";
            config["maxcdr"] = "25";

            //SMS stuff
            config["sms_inboxparent"] = @"\\Personal Folders";
            config["sms_inbox"] = "Inbox";
            config["sms_inboxsubject"] = "{0}";

            config["sms_sentitemsparent"] = @"\\Personal Folders";
            config["sms_sentitems"] = "Sent Items";
            config["sms_sentitemssubject"] = "{0}";

            // DateTime.MinValue is rendered in the current culture and means nothing has been
            // archived yet. Later code parses these values back with DateTime.Parse in that same
            // culture.
            config["cdr_date"] = DateTime.MinValue.ToString();
            config["sms_date"] = DateTime.MinValue.ToString();
            config["sms_inbox_date"] = DateTime.MinValue.ToString();
            config["sms_sentitems_date"] = DateTime.MinValue.ToString();

            // read the overridden configs
            RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(APPREGKEY);
            if (configsKey != null)
            {
                string[] keys = configsKey.GetValueNames();
                foreach (string key in keys)
                {
                    config[key] = configsKey.GetValue(key).ToString();
                }

                configsKey.Close();
            }

            // These run after the registry overrides, so the four folder names cannot be changed
            // from the registry.
            config["inbox"] = "Calls - Eval";
            config["sentitems"] = "Outbound Calls - Eval";

            config["sms_inbox"] = "Inbox - Eval";
            config["sms_sentitems"] = "Sent Items - Eval";

            // Publishes the possibly overridden app name for LogSubmit's request header and for
            // the unhandled-exception dialog title.
            ApplicationName = config["appname"];

            // Traced with the defaults: %APPDATA% is joined with MobileArchiver and expanded, for
            // example to C:\Data\MobileArchiver, and then dumps is appended. The agent conf, SMS
            // conf and local call log paths below all point into that folder.
            config["localdumps"] =
                Environment.ExpandEnvironmentVariables(
                Path.Combine(config["localdumps"], config["appname"]));

            config["localdumps"] = Path.Combine(config["localdumps"], "dumps");

            config["agentconfpath"] = Path.Combine(config["localdumps"], config["agentconf"]);
            config["agentsmsconfpath"] = Path.Combine(config["localdumps"], config["agentsmsconf"]);

            config["localcalllog"] = Path.Combine(config["localdumps"], config["calllog"]);

            // Combine runs before expansion, so a %APPDATA% folder still yields a rooted path once
            // ExpandEnvironmentVariables runs. An override with a relative folder stays relative
            // and is rooted at the working folder below.
            config["datasource"] = Path.Combine(config["datasourcefolder"],Path.Combine(config["appname"],config["datasourcefilename"]));
            config["datasource"] = Environment.ExpandEnvironmentVariables(config["datasource"]);

            config["smsstorepath"] = Path.Combine(config["smsstorefolder"],Path.Combine(config["appname"],config["smsstorefilename"]));
            config["smsstorepath"] = Environment.ExpandEnvironmentVariables(config["smsstorepath"]);

            // The suffix is appended straight onto the full .pst path, so smsstore.pst becomes
            // smsstore.pstemp.pst.
            config["tempsmsstorepath"] = config["smsstorepath"] + "emp.pst";

            if (!Path.IsPathRooted(config["datasource"]))
            {
                config["datasource"] = Path.Combine(config["workingfolder"], config["datasource"]);
            }

            // On first run the per-user data file is seeded by copying the shipped backup.
            // backupdatasource is relative, so it resolves against the current directory, which
            // Main sets to the exe folder before calling this method.
            if (!File.Exists(config["datasource"]))
            {
                if (!File.Exists(config["backupdatasource"]))
                {
                    throw new Exception("datasource not found");
                }

                Directory.CreateDirectory(Path.GetDirectoryName(config["datasource"]));
                File.Copy(config["backupdatasource"],
                            config["datasource"],
                            true);
                // Checked again after the copy so that this method never returns with a missing
                // datasource.
                if (!File.Exists(config["datasource"]))
                {
                    throw new Exception("datasource not found");
                }
            }

            // Only the folder is created here; the PST file itself is created later by AddPSTStore
            // in InitOutlook.
            if (!File.Exists(config["smsstorepath"]))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(config["smsstorepath"]));
            }

            if (!Path.IsPathRooted(config["localagentpath"]))
            {
                config["localagentpath"] = Path.Combine(config["workingfolder"], config["localagentpath"]);
            }
            if (!Directory.Exists(config["localagentpath"]))
            {
                throw new Exception("agent directory not found");
            }

            // The agent executable must exist inside the agent folder. TalkToClient later compares
            // its size with the copy on the device.
            string localagentfile = Path.Combine(config["localagentpath"], config["agentexe"]);
            if (!File.Exists(localagentfile))
            {
                throw new Exception("agent not found");
            }
            config["localagentfile"] = localagentfile;

            // localdumps always exists on return, so the agent conf and the call log can be
            // written there without further checks.
            if (!Directory.Exists(config["localdumps"]))
            {
                Directory.CreateDirectory(config["localdumps"]);
            }

            // Non-numeric limits are reset to "0", so the int.Parse calls on them in
            // setAgentSettings cannot fail. For example, "abc" becomes "0" while "25" stays.
            try
            {
                int temp = 0;

                if (!int.TryParse(config["maxsms"], out temp))
                {
                    config["maxsms"] = "0";
                }

                if (!int.TryParse(config["maxcdr"], out temp))
                {
                    config["maxcdr"] = "0";
                }
            }
            catch (Exception)
            {
                config["maxsms"] = "0";
                config["maxcdr"] = "0";

            }

            return config;
        }

        /// <summary>
        /// Writes the seven archive.gmail entries that the Settings dialog collects into the HKCU
        /// app key as strings. It opens the key without creating it, so if the key is missing it
        /// only logs and returns. All seven entries must be present in config, or the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static void SaveWebMailSettings(Dictionary<string, string> config)
        {
            RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(APPREGKEY, true);
            if (configsKey == null)
            {
                LogException("Could not open config registry key");
                return;
            }

            if (configsKey != null)
            {
                configsKey.SetValue("archive.gmail.host", config["archive.gmail.host"], RegistryValueKind.String);
                configsKey.SetValue("archive.gmail.port", config["archive.gmail.port"], RegistryValueKind.String);
                configsKey.SetValue("archive.gmail.username", config["archive.gmail.username"], RegistryValueKind.String);
                configsKey.SetValue("archive.gmail.password", config["archive.gmail.password"], RegistryValueKind.String);
                configsKey.SetValue("archive.gmail.subject_label", config["archive.gmail.subject_label"], RegistryValueKind.String);
                configsKey.SetValue("archive.gmail.max_days", config["archive.gmail.max_days"], RegistryValueKind.String);
                configsKey.SetValue("archive.gmail.gds", config["archive.gmail.gds"], RegistryValueKind.String);
                configsKey.Close();
            }
        }

        /// <summary>
        /// Marks the first run with a DWORD under the app key. ReadConfig then loads it as the
        /// string "1", and writeWelcomeEmail's ContainsKey check skips the welcome item from then
        /// on.
        /// </summary>
        public static void SaveFirstRun()
        {
            RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(APPREGKEY, true);
            if (configsKey == null)
            {
                LogException("Could not open config registry key");
                return;
            }

            if (configsKey != null)
            {
                configsKey.SetValue("first.run", 1, RegistryValueKind.DWord);
                configsKey.Close();
            }
        }

        /// <summary>
        /// Reports whether the sync connection to the device is available. Any exception from the
        /// probe becomes false, so detection never aborts startup. config is neither read nor
        /// changed.
        /// </summary>
        public static bool checkForWinMo(ref Dictionary<string, string> config)
        {
            bool ret = false;

            try
            {
                ret = agentcomms.AgentComms.checkForActiveSync();
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Copies every file directly inside the shipped agent folder, but not its subfolders, into
        /// a per-user agent folder and records that folder as useragent. TalkToClient copies from
        /// useragent to the device. Existing files with the same names are overwritten.
        /// </summary>
        public static void setupAgentFiles(Dictionary<string, string> config)
        {
            string[] fileNames = Directory.GetFiles(config["localagentpath"], "*.*");


            // Uses %appdata% directly rather than the datasourcefolder setting, so this folder
            // does not follow registry overrides. The result is %appdata%\<appname>\agent.
            string agenttempdir = Path.Combine(
                Path.Combine(
                    Environment.ExpandEnvironmentVariables("%appdata%"),
                    config["appname"]),
                "agent");

            config["useragent"] = agenttempdir;

            Directory.CreateDirectory(config["useragent"]);

            foreach (string fileName in fileNames)
            {
                string temp = Path.Combine(agenttempdir, Path.GetFileName(fileName));

                byte[] data = File.ReadAllBytes(fileName);
                File.WriteAllBytes(temp, data);
            }

        }

        /// <summary>
        /// Runs one exchange with the device agent. It makes sure the device folder exists, pushes
        /// the agent settings file, and pushes the agent files when they are missing or differ in
        /// size. It then deletes the old call log, starts the agent, waits for the log and copies
        /// it to localcalllog. The whole sequence is retried up to three times with growing pauses,
        /// and the exception from the last attempt is rethrown to Main.
        /// </summary>
        public static void TalkToClient(Dictionary<string, string> config, AgentComms agent, OleDbConnection conn)
        {
            // Device paths are built with Path.Combine on a forward-slash base, giving for example
            // /MobileArchiver.agent/calllog.txt.
            string calllog = Path.Combine(config["basedevicepath"], config["calllog"]);
            const int maxtries = 3;

            if (agent == null)
            {
                return;
            }


            // count is both the retry budget and the exit flag: success sets it to 0, and each
            // failure decrements it.
            int count = maxtries;
            do
            {
                try
                {
                    agent.ConnectSync();

                    // A missing base folder is created and followed by a 200 ms pause before files
                    // are copied into it.
                    if (!agent.deviceFileExists(config["basedevicepath"]))
                    {
                        LogInfo(string.Format("creating directory on device: <{0}> <{1}>", config["basedevicepath"], agent.getFileAttributes(@"\")));
                        agent.createDeviceDirectory(config["basedevicepath"]);
                        System.Threading.Thread.Sleep(200);
                    }
                    else
                    {
                        LogInfo(string.Format("directory on device found: <{0}> <{1}>", config["basedevicepath"], agent.getFileAttributes(@"\")));
                    }

                    LogInfo(string.Format("config - copyFolderFilesToDevice: <{0}> <{1}>", 
                        config["agentconfpath"],
                        Path.Combine(config["basedevicepath"], config["agentconf"])));

                    // The settings file written by setAgentSettings must already exist here, which
                    // is why Main calls setAgentSettings before TalkToClient.
                    agent.copyFilesToDevice(
                        config["agentconfpath"],
                        Path.Combine(config["basedevicepath"], config["agentconf"]));


                    string agentfile = Path.Combine(config["basedevicepath"], config["agentexe"]);

                    if (!agent.deviceFileExists(agentfile))
                    {
                        LogInfo(string.Format("agent - copyFolderFilesToDevice: <{0}> <{1}>", 
                            config["useragent"], config["basedevicepath"]));

                        agent.copyFolderFilesToDevice(
                            config["useragent"],
                            config["basedevicepath"]);
                    }
                    else
                    {
                        LogInfo(string.Format("agent - already present: <{0}>", agentfile));
                        
                        DateTime deviceFileTime = agent.getFileTime(agentfile);
                        long deviceFilesize = agent.getFileSize(agentfile);

                        DateTime localFileTime = File.GetCreationTime(config["localagentfile"]);
                        FileInfo fi = new FileInfo(config["localagentfile"]);
                        long localFilesize = fi.Length;
                        
                        // File size alone decides. A device copy whose length differs from the
                        // local agent executable causes the whole agent folder to be copied again.
                        if (deviceFilesize != localFilesize)
                        {
                            LogInfo(string.Format("agent - copyFolderFilesToDevice: <{0}> <{1}>",
                            config["useragent"], config["basedevicepath"]));

                            agent.copyFolderFilesToDevice(
                                config["useragent"],
                                config["basedevicepath"]);
                        }
                    }

                    // The previous log is deleted before the agent starts, so a log present
                    // afterwards comes from this run.
                    agent.deleteFile(calllog);
                    LogInfo(string.Format("createProcess: <{0}> <{1}> mem:{2}", 
                        config["basedevicepath"], 
                        config["agentexe"],
                        agent.getMemoryLoad()));

                    agent.createProcess(agentfile, "agent");
                    // updateTalkingStatus is passed as the callback and receives a counter that
                    // drives the animated dots in the progress window.
                    agent.waitOnFile(calllog, updateTalkingStatus);
                    LogInfo(string.Format("copyFileFromDevice: <{0}> to <{1}>", 
                        calllog,
                        config["localcalllog"]));

                    agent.copyFileFromDevice(calllog, config["localcalllog"]);

                    // Success ends the loop.
                    count = 0;
            
                } catch (Exception e) {
                    // Retry trace: the first failure leaves count at 2 and sleeps 2 s, the second
                    // leaves 1 and sleeps 4 s, and the third reaches 0, sleeps 6 s and rethrows.
                    count--;
                    LogInfo(string.Format("Exception #{0} caught talking to device: {1}", (maxtries-count), e.ToString()));
                    System.Threading.Thread.Sleep(2000 * (maxtries-count));
                    if (count == 0)
                    {
                        throw e;
                    }
                }
                
            } while (count != 0);

        }

        static void updateTalkingStatus(int counter)
        {
            // string.Join over an array of N empty strings gives N-1 dots. Counters 0, 1 and 2
            // therefore show one, two and three dots, and the pattern repeats every three ticks.
            progressscreen.updateStatus(string.Format("talking to device{0}", string.Join(".", new string[(counter % 3) + 2]))); 
        }

        /// <summary>
        /// Reads high-water marks from the database and writes them, with the license key and
        /// limits, into the binary agent settings file at agentconfpath, which TalkToClient pushes
        /// to the device. It updates config cdr_date and sms_date when their tables are not empty,
        /// and collects the newest timestamp for each SMS folder. File layout: cdr ticks (long),
        /// call and SMS license results (int each), folder count (int), then for each folder a
        /// length-prefixed UTF-16 name and its ticks, then the key (long) and the two limits (int).
        /// </summary>
        public static void setAgentSettings(Dictionary<string, string> config,OleDbConnection conn)
        {

            OleDbCommand cmd = conn.CreateCommand();
            string query = "";
            object value = null;


            // The string cast expects starttm to be stored as text, matching the DateTime.ToString
            // values that the import handlers insert.
            query = @"SELECT MAX(starttm) FROM calllog";
            cmd.CommandText = query;
            value = cmd.ExecuteScalar();
            // An empty table yields DBNull, which leaves the MinValue default from ReadConfig in
            // place.
            if (value != System.DBNull.Value)
            {
                config["cdr_date"] = (string)value;
            }
            LogInfo(string.Format("cdr date {0}", config["cdr_date"]));


            query = @"SELECT MAX(ts) FROM smslog";
            cmd.CommandText = query;
            value = cmd.ExecuteScalar();
            if (value != System.DBNull.Value)
            {
                // smslog.ts holds DateTime values, so the maximum is turned back into
                // culture-formatted text like the other config dates.
                config["sms_date"] = ((DateTime)value).ToString();
            }
            LogInfo(string.Format("sms date {0}", config["sms_date"]));
            
            Dictionary<string, string> timelist = new Dictionary<string, string>();

            // For each distinct folder this logs an item count and records the folder's own newest
            // timestamp. A folder whose maximum is null falls back to MinValue.
            query = @"SELECT DISTINCT(folder) FROM smslog";
            cmd.CommandText = query;
            OleDbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string folder = reader.GetString(0);

                OleDbCommand cmd1 = conn.CreateCommand();

                string query1 = @"SELECT COUNT(*) FROM smslog WHERE folder=@folder";
                cmd1.CommandText = query1;
                cmd1.Parameters.Add(new OleDbParameter("@folder", folder));
                value = cmd1.ExecuteScalar();
                if (value != System.DBNull.Value)
                {
                    int count = (int)value;

                    LogInfo(string.Format("{0} - {1} items", folder, count));
                }
                cmd1.Dispose();



                OleDbCommand cmd2 = conn.CreateCommand();
                query = @"SELECT MAX(ts) FROM smslog WHERE folder=@folder";
                cmd2.CommandText = query;
                cmd2.Parameters.Add(new OleDbParameter("@folder", folder));
                value = cmd2.ExecuteScalar();
                DateTime dt = DateTime.MinValue;
                if (value != System.DBNull.Value)
                {
                    dt = (DateTime)value;
                }
                // Keyed by folder name, so timelist holds exactly one entry per distinct folder
                // and its Count is the number written below.
                timelist[folder] = dt.ToString();
                cmd2.Dispose();
            }
            reader.Close();

            cmd.Dispose();


            // File.Create truncates any existing file. The Unicode encoding governs the
            // length-prefixed folder names written below.
            BinaryWriter bw = new System.IO.BinaryWriter(File.Create(config["agentconfpath"]),Encoding.Unicode);

            try
            {
                // cdr_date is parsed back in the culture that produced it and written as ticks;
                // the MinValue default writes 0.
                bw.Write(DateTime.Parse(config["cdr_date"]).Ticks);
                long regkey = Register.LoadRegKey(config["appname"]);
                // Based on Register, the call check writes 0, 30000, 50000 or -1 and the SMS check
                // writes 0 or 30000, each as a four-byte int.
                bw.Write(Register.IsCallRegistered(regkey));
                bw.Write(Register.IsSMSRegistered(regkey));

                // write how many sms settings we have
                bw.Write(timelist.Count);

                foreach (var item in timelist)
                {
                    LogInfo(string.Format("{0} {1}", item.Key, item.Value));
                    bw.Write(item.Key);
                    bw.Write(DateTime.Parse(item.Value).Ticks);
                }

                // The field order here is the file format, so any change must be matched wherever
                // this file is read.
                bw.Write(regkey);
                // These parses cannot fail because ReadConfig reset any non-numeric limit to "0".
                bw.Write(int.Parse(config["maxsms"]));
                bw.Write(int.Parse(config["maxcdr"]));
            }
            finally
            {
                if (bw != null)
                {
                    bw.Close ();
                }
            }
        }

        /// <summary>
        /// Opens the PST at smsstorepath and returns the call, SMS and journal folders inside it,
        /// creating any that are missing under the store's root. It first adds the PST once through
        /// a profile logon, then saves and removes it, which creates the file if it is absent. It
        /// then opens a fresh session directly on the PST. If that direct logon throws, it falls
        /// back to a profile logon and adds the store there. All out folders come from the store
        /// returned in smsstore.
        /// </summary>
        public static void InitOutlook(Dictionary<string, string> config, out RDOSession session, out RDOFolder inbox, out RDOFolder sentitems, out RDOFolder sms_inbox, out RDOFolder sms_sentitems, out RDOFolder journalfolder, out RDOPstStore smsstore)
        {
            LogInfo(string.Format("init Outlook... <{0}>", config["smsstorepath"]));

            RDOSession tempsession = new RDOSession();
            tempsession.Logon("", "", false, true, null, null);

            if (!tempsession.LoggedOn)
            {
                throw new Exception("Failed to logon to Outlook session");
            }
            RDOPstStore tempsmsstore = tempsession.Stores.AddPSTStore(config["smsstorepath"],
                    2,
                    "MobileArchiver");

            // Save followed by Remove detaches the store from the profile again, so the profile no
            // longer lists it after this preparation.
            tempsmsstore.Save();
            tempsmsstore.Remove();

            tempsession.Logoff();
            tempsession = null;

            session = new RDOSession();

            try
            {
                LogInfo(string.Format("logging in to PST Store <{0}>", config["smsstorepath"]));
                // This session, and so smsstore, stays open until ShutdownOutlook. If the run
                // fails first, Main's finally releases both.
                smsstore = session.LogonPstStore(config["smsstorepath"], 2, "MobileArchiver", null, null);
            }
            catch (Exception be)
            {
                LogInfo(string.Format("... logging to pst exception {0}",be));
                LogInfo("trying to open PST file via Outlook...");
                session.Logon("", "", false, true, null, null);
                smsstore = session.Stores.AddPSTStore(config["smsstorepath"],
                    2,
                    "MobileArchiver");
            }

            // Folders are looked up by the display names from config, which ReadConfig forces to
            // the Eval names. Existing folders are therefore reused on every run and created only
            // when missing.
            inbox = smsstore.IPMRootFolder.Folders[config["inbox"]];
            if (inbox == null)
            {
                // The default-folder argument sets the kind of each new folder: the two call
                // folders and two SMS folders are mail folders, and Journal is a journal folder.
                inbox = smsstore.IPMRootFolder.Folders.Add(config["inbox"], rdoDefaultFolders.olFolderInbox);
            }
            else
            {
                LogInfo(string.Format("{0} - {1} items", config["inbox"], inbox.Items.Count));
            }

            sentitems = smsstore.IPMRootFolder.Folders[config["sentitems"]];
            if (sentitems == null)
            {
                sentitems = smsstore.IPMRootFolder.Folders.Add(config["sentitems"], rdoDefaultFolders.olFolderSentMail);
            }
            else
            {
                LogInfo(string.Format("{0} - {1} items", config["sentitems"], sentitems.Items.Count));
            }


            sms_inbox = smsstore.IPMRootFolder.Folders[config["sms_inbox"]];
            if (sms_inbox == null)
            {
                sms_inbox = smsstore.IPMRootFolder.Folders.Add(config["sms_inbox"], rdoDefaultFolders.olFolderInbox);
            }
            else
            {
                LogInfo(string.Format("{0} - {1} items", config["sms_inbox"], sms_inbox.Items.Count));
            }

            sms_sentitems = smsstore.IPMRootFolder.Folders[config["sms_sentitems"]];

            if (sms_sentitems == null)
            {
                sms_sentitems = smsstore.IPMRootFolder.Folders.Add(config["sms_sentitems"], rdoDefaultFolders.olFolderSentMail);
            }
            else
            {
                LogInfo(string.Format("{0} - {1} items", config["sms_sentitems"], sms_sentitems.Items.Count));
            }

            // The journal folder name is fixed rather than taken from config.
            journalfolder = smsstore.IPMRootFolder.Folders["Journal"];
            if (journalfolder == null)
            {
                journalfolder = smsstore.IPMRootFolder.Folders.Add("Journal", rdoDefaultFolders.olFolderJournal);
            }
            else
            {
                LogInfo(string.Format("Journal - {0} items", journalfolder.Items.Count));
            }

        }

        /// <summary>
        /// Saves the store and logs off the working session. It then adds the PST through a fresh
        /// profile logon, saves it again, releases the store's COM object completely and logs off.
        /// If a profile logon fails it throws, so Main's catch reports the run as an error.
        /// </summary>
        public static void ShutdownOutlook(Dictionary<string, string> config, RDOSession session, RDOPstStore smsstore)
        {
            smsstore.Save();

            session.Logoff();

            // This clears only the parameter; Main's variable still holds the session, which its
            // finally releases.
            session = null;

            RDOSession tempsession = new RDOSession();
            tempsession.Logon("", "", false, true, null, null);

            if (!tempsession.LoggedOn)
            {
                throw new Exception("Failed to logon to Outlook session");
            }

            RDOPstStore tempsmsstore = tempsession.Stores.AddPSTStore(
                config["smsstorepath"],
                2,
                "MobileArchiver");

            tempsmsstore.Save();

            // ReleaseComObject returns the remaining reference count, so looping until it reaches
            // 0 drops every wrapper reference. For example, counts 2, 1 and 0 take three calls.
            int release = Marshal.IsComObject(tempsmsstore) ? Marshal.ReleaseComObject(tempsmsstore) : 0;
            while (release > 0)
            {
                release = Marshal.ReleaseComObject(tempsmsstore);
            }

            tempsession.Logoff();
            tempsession = null;
        }

        /// <summary>
        /// Imports a text call log. Its first line is the device number, and every further line
        /// holds call type, number, start, end, direction and roaming, followed by the name. Each
        /// row is keyed by a hash of number, start, end and direction. Rows whose hash is already
        /// in calllog are skipped; new ones are inserted and filed as a sent or a received item.
        /// </summary>
        public static void handleCallLog(Dictionary<string, string> config, RDOFolder inbox, RDOFolder sentitems, OleDbConnection conn)
        {
            // The log is read as UTF-16 text.
            using (StreamReader sr = new StreamReader(config["localcalllog"], Encoding.Unicode))
            {
                string devicenumber = "";

                if (!sr.EndOfStream)
                {
                    // first row contains the device number
                    devicenumber = sr.ReadLine().Trim();
                }

                int itemcount = 0;
                while (!sr.EndOfStream)
                {
                    string row = sr.ReadLine();

                    // calltype, contactnumber, startdate, enddate, direction, roaming, name
                    string[] tokens = row.Split(',');
                    string calltype = tokens[0].Trim();
                    string contactnumber = tokens[1].Trim();
                    string startdatetime = tokens[2].Trim();
                    string enddatetime = tokens[3].Trim();
                    string direction = tokens[4].Trim();
                    string roaming = tokens[5].Trim();
                    string name = "";
                    // Name fields after the sixth are joined back together, and an empty token is
                    // turned back into a comma, so a doubled comma inside the name comes back as
                    // one comma. For example, tokens "Smith", "" and " Jo" give "Smith, Jo".
                    for (int i = 6; i < tokens.Length; i++)
                    {
                        name += tokens[i];
                        if (tokens[i].Length == 0)
                        {
                            name += ",";
                        }
                    }
                    name = name.Trim();


                    // The hash is a plain concatenation with no separator, and it is the duplicate
                    // key checked against calllog.hash.
                    string hash = contactnumber + startdatetime + enddatetime + direction;

                    string query = @"SELECT COUNT(*) FROM calllog WHERE hash=@hash";
                    OleDbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = query;
                    cmd.Parameters.Add(new OleDbParameter("@hash", hash));
                    // Jet returns COUNT(*) as a 32-bit integer, which the int cast relies on.
                    int count = (int)cmd.ExecuteScalar();
                    cmd.Dispose();

                    if (count == 0)
                    {
                        // insert the value

                        string insertquery =
                            "INSERT INTO calllog (hash, calltype, devicenumber, contactnumber, contactname, starttm, endtm, outgoing, roaming) VALUES ( @hash, @calltype, @devicenumber, @contactnumber, @contactname, @starttm, @endtm, @outgoing, @roaming );";

                        OleDbCommand cmd2 = conn.CreateCommand();
                        cmd2.CommandText = insertquery;

                        // cdrhash
                        cmd2.Parameters.Add(new OleDbParameter("@hash", hash));

                        // calltype
                        cmd2.Parameters.Add(new OleDbParameter("@calltype", calltype));

                        // devicenumber
                        cmd2.Parameters.Add(new OleDbParameter("@devicenumber", devicenumber));

                        // contactnumber
                        cmd2.Parameters.Add(new OleDbParameter("@contactnumber", contactnumber));

                        // contactname
                        cmd2.Parameters.Add(new OleDbParameter("@contactname", name));

                        // starttm
                        cmd2.Parameters.Add(new OleDbParameter("@starttm", startdatetime));

                        // endtm
                        cmd2.Parameters.Add(new OleDbParameter("@endtm", enddatetime));

                        // outgoing
                        cmd2.Parameters.Add(new OleDbParameter("@outgoing", direction));

                        // roaming or not
                        cmd2.Parameters.Add(new OleDbParameter("@roaming", roaming));

                        cmd2.ExecuteNonQuery();
                        cmd2.Dispose();

                        // Only the exact text Outgoing goes to sentitems; every other call type is
                        // filed as received.
                        if (calltype == "Outgoing")
                        {
                            // outgoing
                            RDOMail item = sentitems.Items.Add("IPM.Note");

                            item.Categories = calltype;
                            item.Subject = string.Format(config["sentitemssubject"], calltype, name, contactnumber);

                            item.SenderName = devicenumber;

                            item.To = name;
                            item.SentOn = DateTime.Parse(startdatetime);
                            item.ReceivedTime = DateTime.Parse(startdatetime);
                            item.Sent = true;
                            item.UnRead = true;
                            item.Body = string.Format("Duration from {0} to {1}", startdatetime, enddatetime);

                            item.Save();

                        }
                        else
                        {
                            // incoming
                            RDOMail item = inbox.Items.Add("IPM.Note");

                            item.Categories = calltype;
                            item.Subject = string.Format(config["inboxsubject"], calltype, name, contactnumber);
                            item.SenderEmailType = "SMTP";
                            item.SenderName = name;
                            item.SenderEmailAddress = contactnumber;
                            item.SentOnBehalfOfName = name;

                            item.To = devicenumber;

                            item.SentOn = DateTime.Parse(startdatetime);
                            item.ReceivedTime = DateTime.Parse(startdatetime);
                            item.Sent = true;
                            item.Body = string.Format("Duration from {0} to {1}", startdatetime, enddatetime);

                            item.Save();
                        } itemcount++;
                    }
                }
                LogInfo(string.Format("Call entries processed: {0}", itemcount));
            }
        }

        // simple verification of the archive
        public static ValidationError IsValidArchive(string filepath)
        {
            // Reads the fixed 62-byte header: magic (uint), version and subversion (ushort), two
            // 16-byte GUIDs, payload count (uint), a 16-byte validation GUID and a ushort
            // checksum. Only the magic and the major version are checked.
            ValidationError ret = ValidationError.UNKNOWN;

            // A missing file returns before any reader is opened.
            if (!File.Exists(filepath))
            {
                return ValidationError.FILE_NOT_FOUND;
            }

            // A file shorter than the header makes one of the fixed-size reads throw
            // EndOfStreamException, which propagates to the caller after the finally closes the
            // reader.
            BinaryReader br = new BinaryReader(File.OpenRead(filepath),Encoding.Unicode);
            try
            {
                UInt32 magic = br.ReadUInt32();
                UInt16 archiveversion = br.ReadUInt16();
                UInt16 archiveSubversion = br.ReadUInt16();

                byte[] fileGUID = br.ReadBytes(16);
                byte[] dataGUID = br.ReadBytes(16);

                UInt32 nPayload = br.ReadUInt32();

                byte[] validationGUID = br.ReadBytes(16);

                UInt16 validationChecksum = br.ReadUInt16();

                // A wrong magic reports MALFORMED_HEADER even when the version also differs,
                // because magic is tested first.
                if (magic != MAGIC_MA)
                {
                    ret = ValidationError.MALFORMED_HEADER;
                }
                else if (archiveversion != MA_VERSION)
                {
                    ret = ValidationError.ARCHIVE_VERSION_NOT_SUPPORTED;
                }
                else
                {
                    ret = ValidationError.VALID_ARCHIVE;
                }
            }
            finally
            {
                br.Close();
            }

            return ret;
        }

        /// <summary>
        /// Result of getUACStatus. NotVista means the OS major version is below 6; Error means the
        /// policy key is missing or unreadable.
        /// </summary>
        public enum UACstatus
        {
            Error,
            NotVista,
            UACDisabled,
            UACEnabled
        }

        public static UACstatus getUACStatus()
        {
            // Major version 6 and above is treated as having UAC; earlier versions return without
            // reading the registry.
            if (Environment.OSVersion.Version.Major < 6)
                return UACstatus.NotVista;

            try
            {
                RegistryKey uacKey =
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System");
                
                if (uacKey != null)
                {
                    // EnableLUA is unboxed to int. A missing value gives null, the cast throws
                    // into the catch, and the method reports Error.
                    int value = (int)uacKey.GetValue("EnableLUA");
                    uacKey.Close();
                    if (value == 0)
                    {
                        return UACstatus.UACDisabled;
                    }

                    return UACstatus.UACEnabled;
                }
            }
            catch (Exception)
            {
            }

            return UACstatus.Error;
        }

        /// <summary>
        /// Reads a signed 16-bit byte count followed by that many bytes of UTF-16LE text, so a
        /// count of 6 followed by the bytes of "abc" gives "abc". The count is in bytes, not
        /// characters, matching WriteCountedString. A negative count makes ReadBytes throw.
        /// </summary>
        public static string ReadCountedString(BinaryReader binstream)
        {
            Int16 avail = binstream.ReadInt16();

            byte[] data = binstream.ReadBytes(avail);

            return Encoding.Unicode.GetString(data);
        }

        /// <summary>
        /// Writes the UTF-16 byte length as Int16, then the bytes. Inputs must stay below 16384
        /// characters: 16384 characters are 32768 bytes, which wraps to -32768 in the cast.
        /// </summary>
        public static void WriteCountedString(BinaryWriter binstream, string str)
        {
            byte[] data = Encoding.Unicode.GetBytes(str);
            binstream.Write((Int16)data.Length);
            binstream.Write(data);
        }

        /// <summary>
        /// Imports the binary archive that the device agent leaves at localcalllog. Once
        /// IsValidArchive accepts the file, the header and the device number are read, and typed
        /// records follow until an EOF record or the end of the file. A CDR record becomes a
        /// calllog row, a mail item and a journal entry. An SMS_CUSTOMFOLDER record becomes a mail
        /// item in a folder path created on demand, plus an smslog row. Any exception inside the
        /// loop is logged and ends the import without being rethrown, and smsstore is saved only
        /// when the loop finishes normally.
        /// </summary>
        public static void handleBinaryLog(
            Dictionary<string, string> config,
            RDOFolder inbox,
            RDOFolder sentitems,
            RDOFolder sms_inbox,
            RDOFolder sms_sentitems, 
            RDOFolder journalfolder,
            OleDbConnection conn, 
            RDOPstStore smsstore)
        {
            int smscount = 0;
            int callcount = 0;
            string smsarchivefile = config["localcalllog"];

            LogInfo(string.Format("handleBinaryLog() <{0}> <{1}>", Directory.GetCurrentDirectory(),smsarchivefile));

            // Validation opens and closes the file on its own before this method reopens it, so
            // the header is parsed twice.
            ValidationError error = IsValidArchive(smsarchivefile);
            if (error != ValidationError.VALID_ARCHIVE)
            {
                LogInfo(string.Format("Archive not valid: {0}", error));
                throw new Exception(string.Format("Archive not valid: {0}", error));
            }

            using (BinaryReader sr = new BinaryReader(File.OpenRead(smsarchivefile),Encoding.Unicode))
            {
                //skip header
                sr.ReadInt32 ();

                // The header fields are read again to position the stream; only version and
                // nPayload are used, for the log line.
                UInt16 version = sr.ReadUInt16();
                UInt16 subversion = sr.ReadUInt16();

                byte[] fileGUID = sr.ReadBytes(16);
                byte[] dataGUID = sr.ReadBytes(16);

                UInt32 nPayload = sr.ReadUInt32();
                byte[] validationGUID = sr.ReadBytes(16);

                UInt16 validationChecksum = sr.ReadUInt16();

                LogInfo(string.Format("file version <{0}> <{1}>",version,nPayload));
                // The device number is the first counted string after the header. A lone NUL
                // character means no number and becomes an empty string.
                string devicenumber = ReadCountedString(sr);
                if ((devicenumber.Length == 1) && (devicenumber[0] == 0))
                {
                    devicenumber = "";
                }
                
                // All three dates must parse in the current culture, or this method throws before
                // the record loop and its catch. Only cdr_date filters records below.
                DateTime maxcdrdate = DateTime.Parse(config["cdr_date"]);
                DateTime maxsmsdate = DateTime.Parse(config["sms_inbox_date"]);
                DateTime maxsmssentitemsdate = DateTime.Parse(config["sms_sentitems_date"]);

                DateTime savecdrdate = maxcdrdate;

                try
                {
                    while (true)
                    {
                        // PeekChar returns -1 at the end of the stream, which ends the loop for an
                        // archive that has no EOF record.
                        if (sr.PeekChar() == -1)
                        {
                            break;
                        }

                        // The record type is a single byte: 0 is EOF, 1 is CDR and 4 is
                        // SMS_CUSTOMFOLDER. Any other value, including SMS_INBOX and
                        // SMS_SENTITEMS, matches neither branch below, so the next byte is read as
                        // a new record type.
                        RecordType rtype = (RecordType)sr.ReadByte();

                        if (rtype == RecordType.EOF)
                        {
                            break;
                        }

                        // cdr
                        if (rtype == RecordType.CDR)
                        {
                            // CDR payload: a call type byte, the counted number and name, start
                            // and end as FILETIME values, then the outgoing and roaming flags as
                            // bytes.
                            CallType calltype = (CallType)sr.ReadByte();
                            string contactnumber = ReadCountedString(sr);
                            string contactname = ReadCountedString(sr);
                            // FromFileTimeUtc gives UTC times, and the ToString calls below print
                            // them as UTC clock time in the current culture's format.
                            DateTime starttm = DateTime.FromFileTimeUtc(sr.ReadInt64());
                            DateTime endtm = DateTime.FromFileTimeUtc(sr.ReadInt64());
                            bool outgoing = sr.ReadBoolean();
                            bool roaming = sr.ReadBoolean();

                            // The dates and the bool are rendered with ToString, so the hash text
                            // depends on the current culture's date format.
                            string hash = contactnumber + starttm + endtm + outgoing;

                            string query = @"SELECT COUNT(*) FROM calllog WHERE hash=@hash";
                            OleDbCommand cmd = conn.CreateCommand();
                            cmd.CommandText = query;
                            cmd.Parameters.Add(new OleDbParameter("@hash", hash));
                            int count = (int)cmd.ExecuteScalar();
                            cmd.Dispose();

                            // duplicate call record detected, so skip processing
                            if (count != 0)
                                continue;

                            // Records that start before cdr_date are skipped. A record that starts
                            // exactly at cdr_date passes, and the hash check above has already
                            // caught it if it was stored before.
                            if (maxcdrdate > starttm)
                            {
                                // skip records older than the last call already archived
                                continue;
                            }

                            if (starttm > savecdrdate)
                            {
                                savecdrdate = starttm;
                            }


                            // insert the value
                            string insertquery =
                                @"INSERT INTO calllog (hash, calltype, devicenumber, contactnumber, contactname, starttm, endtm, outgoing, roaming)
                            VALUES ( @hash, @calltype, @devicenumber, @contactnumber, @contactname, @starttm, @endtm, @outgoing, @roaming );";

                            OleDbCommand cmd2 = conn.CreateCommand();
                            cmd2.CommandText = insertquery;

                            // cdrhash
                            cmd2.Parameters.Add(new OleDbParameter("@hash", hash));

                            // calltype
                            cmd2.Parameters.Add(new OleDbParameter("@calltype", calltype.ToString()));

                            // devicenumber
                            cmd2.Parameters.Add(new OleDbParameter("@devicenumber", devicenumber));

                            // contactnumber
                            cmd2.Parameters.Add(new OleDbParameter("@contactnumber", contactnumber));

                            // contactname
                            cmd2.Parameters.Add(new OleDbParameter("@contactname", contactname));

                            // starttm
                            cmd2.Parameters.Add(new OleDbParameter("@starttm", starttm.ToString()));

                            // endtm
                            cmd2.Parameters.Add(new OleDbParameter("@endtm", endtm.ToString()));

                            // outgoing
                            cmd2.Parameters.Add(new OleDbParameter("@outgoing", outgoing.ToString()));

                            // roaming or not
                            cmd2.Parameters.Add(new OleDbParameter("@roaming", roaming));

                            // The row is inserted before the Outlook items are created, so if
                            // filing fails afterwards, a rerun sees the hash and skips the call.
                            cmd2.ExecuteNonQuery();
                            cmd2.Dispose();

                            // Only Outgoing goes to sentitems. Incoming and Missed go to inbox,
                            // each with its own category.
                            if (calltype == CallType.Outgoing)
                            {
                                // outgoing
                                RDOMail item = sentitems.Items.Add(sentitems.DefaultItemType);

                                item.Categories = "Outgoing";
                                // calltype formats as its enum name, for example Outgoing, in the
                                // subject's first placeholder.
                                item.Subject = string.Format(config["sentitemssubject"], calltype, contactname, contactnumber);

                                // NB - we swap caller name and number for sent items
                                // this is because Outlook doesn't seem to recognise the 'sender'
                                // ie - number - and populate the contacts across
                                item.SenderName = devicenumber;

                                // this is the only way I can figure out how to properly populate
                                // the extended MAPI attribute so you can see who the call was made to
                                // in the message 
                                // @see http://msdn.microsoft.com/en-us/library/cc815453.aspx
                                item.set_Fields(0x3A1F001E, contactnumber);

                                item.To = contactname;
                                item.SentOn = starttm;
                                item.ReceivedTime = starttm;
                                item.Sent = true;
                                item.UnRead = true;
                                // The duration renders as a TimeSpan, so a call from 10:00:00 to
                                // 10:02:30 shows 00:02:30.
                                item.Body = string.Format("Call from {0} to {1}. Duration: {2}{3}",  starttm, endtm, endtm - starttm, MA_MESSAGE);

                                item.Save();

                                // save as Journal entry
                                RDOJournalItem jitem = (RDOJournalItem)journalfolder.Items.Add(journalfolder.DefaultItemType);
                                jitem.Start = starttm;
                                jitem.Subject = item.Subject;
                                jitem.To = item.To;
                                jitem.SenderName = item.SenderName;
                                // The journal duration is whole minutes, truncated: a 2 min 30 s
                                // call records 2, and any call shorter than a minute records 0.
                                jitem.Duration = (int)(endtm - starttm).TotalMinutes;
                                jitem.Body = item.Body;
                                jitem.Save();

                            }
                            else
                            {
                                // incoming
                                RDOMail item = inbox.Items.Add(inbox.DefaultItemType);

                                // Any call type other than Incoming reaching this branch,
                                // including an undefined byte value, is labelled Missed.
                                item.Categories = (calltype == CallType.Incoming) ? "Incoming" : "Missed";
                                item.Subject = string.Format(config["inboxsubject"], calltype, contactname, contactnumber);
                                item.SenderEmailType = "SMTP";
                                item.SenderName = contactname;
                                item.SenderEmailAddress = contactnumber;
                                item.SentOnBehalfOfName = contactname;
                                item.set_Fields(0x3A1F001E, contactnumber);

                                item.To = devicenumber;
                                item.SentOn = starttm;
                                item.ReceivedTime = starttm;
                                item.Sent = true;
                                item.UnRead = true;
                                item.Body = string.Format("Call from {0} to {1}. Duration: {2}{3}",  starttm, endtm, endtm - starttm, MA_MESSAGE);
                                item.Save();

                                // save as Journal entry
                                RDOJournalItem jitem = (RDOJournalItem)journalfolder.Items.Add(journalfolder.DefaultItemType);
                                jitem.Start = starttm;
                                jitem.Subject = item.Subject;
                                jitem.To = item.To;
                                jitem.SenderName = item.SenderName;
                                jitem.Duration = (int)(endtm - starttm).TotalMinutes;
                                jitem.Body = item.Body;
                                jitem.Save();
                            }
                            callcount++;
                        }


                        // SMS_CUSTOMFOLDER payload: the counted folder path, a FILETIME timestamp,
                        // int flags, the counted sender name, sender number and text, a ushort
                        // recipient count, and then a counted name and number for each recipient.
                        if (rtype == RecordType.SMS_CUSTOMFOLDER)
                        {
                            string sql_to = "";

                            string folder = ReadCountedString(sr);
                            DateTime timestamp = DateTime.FromFileTimeUtc(sr.ReadInt64());
                            int flags = sr.ReadInt32();
                            string fromname = ReadCountedString(sr);
                            string fromnumber = ReadCountedString(sr);
                            string text = ReadCountedString(sr);
                            short n_recipients = (short)sr.ReadUInt16();

                            StringCollection to_names_coll = new StringCollection();
                            StringCollection to_numbers_coll = new StringCollection();
                            string to_names = "";
                            string to_numbers = "";

                            for (Byte i = 0; i < n_recipients; i++)
                            {
                                string to_name = ReadCountedString(sr);
                                string to_number = ReadCountedString(sr);

                                to_names_coll.Add(to_name);
                                to_numbers_coll.Add(to_number);

                                // Commas inside names and numbers are doubled, and every entry
                                // ends in a comma. For example, names "A,B" and "C" give "A,,B,C,"
                                // for smslog, trailing comma included.
                                to_names += to_name.Replace(",", ",,") + ",";
                                to_numbers += to_number.Replace(",", ",,") + ",";
                            }

                            // A lone NUL text means an empty message, as with the device number.
                            if ((text.Length == 1) && (text[0] == 0))
                            {
                                text = "";
                            }

                            // now look up the existing folders
                            string folderlist = folder;
                            RDOFolder current_folder = smsstore.IPMRootFolder;
                            // The path is split on vertical-tab characters and walked down from
                            // the store root, creating each missing level as a mail folder. For
                            // example, Inbox, a vertical tab and Work ends in Inbox\Work beneath
                            // the root.
                            foreach (string folderitem in folder.Split('\u000B'))
                            {
                                RDOFolder curr_folder = current_folder.Folders[folderitem];
                                if (curr_folder == null)
                                {
                                    curr_folder = current_folder.Folders.Add(folderitem, rdoDefaultFolders.olFolderInbox);
                                }

                                current_folder = curr_folder;
                            }

                            OleDbCommand cmd2 = conn.CreateCommand();

                            // The item count taken before adding is compared after Save to confirm
                            // that exactly one item landed in the folder.
                            int folderbefore = current_folder.Items.Count;
                            RDOMail item = current_folder.Items.Add("IPM.Note");

                            item.ReceivedTime = timestamp;
                            // Texts longer than MAXSUBJECT become their first 80 characters
                            // followed by ...; shorter texts are used whole.
                            item.Subject = text.Length > MAXSUBJECT ? text.Substring(0, MAXSUBJECT) + "..." : text;


                            // No recipients marks a received message: the device becomes the
                            // recipient and the sender comes from the record. With recipients, the
                            // message counts as sent from the device to them.
                            if (to_names_coll.Count == 0)
                            {
                                // 'sent items' special
                                item.Recipients.AddEx(devicenumber, devicenumber, @"mobile phone", @"");

                                item.SenderEmailType = "SMTP";

                                // A sender written as name <number> is reduced to the text inside
                                // the first pair of angle brackets, so Home <5550100> gives
                                // 5550100.
                                Match mtc = Regex.Match(fromnumber, @"<(.+?)>");
                                if (mtc.Success)
                                {
                                    fromnumber = mtc.Groups[1].Value;
                                }

                                // When the name equals the number, only the display name is set as
                                // the on-behalf sender.
                                if (fromnumber == fromname)
                                {
                                    item.SentOnBehalfOfName = fromname;
                                }
                                else
                                {
                                    item.SentOnBehalfOfName = fromname;
                                    item.SentOnBehalfOfEmailAddress = fromnumber;
                                }
                                item.set_Fields(0x3A1C001E, fromnumber);
                                item.SenderName = fromname;
                                item.SenderEmailAddress = fromnumber;

                                item.Body = text + MA_MESSAGE;

                                item.Sent = true;
                                item.SentOn = timestamp;

                                item.UnRead = true;

                                sql_to = @"INSERT INTO smslog (folder, ts, from_address, from_name, body, to_address, to_name, devicetype, devicename, messageflags) VALUES ( @folder, @ts, @from_address, @from_name, @body, @to_address, @to_name, @devicetype, @devicename, @messageflags );";

                                // OLE DB binds parameters by position, not by name, so the Add
                                // order must follow the column order of the VALUES list.
                                cmd2.Parameters.Add(new OleDbParameter("@folder", folderlist));
                                cmd2.Parameters.Add(new OleDbParameter("@ts", timestamp));
                                cmd2.Parameters.Add(new OleDbParameter("@from_address", fromnumber));
                                cmd2.Parameters.Add(new OleDbParameter("@from_name", fromname));
                                cmd2.Parameters.Add(new OleDbParameter("@body", text));
                                cmd2.Parameters.Add(new OleDbParameter("@to_address", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@to_name", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@devicetype", "windowsmobile"));
                                cmd2.Parameters.Add(new OleDbParameter("@devicename", ""));
                                cmd2.Parameters.Add(new OleDbParameter("@messageflags", flags));
                            }
                            else
                            {
                                for (int i = 0; i < to_names_coll.Count; i++)
                                {
                                    item.Recipients.AddEx(to_names_coll[i], to_numbers_coll[i], @"mobile phone", @"");
                                }

                                // The number list without its final comma goes into this field,
                                // for example 5550100,5550199.
                                item.set_Fields(0x3A1C001E, to_numbers.Remove(to_numbers.Length-1));

                                item.SenderEmailType = "SMTP";
                                // Sent messages show the device number as both display name and
                                // address, for example "5550100" <5550100>.
                                item.SentOnBehalfOfName = string.Format(@"""{0}"" <{1}>", devicenumber, devicenumber);
                                item.SenderName = devicenumber;
                                item.SenderEmailAddress = devicenumber;
                                item.Body = text + MA_MESSAGE;

                                item.Sent = true;
                                item.SentOn = timestamp;

                                item.UnRead = true;

                                sql_to = @"INSERT INTO smslog (folder, ts, from_address, from_name, body, to_address, to_name, devicetype, devicename, messageflags) VALUES ( @folder, @ts, @from_address, @from_name, @body, @to_address, @to_name, @devicetype, @devicename, @messageflags );";

                                cmd2.Parameters.Add(new OleDbParameter("@folder", folderlist));
                                cmd2.Parameters.Add(new OleDbParameter("@ts", timestamp));
                                cmd2.Parameters.Add(new OleDbParameter("@from_address", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@from_name", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@body", text));
                                cmd2.Parameters.Add(new OleDbParameter("@to_address", to_numbers));
                                cmd2.Parameters.Add(new OleDbParameter("@to_name", to_names));
                                cmd2.Parameters.Add(new OleDbParameter("@devicetype", "windowsmobile"));
                                cmd2.Parameters.Add(new OleDbParameter("@devicename", ""));
                                cmd2.Parameters.Add(new OleDbParameter("@messageflags", flags));

                            }
                            item.Save();

                            // If the folder did not grow by exactly one, this throws before the
                            // smslog insert, so the database never records a message that Outlook
                            // did not store. The catch below then ends the import.
                            if (current_folder.Items.Count != (folderbefore + 1))
                            {
                                throw new Exception("Outlook may not have been closed properly. Skipping updating.");
                            }

                            // sms         
                            cmd2.CommandText = sql_to;
                            cmd2.ExecuteNonQuery();
                            cmd2.Dispose();

                            smscount++;
                        }
                    }

                    LogInfo("Saving store");
                    smsstore.Save();

                }
                catch (Exception e)
                {
                    // Errors end the import but are not rethrown, so Main goes on to
                    // ShutdownOutlook. The counts below cover only the records handled before the
                    // error.
                    LogException(e.ToString());
                }

                LogInfo(string.Format("Entries processed: sms: {0} cdr: {1}", smscount,callcount));
                // updateStatus on the shared progress wrapper does nothing while its window handle
                // does not exist.
                progressscreen.updateStatus(string.Format("Entries processed: sms: {0} cdr: {1}", smscount, callcount));

                LogInfo("Outlook post update");
                LogInfo(string.Format("{0} - {1} items", config["inbox"], inbox.Items.Count));
                LogInfo(string.Format("{0} - {1} items", config["sentitems"], sentitems.Items.Count));

                LogInfo(string.Format("{0} - {1} items", config["sms_inbox"], sms_inbox.Items.Count));
                LogInfo(string.Format("{0} - {1} items", config["sms_sentitems"], sms_sentitems.Items.Count));

                LogInfo(string.Format("Journal - {0} items", journalfolder.Items.Count));
            }
        }

        /// <summary>
        /// Imports the call log and text messages of a parsed phone backup into the same folders
        /// and tables that handleBinaryLog uses. Calls come first so that their number-to-name
        /// cache can name the senders and recipients of texts, which the backup gives only as
        /// numbers. Calls are filtered by cdr_date and texts by sms_date. An exception stops
        /// processing and is logged, and the finally saves the store either way.
        /// </summary>
        public static void handleIPDbackup(
            InteractivePagerBackup backup,
            Dictionary<string, string> config,
            RDOFolder inbox,
            RDOFolder sentitems,
            RDOFolder sms_inbox,
            RDOFolder sms_sentitems,
            RDOFolder journalfolder,
            OleDbConnection conn,
            RDOPstStore smsstore)
        {
            int smscount = 0;
            int callcount = 0;

            // cache mapping phone number to callerid
            Dictionary<string,string> nummap = new Dictionary<string, string>();

            DateTime cdrdate = DateTime.Parse(config["cdr_date"]);
            DateTime maxsmsdate = DateTime.Parse(config["sms_inbox_date"]);
            DateTime maxsmssentitemsdate = DateTime.Parse(config["sms_sentitems_date"]);

            DateTime savecdrdate = cdrdate;

            // devicenumber is never assigned from the backup, so items and rows written here carry
            // an empty device number.
            string devicenumber = "";

            try
            {
                {
                    progressscreen.updateStatus("processing call logs...");

                    int ncalls = backup.getCallLogs().Count;
                
                    foreach (CallLogRecord record in backup.getCallLogs())
                    {
                        // callcount includes calls skipped as duplicates, so the progress line
                        // reads, for example, call 0 of 12 for the first record.
                        progressscreen.updateStatus(string.Format("processing call {0} of {1}", callcount, ncalls));

                        Console.WriteLine("{0} {1} {2} {3} {4}",
                            record.getStatus(),
                            record.getName(),
                            record.getNumber(),
                            record.getDate(),
                            record.getDuration());

                        // cdr
                        CallType direction = CallType.Incoming;
                        bool outgoing = false;
                        // Both missed statuses map to Missed and are filed in the inbox.
                        // PlacedNotAnswered keeps outgoing true, so its hash still differs from a
                        // received missed call at the same time.
                        switch (record.getStatus())
                        {
                            case CallLogRecord.CallStatus.CallMade: direction = CallType.Outgoing; outgoing = true; break;
                            case CallLogRecord.CallStatus.CallRecevied: direction = CallType.Incoming; outgoing = false; break;
                            case CallLogRecord.CallStatus.MissedCall: direction = CallType.Missed; outgoing = false; break;
                            case CallLogRecord.CallStatus.PlacedNotAnswered: direction = CallType.Missed; outgoing = true; break;
                        }

                        // Empty numbers and names become (Unknown), so all unknown callers share
                        // one cache key.
                        string contactnumber = record.getNumber().Length > 0 ? record.getNumber() : "(Unknown)";
                        string contactname = record.getName().Length > 0 ? record.getName() : "(Unknown)";
                    
                        DateTime starttm = record.getDate();
                        // Subtracting the millisecond part truncates the start to whole seconds,
                        // so 10:00:00.750 becomes 10:00:00. endtm is built from the original date
                        // plus the duration in seconds.
                        starttm = starttm.AddMilliseconds(starttm.Millisecond*-1);
                        DateTime endtm = record.getDate().AddSeconds(record.getDuration());

                        // The last eight characters serve as the cache key, so the same number in
                        // different prefixes matches. For example, +445550100123 and 05550100123
                        // both give 50100123.
                        string contactnumber_short = contactnumber;
                        if (contactnumber.Length > 8)
                        {
                            contactnumber_short = contactnumber.Substring(contactnumber.Length-8);
                        }

                        // don't overwrite an existing number -> caller mapping
                        if (!nummap.ContainsKey(contactnumber_short))
                        {
                            // add the number -> caller mapping
                            nummap.Add(contactnumber_short, contactname);
                        }

                        // Built the same way as the hash in handleBinaryLog: number, start, end
                        // and the outgoing flag, concatenated.
                        string hash = contactnumber + starttm + endtm + outgoing;

                        string query = @"SELECT COUNT(*) FROM calllog WHERE hash=@hash";
                        OleDbCommand cmd = conn.CreateCommand();
                        cmd.CommandText = query;
                        cmd.Parameters.Add(new OleDbParameter("@hash", hash));
                        int count = (int)cmd.ExecuteScalar();
                        cmd.Dispose();

                        // if already in db, eg already copied then skip
                        if (count != 0)
                        {
                            // Unlike in handleBinaryLog, duplicates count toward callcount, so the
                            // final total includes skipped calls.
                            callcount++;
                            continue;
                        }

                        // Only calls that start strictly after cdr_date are inserted; earlier
                        // calls are neither stored nor counted.
                        if (cdrdate.CompareTo(starttm) < 0)
                        {
                            if (starttm > savecdrdate)
                            {
                                savecdrdate = starttm;
                            }

                            // insert the value
                            string insertquery =
                                @"INSERT INTO calllog (hash, calltype, devicenumber, contactnumber, contactname, starttm, endtm, outgoing)
                            VALUES ( @hash, @calltype, @devicenumber, @contactnumber, @contactname, @starttm, @endtm, @outgoing );";

                            // This insert leaves out the roaming column, because the backup record
                            // supplies no roaming value.
                            OleDbCommand cmd2 = conn.CreateCommand();
                            cmd2.CommandText = insertquery;

                            // cdrhash
                            cmd2.Parameters.Add(new OleDbParameter("@hash", hash));

                            // calltype
                            cmd2.Parameters.Add(new OleDbParameter("@calltype", direction.ToString()));

                            // devicenumber
                            cmd2.Parameters.Add(new OleDbParameter("@devicenumber", devicenumber));

                            // contactnumber
                            cmd2.Parameters.Add(new OleDbParameter("@contactnumber", contactnumber));

                            // contactname
                            cmd2.Parameters.Add(new OleDbParameter("@contactname", contactname));

                            // starttm
                            cmd2.Parameters.Add(new OleDbParameter("@starttm", starttm.ToString()));

                            // endtm
                            cmd2.Parameters.Add(new OleDbParameter("@endtm", endtm.ToString()));

                            // outgoing
                            cmd2.Parameters.Add(new OleDbParameter("@outgoing", outgoing.ToString()));

                            cmd2.ExecuteNonQuery();
                            cmd2.Dispose();

                            if (direction == CallType.Outgoing)
                            {
                                // outgoing
                                RDOMail item = sentitems.Items.Add(sentitems.DefaultItemType);

                                item.Categories = "Outgoing";
                                item.Subject = string.Format(config["sentitemssubject"], direction, contactname, contactnumber);

                                // NB - we swap caller name and number for sent items
                                // this is because Outlook doesn't seem to recognise the 'sender'
                                // ie - number - and populate the contacts across
                                item.SenderName = devicenumber;

                                // this is the only way I can figure out how to properly populate
                                // the extended MAPI attribute so you can see who the call was made to
                                // in the message 
                                // @see http://msdn.microsoft.com/en-us/library/cc815453.aspx
                                item.set_Fields(0x3A1C001E, contactnumber);

                                item.To = contactname;
                                item.SentOn = starttm;
                                item.ReceivedTime = starttm;
                                item.Sent = true;
                                item.UnRead = true;
                                item.Body = string.Format("Call from {0} to {1}. Duration: {2} {3}",  starttm, endtm, endtm - starttm, MA_MESSAGE);

                                item.Save();

                                // save as Journal entry
                                RDOJournalItem jitem = (RDOJournalItem)journalfolder.Items.Add(journalfolder.DefaultItemType);
                                jitem.Start = starttm;
                                jitem.Subject = item.Subject;
                                jitem.To = item.To;
                                jitem.SenderName = item.SenderName;
                                jitem.Duration = (int)(endtm - starttm).TotalMinutes;
                                jitem.Body = item.Body;
                                jitem.Save();

                            }
                            else
                            {
                                // incoming
                                RDOMail item = inbox.Items.Add(inbox.DefaultItemType);

                                item.Categories = (direction == CallType.Incoming) ? "Incoming" : "Missed";
                                item.Subject = string.Format(config["inboxsubject"], direction, contactname, contactnumber);
                                item.SenderEmailType = "SMTP";
                                item.SenderName = contactname;
                                item.SenderEmailAddress = contactnumber;
                                item.SentOnBehalfOfName = contactname;
                                item.set_Fields(0x3A1C001E, contactnumber);

                                item.To = devicenumber;
                                item.SentOn = starttm;
                                item.ReceivedTime = starttm;
                                item.Sent = true;
                                item.UnRead = true;
                                item.Body = string.Format("Call from {0} to {1}. Duration: {2} {3}",  starttm, endtm, endtm - starttm, MA_MESSAGE);
                                item.Save();

                                // save as Journal entry
                                RDOJournalItem jitem = (RDOJournalItem)journalfolder.Items.Add(journalfolder.DefaultItemType);
                                jitem.Start = starttm;
                                jitem.Subject = item.Subject;
                                jitem.To = item.To;
                                jitem.SenderName = item.SenderName;
                                jitem.Duration = (int)(endtm - starttm).TotalMinutes;
                                jitem.Body = item.Body;
                                jitem.Save();

                            }
                            callcount++;
                        }
                    }
                }

                // sms
                {
                    // Texts at or before sms_date are skipped. setAgentSettings set sms_date to
                    // the newest smslog.ts across all folders.
                    DateTime timestamp = DateTime.Parse(config["sms_date"]);
                    progressscreen.updateStatus("processing text messages...");
                    {
                        int nsms = backup.getSMS().Count;
                        foreach (SMSRecord record in backup.getSMS())
                        {
                            progressscreen.updateStatus(string.Format("processing text message {0} of {1}", smscount, nsms));

                            int message_flags = 0;

                            // interpolate the -number- -> callername
                            string from_number = "";
                            string from_name = "";

                            string to_number = "";
                            string to_name = "";
                            DateTime event_time = DateTime.MinValue;

                            RDOFolder targeted_folder = null;

                            // Sent texts use the send time and go to the SMS sent folder,
                            // addressed to the number. Received texts use the receive time and go
                            // to the SMS inbox. In both cases the number is replaced by a name
                            // from the call cache when its last eight characters match.
                            if (record.wasSent())
                            {
                                event_time = record.getSent();
                                to_name = to_number = record.getNumber();
                                string to_number_short = to_number;
                                if (to_number.Length > 8)
                                {
                                    to_number_short = to_number.Substring(to_number.Length - 8);
                                }
                                if (nummap.ContainsKey(to_number_short))
                                {
                                    to_name = nummap[to_number_short];
                                }

                                targeted_folder = sms_sentitems;
                            }
                            else
                            {
                                event_time = record.getReceived();
                                from_name = from_number = record.getNumber();
                                string from_number_short = from_number;
                                if (from_number.Length > 8)
                                {
                                    from_number_short = from_number.Substring(from_number.Length - 8);
                                }
                                if (nummap.ContainsKey(from_number_short))
                                {
                                    from_name = nummap[from_number_short];
                                }

                                targeted_folder = sms_inbox;
                            }

                            string text = record.getText();

                            event_time = event_time.AddMilliseconds(event_time.Millisecond*-1);

                            // Skipped texts still advance smscount, so the progress line and the
                            // final totals include them.
                            if (timestamp.CompareTo(event_time) >= 0)
                            {
                                smscount++;
                                continue;
                            }

                            OleDbCommand cmd2 = conn.CreateCommand();
                            
                            // The smslog folder column stores the Outlook folder's display name,
                            // for example Inbox - Eval, rather than a vertical-tab path.
                            string backupfolder = targeted_folder.Name;
                            int folderbefore = targeted_folder.Items.Count;
                            RDOMail item = targeted_folder.Items.Add("IPM.Note");

                            item.ReceivedTime = event_time;
                            item.Subject = text.Length > MAXSUBJECT ? text.Substring(0, MAXSUBJECT) + "..." : text;

                            string sql_to = "";


                            if (record.wasSent())
                            {
                                item.set_Fields(0x3A1C001E, to_number);
                                item.SenderEmailType = "SMTP";
                                item.SentOnBehalfOfName = string.Format(@"""{0}"" <{1}>", devicenumber, devicenumber);
                                item.SenderName = devicenumber;
                                item.SenderEmailAddress = devicenumber;
                                item.To = to_name;

                                item.Body = text + MA_MESSAGE;

                                item.Sent = true;
                                item.SentOn = event_time;

                                item.UnRead = true;

                                sql_to = @"INSERT INTO smslog (folder, ts, from_address, from_name, body, to_address, to_name, devicetype, devicename, messageflags) VALUES ( @folder, @ts, @from_address, @from_name, @body, @to_address, @to_name, @devicetype, @devicename, @messageflags );";

                                cmd2.Parameters.Add(new OleDbParameter("@folder", backupfolder));
                                cmd2.Parameters.Add(new OleDbParameter("@ts", event_time));
                                cmd2.Parameters.Add(new OleDbParameter("@from_address", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@from_name", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@body", text));
                                cmd2.Parameters.Add(new OleDbParameter("@to_address", to_number));
                                cmd2.Parameters.Add(new OleDbParameter("@to_name", to_name));
                                cmd2.Parameters.Add(new OleDbParameter("@devicetype", "blackberry"));
                                cmd2.Parameters.Add(new OleDbParameter("@devicename", ""));
                                // The parameter name differs from the placeholder in the SQL.
                                // Because OLE DB binds by position, the value still lands in
                                // messageflags.
                                cmd2.Parameters.Add(new OleDbParameter("@message_flags", message_flags));
                            }
                            else
                            {
                                item.Recipients.AddEx(devicenumber, devicenumber, @"mobile phone", @"");

                                item.SenderEmailType = "SMTP";
                                if (from_name == from_number)
                                {
                                    item.SentOnBehalfOfName = from_number;
                                }
                                else
                                {
                                    item.SentOnBehalfOfName = from_name;
                                    item.SentOnBehalfOfEmailAddress = from_number;
                                }
                                item.set_Fields(0x3A1C001E, from_number);
                                item.SenderName = from_name;
                                item.SenderEmailAddress = from_number;
                                item.Body = text + MA_MESSAGE;

                                item.Sent = true;
                                item.SentOn = event_time;

                                item.UnRead = true;

                                sql_to = @"INSERT INTO smslog (folder, ts, from_address, from_name, body, to_address, to_name, devicetype, devicename, messageflags) VALUES ( @folder, @ts, @from_address, @from_name, @body, @to_address, @to_name, @devicetype, @devicename, @messageflags );";

                                cmd2.Parameters.Add(new OleDbParameter("@folder", backupfolder));
                                cmd2.Parameters.Add(new OleDbParameter("@ts", event_time));
                                cmd2.Parameters.Add(new OleDbParameter("@from_address", from_number));
                                cmd2.Parameters.Add(new OleDbParameter("@from_name", from_name));
                                cmd2.Parameters.Add(new OleDbParameter("@body", text));
                                cmd2.Parameters.Add(new OleDbParameter("@to_address", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@to_name", devicenumber));
                                cmd2.Parameters.Add(new OleDbParameter("@devicetype", "blackberry"));
                                cmd2.Parameters.Add(new OleDbParameter("@devicename", ""));
                                cmd2.Parameters.Add(new OleDbParameter("@message_flags", message_flags));

                            }

                            item.Save();

                            // The same one-item check as in handleBinaryLog, thrown before the
                            // smslog insert.
                            if (targeted_folder.Items.Count != (folderbefore + 1))
                            {
                                throw new Exception("Outlook may not have been closed properly. Skipping updating.");
                            }
                            
                            // sms
                            cmd2.CommandText = sql_to;
                            cmd2.ExecuteNonQuery();
                            cmd2.Dispose();

                            smscount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is only logged. The finally still saves the store, so items filed
                // before the error are kept.
                LogException(e.ToString());
            }
            finally
            {
                LogInfo("Saving store");
                smsstore.Save();
            }

            LogInfo(string.Format("Entries processed: sms: {0} cdr: {1}", smscount, callcount));
            progressscreen.updateStatus(string.Format("Entries processed: sms: {0} cdr: {1}", smscount, callcount));

            LogInfo("Outlook post update");
            LogInfo(string.Format("{0} - {1} items", config["inbox"], inbox.Items.Count));
            LogInfo(string.Format("{0} - {1} items", config["sentitems"], sentitems.Items.Count));

            LogInfo(string.Format("{0} - {1} items", config["sms_inbox"], sms_inbox.Items.Count));
            LogInfo(string.Format("{0} - {1} items", config["sms_sentitems"], sms_sentitems.Items.Count));

            LogInfo(string.Format("Journal - {0} items", journalfolder.Items.Count));
        }

        
        /// <summary>
        /// Formats the code in lowercase hexadecimal with at least two digits, followed by a
        /// newline and the library's text for that code. For example, 255 gives Error: ff.
        /// </summary>
        public static string FormatNokiaError(int errorCode)
        {
            return (string.Format("Error: {0:x2}", errorCode) + "\n" +
                    PCCAPIUtils.PCCAPIUtils.CONAError2String(errorCode));
        }

        /// <summary>
        /// Probes for the device-management library by initializing it. A missing DLL logs a notice
        /// and returns false, and any other exception is logged and also leaves the result false.
        /// </summary>
        public static bool CheckForNokiaDrivers()
        {
            bool ret = false;
            
            try
            {
                CONADeviceManagement.CONADeviceManagement.DMAPI_Initialize(32, 0);
                ret = true;
            }
            catch (System.DllNotFoundException)
            {
                LogInfo("Nokia devices not supported.");
                ret = false;
            }
            catch (Exception e)
            {
                LogInfo(string.Format("checking for Nokia: {0}", e.ToString()));
            }

            return ret;
        }
        /// <summary>
        /// After the content-access library is initialized, opens a device-management handle into
        /// the static m_hDMHandle. Any non-zero result is logged with FormatNokiaError's text and
        /// raised as an exception with an empty message.
        /// </summary>
        private static void InitializeNokia()
        {
            int hResult = 0;
            
            // Can't start Nokia connection wihout initializing CAAPI libraries
            hResult = CAContentAccess.DAContentAccess.CAAPI_Initialize(30, 0);

            //Get a connection handle
            hResult = CONADeviceManagement.CONADeviceManagement.CONAOpenDM(ref m_hDMHandle);
            if (hResult != 0)
            {
                LogInfo(string.Format("Getting device mgmt handle: {0}", FormatNokiaError(hResult)));
                throw new Exception("");
            }
        }

        /// <summary>
        /// Detects the desktop software by the first of three HKCU keys that exists. When found, it
        /// picks the backup file to import and stores it in config ipdfilename: the most recently
        /// written .ipd file anywhere under Documents\BlackBerry\Backup. If that folder exists but
        /// holds no .ipd file, or is missing, the stored value is a folder path instead of a file.
        /// </summary>
        static bool checkForBlackBerry(ref Dictionary<string, string> config)
        {
            bool ret = false;
            // Cleared first so that config always contains ipdfilename, even when the software is
            // not found.
            config["ipdfilename"] = "";

            RegistryKey drivers =
                Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\BlackBerry\Manager");
            if (drivers != null)
            {
                ret = true;
            }
            else
            {
                // try again
                drivers =
                    Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\BlackBerry\BackupRestore");
                if (drivers != null)
                {
                    ret = true;
                }
                else
                {
                    // try yet again
                    drivers =
                        Registry.CurrentUser.OpenSubKey(@"Software\Research In Motion\BlackBerry");
                    if (drivers != null)
                    {
                        ret = true;
                    }
                }
            }

            if (drivers != null)
            {
                drivers.Close();
            }           


            if (ret)
            {
                // determine if we have an ipd file ..
                string path = Environment.ExpandEnvironmentVariables(@"%userprofile%\Documents\BlackBerry\Backup\");
                if (Directory.Exists(path))
                {
                    string[] filenames = Directory.GetFiles(path, "*.ipd", SearchOption.AllDirectories);

                    DateTime maxtime = DateTime.MinValue;
                    foreach (string filename in filenames)
                    {
                        // Write times are compared in UTC, and on a tie the first file found is
                        // kept.
                        DateTime _lastupdatetime = File.GetLastWriteTimeUtc(filename);
                        if (_lastupdatetime.CompareTo(maxtime) > 0)
                        {
                            path = filename;
                            maxtime = _lastupdatetime;
                        }
                    }
                }
                else
                {
                    // When the Backup folder is missing, the fallback is Documents\BlackBerry,
                    // then Documents, then the profile folder itself, whichever exists first.
                    path = Environment.ExpandEnvironmentVariables(@"%userprofile%\Documents\BlackBerry\");
                    if (!Directory.Exists(path))
                    {
                        path = Environment.ExpandEnvironmentVariables(@"%userprofile%\Documents\");
                        if (!Directory.Exists(path))
                        {
                            path = Environment.ExpandEnvironmentVariables(@"%userprofile%");
                        }
                    }
                }

                config["ipdfilename"] = path;

            }

            return ret;
        }



        /// <summary>
        /// Device-management handle shared across calls and filled by InitializeNokia.
        /// </summary>
        static int m_hDMHandle = 0;

        /// <summary>
        /// Starts as APPNAME and is replaced by ReadConfig with the configured app name.
        /// </summary>
        public static string ApplicationName = APPNAME;
        
        /// <summary>
        /// The single progress window wrapper shared by Main and the import methods. When init runs
        /// with showprogressscreen set to "true", the window lives on its own thread.
        /// </summary>
        static ProgressUpdate progressscreen = new ProgressUpdate();
        
        /// <summary>
        /// Every message passed to LogString, in order, for the whole process. The error view shows
        /// it and LogSubmit posts it.
        /// </summary>
        public static StringCollection LogCollection = new StringCollection();

        /// <summary>
        /// Expanded on every write. The XML log keeps at most the 2000 newest entries.
        /// </summary>
        public static string DebugLogFile = @"%APPDATA%\Sansango\mobilearchiver.debuglog.xml";

        /// <summary>
        /// Length cap for text-message subjects; longer texts get the first 80 characters followed
        /// by ...
        /// </summary>
        public static int MAXSUBJECT = 80;

        public static void LogException(string ErrorDescription)
        {
            LogString(ErrorDescription, EventLogEntryType.Error);
        }

        public static void LogInfo(string ErrorDescription)
        {
            LogString(ErrorDescription, EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes one message to three places in turn, and each step's failure is swallowed
        /// separately so logging never throws. First the Windows event log under its own source,
        /// falling back to Application when that source cannot be checked or created. Then the
        /// in-memory LogCollection. Last an XML file of entry elements carrying ts and desc
        /// attributes.
        /// </summary>
        public static void LogString(string ErrorDescription, EventLogEntryType type)
        {
            string sSource;

            sSource = "MobileArchiver";
            
            try
            {
                // Checking for or creating an event source can need administrator rights, and any
                // failure here switches to the Application source.
                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, sSource);
                }
            }
            catch (Exception)
            {
                sSource = "Application";
            }

            try
            {
                using (EventLog log = new EventLog())
                {
                    log.Source = sSource;
                    log.WriteEntry(ErrorDescription, type);
                }
            }
            catch (Exception)
            {
            }

            LogCollection.Add(ErrorDescription);
            
            try
            {
                string xmlpath = Environment.ExpandEnvironmentVariables(DebugLogFile);
                XmlDocument xd = new XmlDocument();
                
                if (File.Exists(xmlpath))
                {
                    try
                    {
                        // An unreadable existing file is replaced by an empty document, so its old
                        // entries are lost at the next Save.
                        xd.Load(xmlpath);
                    }
                    catch (Exception)
                    {
                        xd = null;
                        xd = new XmlDocument();
                    }
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(xmlpath));
                }

                // Run on the document, this path matches only a root element named entries, so at
                // most one is found.
                XmlNodeList list = xd.SelectNodes("entries");
                XmlElement entries = null;

                if (list.Count > 0)
                {
                    entries = (XmlElement)list.Item(list.Count - 1);
                }
                else
                {
                    entries = xd.CreateElement("entries");
                    xd.AppendChild(entries);
                }

                XmlElement entry = xd.CreateElement("entry");
                XmlAttribute timestamp = xd.CreateAttribute("ts");
                timestamp.Value = DateTime.Now.ToString();
                entry.Attributes.Append(timestamp);

                XmlAttribute desc = xd.CreateAttribute("desc");
                desc.Value = ErrorDescription;
                entry.Attributes.Append(desc);

                entries.AppendChild(entry);

                XmlNodeList children = entries.ChildNodes;

                // Removes the oldest entries. With 2003 children the loop runs for i = 3, 2 and 1
                // and removes three, leaving 2000; with 2000 or fewer it does not run.
                for (int i = children.Count - 2000; i > 0; i--)
                {
                    entries.RemoveChild(entries.FirstChild);
                }

                xd.Save(xmlpath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Posts every collected log line as UTF-8 plain text, with the app name in an application
        /// header, and discards the response. Any network or server error is swallowed, so the
        /// caller gets no sign of failure.
        /// </summary>
        public static void LogSubmit()
        {
            try
            {
                string url = @"http://archiver.example/errreporting.php";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";

                request.Headers["application"] = ApplicationName;

                StringBuilder payload = new StringBuilder();
                // AppendLine ends each message with a newline, so the body holds one message per
                // line.
                foreach (string msg in LogCollection)
                {
                    payload.AppendLine(msg);
                }

                byte[] bytes = Encoding.UTF8.GetBytes(payload.ToString());

                request.ContentType = "text/plain";
                request.ContentLength = bytes.Length;

                Stream s = request.GetRequestStream();
                s.Write(bytes, 0, bytes.Length);

                s.Close();
                
                WebResponse response = request.GetResponse();

                response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs the exception and shows it in a message box. This handler does not stop the runtime
        /// from terminating the process afterwards.
        /// </summary>
        public static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            LogException(ex.ExceptionObject.ToString());

            MessageBox.Show(
                ex.ExceptionObject.ToString(),
                string.Format("{0} ERROR - please report to support@archiver.example",ApplicationName),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
        }

        /// <summary>
        /// Makes sure config, and the app key when it exists, hold an installguid. With install
        /// true, a new GUID is created when the value is missing or shorter than 10 characters.
        /// With install false, an existing value longer than 10 characters is kept; otherwise the
        /// text of install.guid in the current directory is used, or a new GUID if that file is
        /// absent. A value of exactly 10 characters is therefore kept by the install path but
        /// replaced by the other.
        /// </summary>
        public static void setupGUID(bool install, Dictionary<string, string> config)
        {
            if (install)
            {
                if (!config.ContainsKey("installguid") || config["installguid"].Length < 10)
                {
                    Guid guid = Guid.NewGuid();
                    RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(config["appregkey"], true);
                    if (configsKey != null)
                    {
                        configsKey.SetValue("installguid", guid.ToString(), RegistryValueKind.String);
                        configsKey.Flush();
                        configsKey.Close();
                    }
                    config["installguid"] = guid.ToString();
                }
            }

            if (!install)
            {
                if (config.ContainsKey("installguid") && config["installguid"].Length > 10)
                {
                    return;
                }

                string installguid = "empty";
                if (File.Exists("install.guid"))
                {
                    // The file text is stored exactly as read, including any trailing newline.
                    installguid = File.ReadAllText("install.guid");
                }
                else
                {
                    Guid guid = Guid.NewGuid();
                    installguid = guid.ToString();
                }

                RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(config["appregkey"], true);
                if (configsKey != null)
                {
                    configsKey.SetValue("installguid", installguid, RegistryValueKind.String);
                    configsKey.Flush();
                    configsKey.Close();
                }
                config["installguid"] = installguid;
            }
        }

        /// <summary>
        /// Upgrades older databases in place. It reads smslog's column list from the OLE DB schema,
        /// adds devicetype, devicename and messageflags when they are missing, and back-fills the
        /// first two for existing rows. The import handlers insert all three columns, so this must
        /// run before any import; Main calls it right after opening the connection.
        /// </summary>
        public static void CheckDatabase(OleDbConnection conn)
        {
            // The restriction slots are catalog, schema, table and column. Setting only the third
            // limits the result to smslog's columns.
            string[] restrictions = new string[3];
            restrictions[2] = "smslog";
            DataTable schema = conn.GetSchema("Columns", restrictions);

            Dictionary<string, string> columns = new Dictionary<string, string>();
            foreach (DataRow row in schema.Rows)
            {
                Console.WriteLine(row["TABLE_NAME"].ToString());
                Console.WriteLine(row["COLUMN_NAME"].ToString());
                Console.WriteLine(row["DATA_TYPE"].ToString());
                columns[row["COLUMN_NAME"].ToString()] = row["DATA_TYPE"].ToString();
            }

            if (!columns.ContainsKey("devicetype"))
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "ALTER TABLE smslog ADD COLUMN devicetype TEXT(255)";
                cmd.ExecuteNonQuery();
                cmd.Dispose();

                OleDbCommand cmd2 = conn.CreateCommand();
                // Rows that existed before the column was added get windowsmobile.
                cmd2.CommandText = "UPDATE smslog SET devicetype = 'windowsmobile' WHERE devicetype IS NULL";
                cmd2.ExecuteNonQuery();
                cmd2.Dispose();
            }

            if (!columns.ContainsKey("devicename"))
            {
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = "ALTER TABLE smslog ADD COLUMN devicename TEXT(255)";
                cmd.ExecuteNonQuery();
                cmd.Dispose();

                OleDbCommand cmd2 = conn.CreateCommand();
                cmd2.CommandText = "UPDATE smslog SET devicename = '' WHERE devicename IS NULL";
                cmd2.ExecuteNonQuery();
                cmd2.Dispose();
            }

            if (!columns.ContainsKey("messageflags"))
            {
                OleDbCommand cmd = conn.CreateCommand();
                // messageflags gets no back-fill, so older rows keep NULL.
                cmd.CommandText = "ALTER TABLE smslog ADD COLUMN messageflags LONG";
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Adds one welcome item to sms_folder when config has no first.run entry. The finally
        /// calls SaveFirstRun even when adding the item fails, so the welcome is attempted once.
        /// </summary>
        public static void writeWelcomeEmail(Dictionary<string, string> config, RDOFolder call_folder, RDOFolder sms_folder)
        {
            if (config.ContainsKey("first.run"))
            {
                return;
            }

            LogInfo("first run");

            try
            {
                RDOMail item = sms_folder.Items.Add("IPM.Note");
                item.ReceivedTime = DateTime.Now;
                item.Subject = "Welcome to MobileArchiver for Outlook";
                item.Body = "Thank you for your interest MobileArchiver for Outlook";
                item.Save();
            }
            catch (Exception)
            {
            }
            finally
            {
                SaveFirstRun();
            }
        }

        /// <summary>
        /// Runs one archive pass, or one command given as the first argument. The outer catch shows
        /// anything that escapes in an error box. The inner catch shows errors in the progress
        /// window's error view, except the Device not connected exception, which ends quietly. The
        /// finally releases the agent, database, store and session, whichever were acquired. The
        /// single-threaded apartment serves the Windows Forms dialogs and the clipboard.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Registered first so that exceptions no catch handles, including those on the
            // progress window's thread, are logged and shown.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

            try
            {
                AgentComms agent = null;
                OleDbConnection conn = null;
                RDOSession session = null;
                RDOPstStore smsstore = null;
                System.Threading.Mutex mutex = null;
                bool sendsms = false;
                bool winmo = false;
                bool blackberry = false;
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                try
                {
                    try
                    {
                        string exepath = Assembly.GetExecutingAssembly().Location;
                        string workingFolder = Path.GetDirectoryName(exepath);
                        // Later relative paths, such as backupdatasource and install.guid, resolve
                        // against the exe folder because of this call.
                        Directory.SetCurrentDirectory(workingFolder);

                        LogInfo(string.Format("MobileArchiver Evaluation <{0}> started <{1}> <{2}> <{3}> <{4}>",
                            version,
                            Directory.GetCurrentDirectory(),
                            Environment.OSVersion.VersionString,
                            getUACStatus(),
                            System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName));

                        // Also creates the app key, which SaveFirstRun, SaveWebMailSettings,
                        // setupGUID and SaveRegKey only open and never create.
                        Register.TrialKey(APPNAME);

                        Dictionary<string, string> config = ReadConfig(workingFolder);
                        config["appversion"] = version;

                        winmo = checkForWinMo(ref config);
                        // Besides its result, this fills config ipdfilename, which the backup
                        // parser reads later.
                        blackberry = checkForBlackBerry(ref config);
                        blackberry = true;

                        // Copied into the shared progress wrapper before any init, so whether the
                        // window appears follows showprogressscreen.
                        progressscreen.m_showprogress = config["showprogressscreen"];
                        progressscreen.m_appname = config["appname"];
                        progressscreen.m_shop = config["shop"];

                        // Any non-empty first argument is a command. Unknown words fall through to
                        // UnInit and return, and only sendsms continues past this block.
                        if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
                        {
                            if (winmo)
                            {
                                // The agent is set up here only so that install and uninstall can
                                // change autostart. It is uninitialised again before the block
                                // ends.
                                agent = new AgentComms();
                                agent.Init();
                            }

                            if (args[0].ToLower() == "install")
                            {
                                Register.TrialKey(config["appname"]);
                                if (winmo)
                                {
                                    agent.AddToAutoStart(exepath);
                                }
                                LogInfo("MobileArchiver installed");
                            }

                            if (args[0].ToLower() == "uninstall")
                            {
                                if (winmo)
                                {
                                    agent.RemoveFromAutoStart(exepath);
                                }
                                LogInfo("MobileArchiver uninstalled");
                            }

                            if (args[0].ToLower() == "register")
                            {
                                long currentkey = Register.LoadRegKey(config["appname"]);
                                SplashScreen splash = new SplashScreen(config);
                                splash.m_appname = config["appname"];
                                splash.m_regkey = currentkey;
                                splash.m_shop = config["shop"];
                                splash.ShowDialog();
                                LogInfo("MobileArchiver register");
                            }

                            if (args[0].ToLower() == "settings")
                            {
                                Settings settings = new Settings();
                                settings.m_config = config;
                                settings.ShowDialog();
                                LogInfo("MobileArchiver Settings");
                            }

                            if (args[0].ToLower() == "throwexception")
                            {
                                throw new Exception("This is a test exception used to test the log submission codepath and server-side handling");
                            }

                            if (args[0].ToLower() == "postinstall")
                            {
                                try
                                {
                                    string installguid = "<no guid set>";
                                    setupGUID(true, config);
                                    if (config.ContainsKey("installguid"))
                                    {
                                        installguid = config["installguid"];
                                    }

                                    // Opens the post-install page in the default browser with the
                                    // GUID, version, shop and edition as query values; failures
                                    // are ignored.
                                    Process.Start(string.Format("http://archiver.example/postinstall.php?installguid={0}&v={1}eval&s={2}&edit={3}",
                                        installguid, version, config["shop"], edition));
                                    LogInfo("Post install complete.");
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (args[0].ToLower() == "postuninstall")
                            {
                                try
                                {
                                    string installguid = "<no guid set>";
                                    if (config.ContainsKey("installguid"))
                                    {
                                        installguid = config["installguid"];
                                    }

                                    Process.Start(string.Format("http://archiver.example/postuninstall.php?installguid={0}&v={1}eval&s={2}&edit={3}",
                                        installguid, version, config["shop"], edition));
                                    LogInfo("Post install complete.");
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (args[0].ToLower() == "sendsms")
                            {
                                sendsms = true;
                            }

                            if (winmo)
                            {
                                agent.UnInit();
                            }

                            if (!sendsms)
                            {
                                return;
                            }
                        }

                        // With no stored key, LoadRegKey gives 0, which IsRegistered maps to
                        // Registered30k.
                        long regkey = Register.LoadRegKey(config["appname"]);
                        Register.KeyStatus status = Register.IsRegistered(regkey);
                        if (status == Register.KeyStatus.Expired)
                        {
                            LogString(string.Format("{0} has expired.", config["appname"]), EventLogEntryType.Warning);
                            MessageBox.Show("Evaluation period has expired.\nPlease purchase full version from archiver.example",
                                "MobileArchiver for Outlook",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);

                            string installguid = "<no guid set>";
                            if (config.ContainsKey("installguid"))
                            {
                                installguid = config["installguid"];
                            }

                            Process.Start(string.Format("http://archiver.example/goto.php?buynow&installguid={0}&v={1}&s={2}&edit={3}",
                                installguid, config["appversion"], config["shop"], config["edition"]));
                            return;
                        }

                        // sendsms reaches this point only after the status check. It shows its
                        // dialog and ends without taking the mutex or importing anything.
                        if (sendsms)
                        {
                            SendSMS sms = new SendSMS();
                            sms.m_config = config;
                            sms.m_regkey = regkey;
                            sms.ShowDialog();
                            return;
                        }

                        bool createdNew;
                        // A named mutex, owned from creation, keeps a second archive pass from
                        // running; createdNew is false when another process already holds the
                        // name.
                        mutex = new System.Threading.Mutex(true, "archiver.example", out createdNew);
                        if (!createdNew)
                        {
                            LogInfo("another instance running. exiting");
                            return;
                        }

                        // Called with install false, so an existing GUID is kept or one is taken
                        // from install.guid.
                        setupGUID(false, config);
                        if (config.ContainsKey("installguid"))
                        {
                            LogInfo(string.Format("guid <{0}> <{1}>",
                                config["installguid"],
                                new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)));
                        }

                        if (!blackberry && !winmo)
                        {
                            MessageBox.Show("Neither Windows Mobile nor Blackberry detected. Exiting.",
                                "MobileArchiver for Outlook",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                            Application.Exit();
                            return;
                        }

                        // The device screen lets the user pick a device. Abort exits, and picking
                        // one device clears the other flag so that only its import path runs.
                        if (blackberry)
                        {
                            DeviceScreen devicescreen = new DeviceScreen(ref config);
                            devicescreen.handle(winmo, blackberry);
                            DialogResult choice = devicescreen.ShowDialog();
                            if (choice == DialogResult.Abort)
                            {
                                Application.Exit();
                                return;
                            }

                            if (devicescreen.chosenDevice == DeviceScreen.devicelist.winmo)
                            {
                                winmo = true;
                                blackberry = false;
                            }

                            if (devicescreen.chosenDevice == DeviceScreen.devicelist.blackberry)
                            {
                                winmo = false;
                                blackberry = true;
                            }
                        }

                        // The window displays the license key, so it must be set before init
                        // creates the window.
                        progressscreen.m_regkey = regkey;
                        progressscreen.init();
                        progressscreen.updateStatus("opening database connection.");

                        string connectionstring = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", config["datasource"]);
                        LogInfo(connectionstring);
                        conn = new OleDbConnection(connectionstring);
                        conn.Open();

                        // The schema upgrade runs before the imports, which insert into the added
                        // columns.
                        CheckDatabase(conn);
                        // Writes the agent settings file into localdumps, which ReadConfig made
                        // sure exists, and updates cdr_date and sms_date in config for the
                        // handlers.
                        setAgentSettings(config, conn);

                        if (winmo)
                        {
                            // The per-user agent copy must exist before TalkToClient pushes it to
                            // the device.
                            setupAgentFiles(config);
                            progressscreen.updateStatus("searching for device...");

                            agent = new AgentComms();
                            agent.Init();

                            try
                            {
                                // A failure is logged with its stack trace and ignored, so a
                                // limited account can still archive.
                                agent.AddToAutoStart(exepath);
                            }
                            catch (Exception autostartex)
                            {
                                LogInfo("Adding to autostart failed. MobileArchiver may be running with restricted user privileges: " + autostartex.StackTrace);
                            }

                            // Loops until the device is present or the user declines. Retry
                            // reopens the progress window; any other answer throws the Device not
                            // connected exception, which the catch below treats as a quiet exit.
                            bool keepsearching = true;
                            bool devicepresent = false;
                            do
                            {
                                if (agent.isDevicePresent())
                                {
                                    devicepresent = true;
                                    break;
                                }

                                // showDeviceNotConnected joins the window thread, so the window is
                                // already closed when it returns, which is why Retry calls init
                                // again.
                                DialogResult retry = progressscreen.showDeviceNotConnected();
                                if (retry == DialogResult.Retry)
                                {
                                    progressscreen.updateStatus("");
                                    progressscreen.init();
                                }
                                else
                                {
                                    throw new Exception("Device not connected");
                                }
                            } while (keepsearching);

                            progressscreen.updateStatus("talking to device...");
                            if (devicepresent)
                            {
                                TalkToClient(config, agent, conn);
                            }
                        }

                        InteractivePagerBackup backup = null;
                        if (blackberry)
                        {
                            progressscreen.updateStatus("processing file...");
                            LogInfo(string.Format("processing IPD: <{0}>", config["ipdfilename"]));
                            // A parse exception is only logged here. A null backup then raises one
                            // error naming the file.
                            IPDParser parser = new IPDParser(config["ipdfilename"]);
                            try
                            {
                                backup = parser.parse();
                                LogInfo("ipd parsed");
                            }
                            catch (Exception parseex)
                            {
                                LogInfo(string.Format("Exception: {0}", parseex.ToString()));
                            }

                            if (backup == null)
                            {
                                throw new Exception(string.Format("IPD not parsed: <{0}>", config["ipdfilename"]));
                            }
                        }

                        RDOFolder inbox = null;
                        RDOFolder sentitems = null;
                        RDOFolder sms_inbox = null;
                        RDOFolder sms_sentitems = null;
                        RDOFolder journalfolder = null;

                        progressscreen.updateStatus("initializing Outlook");
                        // Outlook is opened only after the device log or backup has been obtained,
                        // so a device failure never touches the PST.
                        InitOutlook(config, out session, out inbox, out sentitems, out sms_inbox, out sms_sentitems, out journalfolder, out smsstore);

                        progressscreen.updateStatus("processing records...");
                        if (winmo)
                        {
                            handleBinaryLog(config, inbox, sentitems, sms_inbox, sms_sentitems, journalfolder, conn, smsstore);
                        }

                        if (blackberry)
                        {
                            handleIPDbackup(backup, config, inbox, sentitems, sms_inbox, sms_sentitems, journalfolder, conn, smsstore);
                        }

                        // Runs only on success. After an exception, the finally below releases the
                        // store and session instead.
                        ShutdownOutlook(config, session, smsstore);
                        progressscreen.shutdown();
                    }
                    catch (Exception e)
                    {
                        // The match is on the exact message text, so this string must stay
                        // identical to the one thrown in the device loop.
                        if (e.Message != "Device not connected")
                        {
                            LogException(e.ToString());
                            progressscreen.init();
                            progressscreen.updateStatus("Error encountered");
                            // Shows the collected log in the progress window's error view, where
                            // it can be copied or submitted.
                            progressscreen.showExceptionMode(LogCollection);
                        }
                        else
                        {
                            LogInfo("Device not connected");
                            progressscreen.shutdown();
                        }

                        GC.Collect();
                    }
                }
                finally
                {
                    // Each resource is released only if it was acquired, so cleanup holds
                    // whichever step failed.
                    if (winmo && agent != null)
                    {
                        agent.UnInit();
                    }

                    if (conn != null)
                    {
                        conn.Close();
                    }

                    if (smsstore != null)
                    {
                        // The same full release loop as in ShutdownOutlook. After a successful run
                        // the store has already been saved and the session logged off.
                        int release = Marshal.IsComObject(smsstore) ? Marshal.ReleaseComObject(smsstore) : 0;
                        while (release > 0)
                        {
                            release = Marshal.ReleaseComObject(smsstore);
                        }
                        smsstore = null;
                    }

                    if (session != null)
                    {
                        if (session.LoggedOn)
                        {
                            session.Logoff();
                            LogInfo("Outlook session closed");
                        }

                        int release = Marshal.IsComObject(session) ? Marshal.ReleaseComObject(session) : 0;
                        while (release > 0)
                        {
                            release = Marshal.ReleaseComObject(session);
                        }
                        session = null;
                    }

                    LogInfo("cleaning extended mapi");
                    // Keeps the mutex object reachable up to this point, so it is not collected
                    // while the import runs.
                    GC.KeepAlive(mutex);
                }
            }
            catch (Exception ex)
            {
                // Last resort for failures outside the inner catch. They are logged with the stack
                // trace and shown in a message box.
                LogException(string.Format("{0} - {1}", ex.ToString(), ex.StackTrace));
                MessageBox.Show(ex.ToString(),
                    "MobileArchiver ERROR - please report to support@archiver.example",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Expected value of the archive's first four bytes, compared by IsValidArchive.
        /// </summary>
        public static uint MAGIC_MA = 0xB17EB33F;

        /// <summary>
        /// Only archives whose major version field equals this value pass IsValidArchive.
        /// </summary>
        public static uint MA_VERSION = 1; //semantic versioning
        public static string MA_VALIDATION_STRING = @"MOBILE_ARCHIVER_V1";

        /// <summary>
        /// The numeric values are the record-type bytes in the archive, from EOF as 0 to
        /// SMS_CUSTOMFOLDER as 4.
        /// </summary>
        public enum RecordType
        {
            EOF,
            CDR,
            SMS_INBOX,
            SMS_SENTITEMS,
            SMS_CUSTOMFOLDER
        }

        /// <summary>
        /// Byte values in CDR records: Missed 0, Incoming 1, Outgoing 2. The names also appear in
        /// subjects and in the calltype column.
        /// </summary>
        public enum CallType
        {
            Missed,
            Incoming,
            Outgoing
        }

        /// <summary>
        /// IsValidArchive returns only FILE_NOT_FOUND, MALFORMED_HEADER,
        /// ARCHIVE_VERSION_NOT_SUPPORTED or VALID_ARCHIVE, and handleBinaryLog rejects anything but
        /// VALID_ARCHIVE.
        /// </summary>
        public enum ValidationError
        {
            UNKNOWN,
            VALID_ARCHIVE,
            FILE_NOT_FOUND,
            ARCHIVE_VERSION_NOT_SUPPORTED,
            MALFORMED_HEADER,
            VALIDATION_CHECKSUM_FAILED,
            DATA_CHECKSUM_FAILED
        }
    }
}
