// Stand-in for ActiveSync's RAPI library (OpenNETCF.Desktop.Communication) and the Windows
// Mobile phone behind it, which are not to be had here.
// The phone is the folder named by the environment variable ACTIVESYNC_DEVICE_FOLDER: the device
// is present while that folder exists, and device paths ("/..." or "\...") lie inside it.
// The phone's call log and text messages are the plain text file phone.txt in that folder (its
// layout is in the README). CreateProcess does the phone-side agent's part: "agent" writes the
// archive of the calls and messages that agent.conf asks for, "sendsms" adds the message of
// agent.sms.conf to the phone's messages as sent.
// ActiveSync's list of programs to start when a phone connects is kept in this machine's registry.
// Only the members that the program calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CallArchiverHost;
using Microsoft.Win32;

namespace OpenNETCF.Desktop.Communication
{
    public struct MEMORYSTATUS
    {
        public int dwMemoryLoad;
    }

    public class RAPI : IDisposable
    {
        [Flags]
        public enum RAPIFileAttributes
        {
            ReadOnly = 0x1,
            Directory = 0x10,
            Normal = 0x80
        }

        public enum RAPIFileTime
        {
            CreateTime,
            LastAccessTime,
            LastModifiedTime
        }

        public ActiveSync ActiveSync = new ActiveSync();

        internal static string Root
        {
            get { return Environment.GetEnvironmentVariable("ACTIVESYNC_DEVICE_FOLDER") ?? ""; }
        }

        /// <summary>
        /// The file on this machine that a device path stands for.
        /// </summary>
        internal static string Local(string devicePath)
        {
            return Path.Combine(Root, devicePath.Replace('\\', '/').TrimStart('/'));
        }

        public bool DevicePresent
        {
            get { return Root.Length > 0 && Directory.Exists(Root); }
        }

        public void Connect(bool wait)
        {
            if (!DevicePresent)
            {
                throw new IOException("no device connected");
            }
        }

        public bool DeviceFileExists(string path)
        {
            return File.Exists(Local(path)) || Directory.Exists(Local(path));
        }

        public void CreateDeviceDirectory(string path)
        {
            Directory.CreateDirectory(Local(path));
        }

        public RAPIFileAttributes GetDeviceFileAttributes(string path)
        {
            FileAttributes attributes = File.GetAttributes(Local(path));
            if ((attributes & FileAttributes.Directory) != 0)
            {
                return RAPIFileAttributes.Directory;
            }
            return (attributes & FileAttributes.ReadOnly) != 0 ? RAPIFileAttributes.ReadOnly : RAPIFileAttributes.Normal;
        }

        public void SetDeviceFileAttributes(string path, RAPIFileAttributes attributes)
        {
            File.SetAttributes(Local(path), (attributes & RAPIFileAttributes.ReadOnly) != 0 ? FileAttributes.ReadOnly : FileAttributes.Normal);
        }

        public void CopyFileToDevice(string localFile, string deviceFile, bool overwrite)
        {
            File.Copy(localFile, Local(deviceFile), overwrite);
        }

        public void CopyFileFromDevice(string localFile, string deviceFile, bool overwrite)
        {
            File.Copy(Local(deviceFile), localFile, overwrite);
        }

        public void DeleteDeviceFile(string path)
        {
            File.Delete(Local(path));
        }

        public DateTime GetDeviceFileTime(string path, RAPIFileTime kind)
        {
            return kind == RAPIFileTime.CreateTime ? File.GetCreationTime(Local(path))
                : kind == RAPIFileTime.LastAccessTime ? File.GetLastAccessTime(Local(path)) : File.GetLastWriteTime(Local(path));
        }

        public long GetDeviceFileSize(string path)
        {
            return new FileInfo(Local(path)).Length;
        }

        /// <summary>
        /// The phone's memory is the disk its folder lies on.
        /// </summary>
        public void GetDeviceMemoryStatus(out MEMORYSTATUS status)
        {
            DriveInfo drive = new DriveInfo(Path.GetFullPath(Root));
            status.dwMemoryLoad = (int)(100 - drive.AvailableFreeSpace * 100 / Math.Max(1, drive.TotalSize));
        }

