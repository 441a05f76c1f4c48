/*
 * Drives Program's archive steps end to end against a Jet database and the XML-backed store. Each
 * import runs twice, then rows and saved items are counted, so the second run over the same data
 * must add nothing. Run repeats Main's sequence: upgrade the database, write the agent settings,
 * open the store and its five folders, hand them to one handler, shut the store down. Store
 * results are read through Reopened, which loads the file anew, so only items that reached the
 * file are counted.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;
using agentcomms;
using CallArchiverHost;
using ipdparserlib;
using Redemption;
using Xunit;

namespace CallArchiverHost.Tests
{
    public class ArchiveTests
    {
        private static OleDbConnection Open(Dictionary<string, string> config)
        {
            OleDbConnection conn = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", config["datasource"]));
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows.
        /// </summary>
        private static object Scalar(OleDbConnection conn, string query)
        {
            OleDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// One archive run as Main does it, after the device has been chosen.
        /// </summary>
        private static void Run(Dictionary<string, string> config, Action<RDOFolder[], OleDbConnection, RDOPstStore> handle)
        {
            OleDbConnection conn = Open(config);
            // Tables are checked before setAgentSettings, which reads smslog, as the test deriving
            // sms_date from its rows shows.
            Program.CheckDatabase(conn);
            Program.setAgentSettings(config, conn);
            RDOSession session;
            RDOFolder inbox, sentitems, sms_inbox, sms_sentitems, journal;
            RDOPstStore store;
            Program.InitOutlook(config, out session, out inbox, out sentitems, out sms_inbox, out sms_sentitems, out journal, out store);
            // The array order is fixed: f[0] inbox, f[1] sent items, f[2] SMS inbox, f[3] SMS sent
            // items, f[4] journal, matching the handler arguments in the tests below.
            handle(new[] { inbox, sentitems, sms_inbox, sms_sentitems, journal }, conn, store);
            Program.ShutdownOutlook(config, session, store);
            conn.Close();
        }

        private static RDOFolder Reopened(Dictionary<string, string> config, params string[] path)
        {
            // A new session and store read the store file from disk, apart from the objects the
            // run used; each name steps one folder down, and a missing name gives null, so the
            // next step or the caller's .Items throws.
            RDOFolder folder = new RDOSession().Stores.AddPSTStore(config["smsstorepath"], 2, "MobileArchiver").IPMRootFolder;
            foreach (string name in path)
            {
                folder = folder.Folders[name];
            }
            return folder;
        }

        [Fact]
        public void BlackBerryBackupIsStoredOnce()
        {
            Dictionary<string, string> config = Fixture.NewConfig();
            // Two calls (status 1 made, 0 received) and two SMS, one sent and one received; the
            // received text carries byte 0x01, which the asserts below expect back as a pound
            // sign.
            string ipd = new Fixture.Backup()
                .Call(1, "+15550111", "Ann Lee", new DateTime(2026, 12, 1, 10, 0, 0), 125)
                .Call(0, "+15550122", "Bob Ray", new DateTime(2026, 12, 2, 11, 0, 0), 60)
                .Sms(true, "+15550111", "See you at noon", new DateTime(2026, 12, 3, 9, 0, 0))
                .Sms(false, "+15550122", "Running late, owe you \u00015", new DateTime(2026, 12, 3, 9, 30, 0))
                .Save(Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "backup.ipd"));
            Assert.True(IPDParser.validate(ipd));

            // The backup is parsed afresh each run, so the counts can stay at two only if the
            // handler skips records it has already stored.
            for (int run = 0; run < 2; run++)
            {
                InteractivePagerBackup backup = new IPDParser(ipd).parse();
                Run(config, (f, conn, store) => Program.handleIPDbackup(backup, config, f[0], f[1], f[2], f[3], f[4], conn, store));
            }

            OleDbConnection db = Open(config);
            Assert.Equal(2, Scalar(db, "SELECT COUNT(*) FROM calllog"));
            Assert.Equal(2, Scalar(db, "SELECT COUNT(*) FROM smslog"));
            Assert.Equal("Ann Lee", Scalar(db, "SELECT contactname FROM calllog WHERE calltype='Outgoing'"));
            Assert.Equal("Running late, owe you £5", Scalar(db, "SELECT body FROM smslog WHERE folder='Inbox - Eval'"));
            Assert.Equal("+15550111", Scalar(db, "SELECT to_address FROM smslog WHERE folder='Sent Items - Eval'"));
            db.Close();

            // One item in inbox, two in Journal and one in the SMS inbox after both runs.
            Assert.Equal(1, Reopened(config, config["inbox"]).Items.Count);
            Assert.Equal(2, Reopened(config, "Journal").Items.Count);
            Assert.Equal(1, Reopened(config, config["sms_inbox"]).Items.Count);
            foreach (RDOMail item in Reopened(config, config["sentitems"]).Items)
            {
                Assert.Equal("Outgoing call to \"Ann Lee\" <+15550111>", item.Subject);
            }
            foreach (RDOMail item in Reopened(config, config["sms_sentitems"]).Items)
            {
                Assert.Equal("See you at noon", item.Subject);
            }
        }

        [Fact]
        public void DatabaseIsUpgradedAndAgentSettingsWritten()
        {
            Dictionary<string, string> config = Fixture.NewConfig();
            OleDbConnection conn = Open(config);
            Program.CheckDatabase(conn);
            Program.CheckDatabase(conn);
            foreach (string folder in new[] { "Inbox", "Inbox", "Sent" })
            {
                OleDbCommand cmd = conn.CreateCommand();
                // OleDb binds parameters by position, so they are added in the order of the
                // placeholders.
                cmd.CommandText = "INSERT INTO smslog (folder, ts, devicetype, messageflags) VALUES (@folder, @ts, @devicetype, @message_flags)";
                cmd.Parameters.Add(new OleDbParameter("@folder", folder));
                // The day is the folder name's length: "Inbox" gives 5 December, "Sent" gives 4
                // December, so each folder has a different newest row.
                cmd.Parameters.Add(new OleDbParameter("@ts", new DateTime(2026, 12, folder.Length, 8, 0, 0)));
                cmd.Parameters.Add(new OleDbParameter("@devicetype", "blackberry"));
                cmd.Parameters.Add(new OleDbParameter("@messageflags", 3));
                cmd.ExecuteNonQuery();
            }
            Assert.Equal(3, Scalar(conn, "SELECT messageflags FROM smslog WHERE folder='Sent'"));
            Program.setAgentSettings(config, conn);
            conn.Close();

            Assert.Equal(new DateTime(2026, 12, 5, 8, 0, 0), DateTime.Parse(config["sms_date"]));
            // Strings are read as UTF-16 with a 7-bit encoded length prefix, as BinaryWriter
            // writes them; the fields come in a fixed order, so every read must match the
            // writer's.
            using (BinaryReader conf = new BinaryReader(File.OpenRead(config["agentconfpath"]), Encoding.Unicode))
            {
                Assert.Equal(DateTime.MinValue.Ticks, conf.ReadInt64());
                Assert.Equal(-1, conf.ReadInt32());
                Assert.Equal(0, conf.ReadInt32());
                // 2 is the number of distinct folders; the name/ticks pairs after it go into a
                // dictionary, so their order does not matter, and each holds the newest ts of its
                // folder.
                Assert.Equal(2, conf.ReadInt32());
                Dictionary<string, long> folders = new Dictionary<string, long>();
                folders[conf.ReadString()] = conf.ReadInt64();
                folders[conf.ReadString()] = conf.ReadInt64();
                Assert.Equal(new DateTime(2026, 12, 5, 8, 0, 0).Ticks, folders["Inbox"]);
                Assert.Equal(new DateTime(2026, 12, 4, 8, 0, 0).Ticks, folders["Sent"]);
                Assert.Equal(0L, conf.ReadInt64());
                Assert.Equal(25, conf.ReadInt32());
                Assert.Equal(25, conf.ReadInt32());
            }
        }

        [Fact]
        public void WindowsMobilePhoneIsArchivedOnce()
        {
            Dictionary<string, string> config = Fixture.NewConfig();
            string phone = Path.Combine(Environment.GetEnvironmentVariable("APPDATA"), "phone");
            Directory.CreateDirectory(phone);
            // Points the device folder at the temporary phone folder, where phone.txt lies and
            // where the agent files must appear.
            Environment.SetEnvironmentVariable("ACTIVESYNC_DEVICE_FOLDER", phone);
            // Pipe-separated lines after the phone's own number: a call gives type, number, name,
            // start, end and a flag; an SMS gives folder, time, a flag, sender name and number,
            // recipients as name:number, and the text.
            File.WriteAllText(Path.Combine(phone, "phone.txt"),
                "+15550100\n" +
                "call|Outgoing|+15550111|Ann Lee|2026-12-01 10:00:00|2026-12-01 10:05:00|0\n" +
                "call|Missed|+15550122|Bob Ray|2026-12-02 11:00:00|2026-12-02 11:00:00|1\n" +
                "sms|Inbox|2026-12-03 09:00:00|1|Bob Ray|+15550122||Running late\n" +
                "sms|Inbox\\Friends|2026-12-03 10:00:00|0|Ann Lee|+15550111||Lunch?\n" +
                "sms|Sent Items|2026-12-03 11:00:00|0|||Ann Lee:+15550111|On my way\n");
            Program.setupAgentFiles(config);

            for (int run = 0; run < 2; run++)
            {
                Run(config, (f, conn, store) =>
                {
                    AgentComms agent = new AgentComms();
                    agent.Init();
                    Program.TalkToClient(config, agent, conn);
                    agent.UnInit();
                    Program.handleBinaryLog(config, f[0], f[1], f[2], f[3], f[4], conn, store);
                });
            }

            Assert.True(File.Exists(Path.Combine(phone, "MobileArchiver.agent", config["agentexe"])));
            OleDbConnection db = Open(config);
            Assert.Equal(2, Scalar(db, "SELECT COUNT(*) FROM calllog"));
            Assert.Equal(3, Scalar(db, "SELECT COUNT(*) FROM smslog"));
            // A recipient list is stored as numbers each followed by a comma, here just one.
            Assert.Equal("+15550111,", Scalar(db, "SELECT to_address FROM smslog WHERE folder='Sent Items'"));
            Assert.Equal("Lunch?", Scalar(db, "SELECT body FROM smslog WHERE folder='Inbox\u000BFriends'"));
            db.Close();
            Assert.Equal(1, Reopened(config, "Inbox", "Friends").Items.Count);
            Assert.Equal(2, Reopened(config, "Journal").Items.Count);
            Assert.Equal(1, Reopened(config, config["inbox"]).Items.Count);
        }

        [Fact]
        public void TextCallLogIsStoredOnce()
        {
            Dictionary<string, string> config = Fixture.NewConfig();
            // UTF-16 with CRLF line ends: the phone's own number, then one call with direction,
            // number, start and end in month/day/year order, two flags and the contact name.
            File.WriteAllText(config["localcalllog"],
                "+15550100\r\nOutgoing, +15550111, 12/01/2026 10:00:00, 12/01/2026 10:05:00, True, False, Ann Lee\r\n", Encoding.Unicode);
            for (int run = 0; run < 2; run++)
            {
                // handleCallLog gets only the inbox and sent items folders; the one outgoing call
                // is expected in sent items.
                Run(config, (f, conn, store) => Program.handleCallLog(config, f[0], f[1], conn));
            }

            OleDbConnection db = Open(config);
            Assert.Equal(1, Scalar(db, "SELECT COUNT(*) FROM calllog"));
            db.Close();
            Assert.Equal(1, Reopened(config, config["sentitems"]).Items.Count);
        }

        [Fact]
        public void EightByteFieldKeepsItsValue()
        {
            // The eight bytes of -5L must come back as -5, sign and all.
            Assert.Equal(-5, Utils.makeInt(BitConverter.GetBytes(-5L)));
        }

        [Fact]
        public void ArchiveHeaderIsChecked()
        {
            string path = Path.Combine(Fixture.NewAppData(), "calllog.txt");
            Assert.Equal(Program.ValidationError.FILE_NOT_FOUND, Program.IsValidArchive(path));
            // Each header is a uint magic, a ushort version and 58 zero bytes, 64 bytes in all: a
            // wrong magic gives MALFORMED_HEADER, the right magic with version 2 gives
            // ARCHIVE_VERSION_NOT_SUPPORTED.
            foreach (uint[] header in new[] { new uint[] { 0x12345678, 1 }, new uint[] { Program.MAGIC_MA, 2 } })
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                {
                    w.Write(header[0]);
                    w.Write((ushort)header[1]);
                    w.Write(new byte[58]);
                }
                Assert.Equal(header[1] == 1 ? Program.ValidationError.MALFORMED_HEADER : Program.ValidationError.ARCHIVE_VERSION_NOT_SUPPORTED,
                    Program.IsValidArchive(path));
            }
            // The last file written, a mobile archive header, must not pass as a backup either.
            Assert.False(IPDParser.validate(path));
        }
    }
}
