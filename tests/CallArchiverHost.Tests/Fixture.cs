/*
 * Gives each test a fresh application-data folder and config, and builds backup files in memory
 * for the parser tests. Tests share process-wide environment variables, the current directory and
 * the registry, so the assembly attribute runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CallArchiverHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CallArchiverHost.Tests
{
    /// <summary>
    /// A fresh %APPDATA% for each test; the registry is the one that the test command points at a
    /// temporary folder (HOME and MONO_REGISTRY_PATH).
    /// </summary>
    static class Fixture
    {
        public static string NewAppData()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cah-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "APPDATA", "appdata", "userprofile" })
            {
                Environment.SetEnvironmentVariable(name, folder);
            }
            // Restores the current directory to the test binaries' folder, so relative paths
            // resolve there whatever an earlier test did.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            return folder;
        }

        /// <summary>
        /// The config as Main reads it on a fresh install.
        /// </summary>
        public static Dictionary<string, string> NewConfig()
        {
            NewAppData();
            // The trial key is written before ReadConfig, as on a fresh install.
            Register.TrialKey(Program.APPNAME);
            return Program.ReadConfig(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// A backup in the layout IPDParser reads: the header line, the database names, then
        /// records of fields (length, type, data).
        /// </summary>
        public class Backup
        {
            private readonly MemoryStream m_records = new MemoryStream();
            private readonly string[] m_databases = { "Address Book", "Phone Call Logs", "SMS Messages" };

            /// <summary>
            /// fields alternate type and byte data; each is written as a ushort length, a type byte
            /// and the data, so a 12-byte field starts 0C 00.
            /// </summary>
            private void Record(int database, params object[] fields)
            {
                MemoryStream body = new MemoryStream();
                for (int i = 0; i < fields.Length; i += 2)
                {
                    byte[] data = (byte[])fields[i + 1];
                    body.Write(BitConverter.GetBytes((ushort)data.Length), 0, 2);
                    body.WriteByte((byte)(int)fields[i]);
                    body.Write(data, 0, data.Length);
                }
                BinaryWriter w = new BinaryWriter(m_records);
                w.Write((ushort)database);
                // 7 counts the byte, ushort and int that follow the length ahead of the fields;
                // the writer is left undisposed, since disposing would close m_records.
                w.Write((int)(7 + body.Length));
                w.Write((byte)0);
                w.Write((ushort)1);
                // The offset so far serves as a record id; for a long below 2^31, GetHashCode
                // equals the value.
                w.Write(m_records.Length.GetHashCode());
                w.Write(body.ToArray());
            }

            private static byte[] Millis(DateTime utc)
            {
                return BitConverter.GetBytes((long)(utc - new DateTime(1970, 1, 1)).TotalMilliseconds);
            }

            private static byte[] Text(string text)
            {
                return Encoding.ASCII.GetBytes(text + "\0");
            }

            /// <summary>status 0: received, 1: made</summary>
            public Backup Call(int status, string number, string name, DateTime utc, int seconds)
            {
                // Database 1 is "Phone Call Logs" in m_databases; field types 2, 3, 4, 0x0c and
                // 0x1f hold status, seconds, time in Unix milliseconds, number and name.
                Record(1, 2, BitConverter.GetBytes(status), 3, BitConverter.GetBytes(seconds), 4, Millis(utc), 0x0c, Text(number), 0x1f, Text(name));
                return this;
            }

            public Backup Sms(bool sent, string number, string text, DateTime utc)
            {
                // A 29-byte block: byte 0 is 0 when sent and 1 when received, bytes 13-20 the
                // time, 21-28 one second later; the text field, unlike the number, has no ending
                // NUL.
                byte[] times = new byte[29];
                times[0] = (byte)(sent ? 0 : 1);
                Millis(utc).CopyTo(times, 13);
                Millis(utc.AddSeconds(1)).CopyTo(times, 21);
                Record(2, 1, times, 2, Text(number), 4, Encoding.ASCII.GetBytes(text));
                return this;
            }

            public string Save(string path)
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                {
                    w.Write(Encoding.ASCII.GetBytes("Inter@ctive Pager Backup/Restore File\n"));
                    w.Write((byte)2);
                    w.Write((byte)0);
                    w.Write((byte)m_databases.Length);
                    w.Write((byte)0);
                    foreach (string name in m_databases)
                    {
                        // The length counts the NUL, so "Address Book" gets 13.
                        w.Write((ushort)(name.Length + 1));
                        w.Write(Encoding.ASCII.GetBytes(name + "\0"));
                    }
                    w.Write(m_records.ToArray());
                }
                return path;
            }
        }
    }
}