        public void CreateProcess(string path, string cmdline = "")
        {
            string folder = Path.GetDirectoryName(Local(path));
            if (cmdline == "agent")
            {
                Agent.WriteArchive(folder);
            }
            else if (cmdline == "sendsms")
            {
                Agent.SendSms(folder);
            }
            else
            {
                throw new NotSupportedException("the agent takes \"agent\" or \"sendsms\"");
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// ActiveSync's own settings.
    /// </summary>
    public class ActiveSync
    {
        public AutoStartList AutoStartOnConnect = new AutoStartList();
    }

    /// <summary>
    /// The programs to start when a phone connects: registry values whose name and data are the
    /// program's path.
    /// </summary>
    public class AutoStartList
    {
        private const string KEY = @"Software\Microsoft\Windows CE Services\AutoStartOnConnect";

        private static RegistryKey Open()
        {
            return Registry.LocalMachine.CreateSubKey(KEY);
        }

        public int Count
        {
            get { using (RegistryKey key = Open()) return key.GetValueNames().Length; }
        }

        public string this[int index]
        {
            get { using (RegistryKey key = Open()) return (string)key.GetValue(key.GetValueNames()[index]); }
        }

        public void Add(string path)
        {
            using (RegistryKey key = Open()) key.SetValue(path, path);
        }

        public void Remove(string path)
        {
            using (RegistryKey key = Open()) key.DeleteValue(path, false);
        }
    }

    /// <summary>
    /// The phone's registry: a key is a folder under registry/ in the phone folder, a value a file.
    /// </summary>
    public class CERegistryKey
    {
        private readonly string m_folder;

        internal CERegistryKey(string folder)
        {
            m_folder = folder;
        }

        public CERegistryKey CreateSubKey(string name)
        {
            Directory.CreateDirectory(Path.Combine(m_folder, name.Replace('\\', '/')));
            return OpenSubKey(name, true);
        }

        public CERegistryKey OpenSubKey(string name, bool writable)
        {
            string folder = Path.Combine(m_folder, name.Replace('\\', '/'));
            return Directory.Exists(folder) ? new CERegistryKey(folder) : null;
        }

        public void SetValue(string name, string value)
        {
            File.WriteAllText(Path.Combine(m_folder, name), value);
        }

        /// <summary>
        /// A folder holds no handle: nothing to release.
        /// </summary>
        public void Close()
        {
        }
    }

    public static class CERegistry
    {
        public static CERegistryKey LocalMachine
        {
            get { return new CERegistryKey(RAPI.Local("registry/HKEY_LOCAL_MACHINE")); }
        }
    }

    /// <summary>
    /// The phone-side agent's part. phone.txt holds the phone's number on its first line, then a
    /// line a call or a message:
    /// call|calltype|number|name|start|end|roaming
    /// sms|folder|time|flags|from name|from number|recipients|text
    /// Times are UTC, yyyy-MM-dd HH:mm:ss; a folder's subfolders are separated by '\'; recipients
    /// are "name:number" separated by ';', empty for a received message.
    /// </summary>
    internal static class Agent
    {
        private const string PHONEFILE = "phone.txt";

        private static DateTime Time(string text)
        {
            return DateTime.SpecifyKind(DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", null), DateTimeKind.Utc);
        }

        internal static void WriteArchive(string agentFolder)
        {
            Dictionary<string, long> folderTimes = new Dictionary<string, long>();
            long cdrTicks;
            int maxsms, maxcdr;
            // the layout that Program.setAgentSettings writes
            using (BinaryReader conf = new BinaryReader(File.OpenRead(Path.Combine(agentFolder, "agent.conf")), Encoding.Unicode))
            {
                cdrTicks = conf.ReadInt64();
                conf.ReadInt32();
                conf.ReadInt32();
                for (int n = conf.ReadInt32(); n > 0; n--)
                {
                    string folder = conf.ReadString();
                    folderTimes[folder] = conf.ReadInt64();
                }
                conf.ReadInt64();
                maxsms = conf.ReadInt32();
                maxcdr = conf.ReadInt32();
            }

            string[] lines = File.ReadAllLines(RAPI.Local(PHONEFILE));
            MemoryStream records = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(records, Encoding.Unicode);
            uint count = 0;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] f = lines[i].Split(new char[] { '|' }, 8);
                if (f[0] == "call" && maxcdr > 0 && Time(f[4]).Ticks > cdrTicks)
                {
                    maxcdr--;
                    bw.Write((byte)Program.RecordType.CDR);
                    bw.Write((byte)(Program.CallType)Enum.Parse(typeof(Program.CallType), f[1]));
                    Program.WriteCountedString(bw, f[2]);
                    Program.WriteCountedString(bw, f[3]);
                    bw.Write(Time(f[4]).ToFileTimeUtc());
                    bw.Write(Time(f[5]).ToFileTimeUtc());
                    bw.Write(f[1] == "Outgoing");
                    bw.Write(f[6] == "1");
                    count++;
                }
                string name = f[0] == "sms" ? f[1].Replace('\\', '\u000B') : "";
                long after;
                if (f[0] == "sms" && maxsms > 0 && (!folderTimes.TryGetValue(name, out after) || Time(f[2]).Ticks > after))
                {
                    maxsms--;
                    bw.Write((byte)Program.RecordType.SMS_CUSTOMFOLDER);
                    Program.WriteCountedString(bw, name);
                    bw.Write(Time(f[2]).ToFileTimeUtc());
                    bw.Write(int.Parse(f[3]));
                    Program.WriteCountedString(bw, f[4]);
                    Program.WriteCountedString(bw, f[5]);
                    Program.WriteCountedString(bw, f[7]);
                    string[] recipients = f[6].Length == 0 ? new string[0] : f[6].Split(';');
                    bw.Write((ushort)recipients.Length);
                    foreach (string recipient in recipients)
                    {
                        string[] nameAndNumber = recipient.Split(':');
                        Program.WriteCountedString(bw, nameAndNumber[0]);
                        Program.WriteCountedString(bw, nameAndNumber[1]);
                    }
                    count++;
                }
            }
            bw.Write((byte)Program.RecordType.EOF);

            using (BinaryWriter archive = new BinaryWriter(File.Create(Path.Combine(agentFolder, "calllog.txt")), Encoding.Unicode))
            {
                archive.Write(Program.MAGIC_MA);
                archive.Write((ushort)Program.MA_VERSION);
                archive.Write((ushort)0);
                archive.Write(Guid.NewGuid().ToByteArray());
                archive.Write(Guid.NewGuid().ToByteArray());
                archive.Write(count);
                archive.Write(Guid.NewGuid().ToByteArray());
                archive.Write((ushort)0);
                Program.WriteCountedString(archive, lines[0].Trim());
                archive.Write(records.ToArray());
            }
        }

        internal static void SendSms(string agentFolder)
        {
            // the layout that SendSMS.BtnSendClick writes
            List<string> recipients = new List<string>();
            string text;
            using (BinaryReader conf = new BinaryReader(File.OpenRead(Path.Combine(agentFolder, "agent.sms.conf")), Encoding.Unicode))
            {
                for (int n = conf.ReadInt16(); n > 0; n--)
                {
                    string name = Program.ReadCountedString(conf);
                    recipients.Add(name + ":" + Program.ReadCountedString(conf));
                }
                text = Program.ReadCountedString(conf);
            }
            File.AppendAllText(RAPI.Local(PHONEFILE), string.Format("sms|Sent Items|{0:yyyy-MM-dd HH:mm:ss}|0|||{1}|{2}\n",
                DateTime.UtcNow, string.Join(";", recipients), text.Replace("\r", "").Replace('\n', ' ')));
        }
    }
}
