/*
 * Wraps an OpenNETCF RAPI connection so a desktop program can reach a Windows CE device through
 * ActiveSync. It can check for a device, copy files to and from it, start programs on it, read
 * file details and memory load, and write device registry values. Init must run first: most
 * methods use m_rapi without checking m_init and would fail on a null reference otherwise. UnInit
 * disposes the connection. waitOnFile polls the device until an expected file appears, reporting
 * progress through the updateProgress callback.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using OpenNETCF.Desktop.Communication;
/*
 *  class to communicate with ActiveSync
 */
namespace agentcomms
{
    class AgentComms
    {
        /// <summary>
        /// Set by Init and cleared by UnInit; only isDevicePresent and ConnectSync check it before
        /// using m_rapi.
        /// </summary>
        protected bool m_init;
        protected RAPI m_rapi;

        public AgentComms()
        {
        }

        /// <summary>
        /// Creates a fresh RAPI object each call and reports whether it was created; it does not
        /// connect, which is left to ConnectSync.
        /// </summary>
        public bool Init()
        {
            m_init = false;
            m_rapi = new RAPI();
            if (m_rapi != null)
            {
                m_init = true;
            }
           return m_init;
        }

        /// <summary>
        /// Does nothing unless Init succeeded, so calling it twice disposes the connection only
        /// once.
        /// </summary>
        public void UnInit()
        {
            if (!m_init)
            {
                return;
            }
            if (m_rapi != null)
            {
                m_rapi.Dispose();
            }
            m_init = false;
        }
        /// <summary>
        /// Detects ActiveSync by whether its CEAppMgr.exe App Paths registry key exists; any
        /// registry error is swallowed and read as absent.
        /// </summary>
        public static bool checkForActiveSync()
        {
            bool result = false;
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\CEAppMgr.exe");
                if (key != null)
                {
                    result = true;
                }
            }
            catch (System.Exception)
            {
            }
            return result;
        }
        public bool isDevicePresent()
        {
            if (!m_init)
            {
                return false;
            }
            else
            {
                return m_rapi.DevicePresent;
            }
        }
        /// <summary>
        /// The duplicate check ignores case, so "\Windows\App.exe" is not added when
        /// "\windows\app.exe" is already listed.
        /// </summary>
        public void AddToAutoStart(string fullPath)
        {
            for (int i = 0; i < m_rapi.ActiveSync.AutoStartOnConnect.Count; ++i)
            {
                if (fullPath.ToLower() == m_rapi.ActiveSync.AutoStartOnConnect[i].ToLower())
                {
                    return;
                }
            }
            m_rapi.ActiveSync.AutoStartOnConnect.Add(fullPath);
        }
        public void RemoveFromAutoStart(string fullPath)
        {
            if(m_rapi.ActiveSync.AutoStartOnConnect.Count > 0)
            {
                m_rapi.ActiveSync.AutoStartOnConnect.Remove(fullPath);
            }
        }
        /// <summary>
        /// Always returns true once Init has run; connection failures inside Connect are not
        /// reported through the return value.
        /// </summary>
        public bool ConnectSync()
        {
            if (!m_init)
            {
                return false;
            }
            else
            {
                m_rapi.Connect(true);
                return true;
            }
        }
        public void createDeviceDirectory(string directoryondevice)
        {
            if (!m_rapi.DeviceFileExists(directoryondevice))
            {
                m_rapi.CreateDeviceDirectory(directoryondevice);
            }
        }
        /// <summary>
        /// Returns false only when the local source is missing; copy errors propagate as
        /// exceptions.
        /// </summary>
        public bool copyFilesToDevice(string srcFilePath, string fullDeviceDestPath)
        {
            if (!File.Exists(srcFilePath))
            {
                return false;
            }
            // Clears a read-only flag on an existing destination so the overwriting copy below is
            // not blocked; if this check throws, the error is logged and the copy is still
            // attempted.
            try
            {
                if (m_rapi.DeviceFileExists(fullDeviceDestPath))
                {
                    if ((m_rapi.GetDeviceFileAttributes(fullDeviceDestPath) & RAPI.RAPIFileAttributes.ReadOnly) == RAPI.RAPIFileAttributes.ReadOnly)
                    {
                        m_rapi.SetDeviceFileAttributes(fullDeviceDestPath, RAPI.RAPIFileAttributes.Normal);
                    }
                }
            }
            catch (System.Exception e)
            {
                CallArchiverHost.Program.LogException(e.ToString());
            }
            m_rapi.CopyFileToDevice(srcFilePath, fullDeviceDestPath, true);
            return true;
        }
        /// <summary>
        /// Missing local sources are skipped silently, and each copy keeps only the file name. For
        /// example, "C:\data\a.txt" sent to "\Temp" lands at "\Temp\a.txt", so two sources with the
        /// same name overwrite each other.
        /// </summary>
        public bool copyFilesToDevice(string[] srcFilePaths, string fullDeviceDestPath)
        {
            foreach (string srcFilePath in srcFilePaths)
            {
                if (File.Exists(srcFilePath))
                {
                    string dstFilePath = System.IO.Path.Combine(fullDeviceDestPath, System.IO.Path.GetFileName(srcFilePath));
                    try
                    {
                        if (m_rapi.DeviceFileExists(dstFilePath))
                        {
                            if ((m_rapi.GetDeviceFileAttributes(dstFilePath) & RAPI.RAPIFileAttributes.ReadOnly) == RAPI.RAPIFileAttributes.ReadOnly)
                            {
                                m_rapi.SetDeviceFileAttributes(dstFilePath, RAPI.RAPIFileAttributes.Normal);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        CallArchiverHost.Program.LogException(e.ToString());
                    }
                    m_rapi.CopyFileToDevice(srcFilePath, dstFilePath, true);
                   
                }
            }
            // A second pass confirms that every copied file now exists on the device, so the
            // method either returns true or throws.
            foreach (string srcFilePath in srcFilePaths)
            {
                if(File.Exists(srcFilePath))
                {
                    string dstFilePath = System.IO.Path.Combine(fullDeviceDestPath, System.IO.Path.GetFileName(srcFilePath));
                    if(!m_rapi.DeviceFileExists(dstFilePath))
                    {
                        throw new System.Exception(String.Format("File {0} was not copied successfully to device", dstFilePath));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Sends only the folder's top-level files; subfolders are not walked.
        /// </summary>
        public bool copyFolderFilesToDevice(string srcFolder, string dstFolder)
        {
            string[] filelist = System.IO.Directory.GetFiles(srcFolder, "*.*");
            return copyFilesToDevice(filelist, dstFolder);
        }
        public void createProcess(string fullDeviceAppPath)
        {
            if (!m_rapi.DeviceFileExists(fullDeviceAppPath))
            {
                throw new System.Exception("[AgentComms::createProcess] remote process not found!");
            }
            m_rapi.CreateProcess(fullDeviceAppPath);
        }
        public void createProcess(string fullDeviceAppPath, string cmdline)
        {

            if (!m_rapi.DeviceFileExists(fullDeviceAppPath))
            {
                throw new System.Exception("[AgentComms::createProcess] remote process not found!");
            }
            m_rapi.CreateProcess(fullDeviceAppPath, cmdline);
        }
        /// <summary>
        /// Returns the device's percentage of physical memory in use, as reported in the Win32
        /// MEMORYSTATUS structure.
        /// </summary>
        public int getMemoryLoad()
        {
            MEMORYSTATUS ms;
            m_rapi.GetDeviceMemoryStatus(out ms);
            return ms.dwMemoryLoad;
        }
        public void copyFileFromDevice(string srcFullDeviceFile, string dstFileName)
        {
            // RAPI takes the local path first, so the arguments are passed in the reverse of this
            // method's order.
            m_rapi.CopyFileFromDevice(dstFileName, srcFullDeviceFile, true);
        }
        public void deleteFile(string srcFullDeviceFile)
        {
            if (m_rapi.DeviceFileExists(srcFullDeviceFile))
            {
                m_rapi.DeleteDeviceFile(srcFullDeviceFile);
            }
        }
        /// <summary>
        /// Polls every 100 ms, adding 100 to counter and passing the elapsed milliseconds to up
        /// after each miss. It throws once counter exceeds 180000, which happens after 1801 misses
        /// at 180100. Time spent inside DeviceFileExists is not counted, so the real wait is
        /// longer.
        /// </summary>
        public bool waitOnFile(string srcFullDeviceFile, updateProgress up)
        {
            int timeout = 3 * 60 * 1000; // 3 minutes
            int counter = 0;

            while (true)
            {
                if (m_rapi.DeviceFileExists(srcFullDeviceFile))
                {
                    Console.WriteLine("waiting on File: file is present");
                    return true;
                }
                else
                {
                    Thread.Sleep(100);
                    counter += 100;
                    Console.WriteLine("waiting on File: {0} sleeping",counter);
                }
                up(counter);
                if (counter > timeout)
                {
                    throw new System.Exception("waiting on device file is taking too long.");
                }
            }
        }
        public void setRegistryValue(string key, string name, string value)
        {
            // Creating the key first makes sure it exists; it is then reopened writable, since
            // SetValue needs write access.
            CERegistry.LocalMachine.CreateSubKey(key).Close();
            CERegistryKey subKey = CERegistry.LocalMachine.OpenSubKey(key, true);
            subKey.SetValue(name, value);
            subKey.Close();
        }
        /// <summary>
        /// Returns false both when the file is missing and when the query fails, with the failure
        /// logged.
        /// </summary>
        public bool deviceFileExists(string filepath)
        {
            try
            {
                return m_rapi.DeviceFileExists(filepath);
            }
            catch (System.Exception e)
            {
                CallArchiverHost.Program.LogException(e.ToString());
            }
            return false;
        }
        public int getFileAttributes(string filepath)
        {
            return (int)m_rapi.GetDeviceFileAttributes(filepath);
        }
        /// <summary>
        /// Returns the last access time, not the creation or write time.
        /// </summary>
        public DateTime getFileTime(string filepath)
        {
            return m_rapi.GetDeviceFileTime(filepath, RAPI.RAPIFileTime.LastAccessTime);
        }
        public long getFileSize(string filepath)
        {
            return m_rapi.GetDeviceFileSize(filepath);
        }
        /// <summary>
        /// Receives the milliseconds waited so far from waitOnFile.
        /// </summary>
        public delegate void updateProgress(int counter);
    }
}
