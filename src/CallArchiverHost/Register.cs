/*
 * Keeps the trial period and the license key in the app's HKCU registry key and classifies a
 * numeric key against fixed ranges. TrialKey creates or refreshes an expiry date and DaysLeft
 * reads it back. SaveRegKey and LoadRegKey store the key as a QWORD, and the Is methods map a key
 * to a status or a limit. Each Is method returns from the first range that contains the key, and
 * because the ranges overlap, the order of the tests decides the result. Reordering them changes
 * which status a key gets.
 */
using System;
using Microsoft.Win32;

namespace CallArchiverHost
{
    class Register
    {
        /// <summary>
        /// TrialPeriod and Registered are aliases equal to Registered30k and Registered15k. Because
        /// the values are the same, a switch cannot list an alias beside its target.
        /// </summary>
        public enum KeyStatus
        {
            NotRegistered = 0,
            Registered30k = 1,
            Registered500k = 2,
            Registered1M = 3,
            Registered15k = 4,
            Expired = 5,
            // no key: IsRegistered gives the 30k trial level
            TrialPeriod = Registered30k,
            Registered = Registered15k
        };

        /// <summary>
        /// Creates the app key if needed and manages its expirydate string. A missing date is set
        /// 30 days ahead, and an existing date more than two days ahead is reset to 30 days ahead;
        /// a nearer or past date is kept. For example, a stored date 10 days ahead moves to 30 days
        /// ahead, while one a day ahead stays. It returns 30000 in every case.
        /// </summary>
        public static long TrialKey(string appname)
        {
            long key = 0;
            RegistryKey regkey = Registry.CurrentUser.CreateSubKey(
                System.Environment.ExpandEnvironmentVariables(
                    Program.APPREGKEY));

            object o = regkey.GetValue("expirydate");

            if (o == null)
            {
                regkey.SetValue("expirydate", DateTime.Now.AddDays(30).ToString(), RegistryValueKind.String);
                key = 30000;
            }
            else
            {
                DateTime d = DateTime.Now.AddDays(2);
                // The stored date is parsed in the current culture, the same one that wrote it.
                if (DateTime.Parse((string)o).CompareTo(d) > 0)
                {
                    regkey.SetValue("expirydate", DateTime.Now.AddDays(30).ToString(), RegistryValueKind.String);
                }
                key = 30000;
            }

            return key;
        }

        /// <summary>
        /// Whole days until the expirydate that TrialKey keeps; 0 once it has passed.
        /// </summary>
        public static int DaysLeft(long regkey)
        {
            RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(Program.APPREGKEY);
            object o = configsKey == null ? null : configsKey.GetValue("expirydate");
            if (o == null)
            {
                return 0;
            }
            // Only the date parts are compared, so an expiry later today gives 0 and one tomorrow
            // gives 1. Negative results are clamped to 0.
            return Math.Max(0, (DateTime.Parse((string)o).Date - DateTime.Today).Days);
        }

        /// <summary>
        /// Accepts the text only if it parses as a long and IsRegistered gives neither
        /// NotRegistered nor Expired. For example, "abc" is rejected before classification, and
        /// "5000" is accepted because keys below 10000 map to Registered30k.
        /// </summary>
        public static bool testkey(string text)
        {
            long key;
            if (!long.TryParse(text, out key))
            {
                return false;
            }
            KeyStatus status = IsRegistered(key);
            return status != KeyStatus.NotRegistered && status != KeyStatus.Expired;
        }

        public static void RegisterKey(string appname, string text)
        {
            // long.Parse throws FormatException on non-numeric text; testkey performs the same
            // parse without throwing.
            SaveRegKey(appname, long.Parse(text));
        }

        /// <summary>
        /// Sending texts needs both editions.
        /// </summary>
        public static bool IsSendingSMSRegistered(long regkey)
        {
            // For example, 40000 gives a call limit of 30000 and an SMS limit of 30000 and
            // qualifies, while 20000 gives -1 for calls and does not.
            return IsCallRegistered(regkey) > 0 && IsSMSRegistered(regkey) > 0;
        }

        public static void SaveRegKey(string appname, long regkey)
        {
            // The key is opened without being created, so nothing is saved unless TrialKey has
            // created it first.
            RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(Program.APPREGKEY, true);

            if (configsKey != null)
            {
                configsKey.SetValue("regkey", regkey, RegistryValueKind.QWord);
            }
        }

        public static long LoadRegKey(string appname)
        {
            long ret = 0;
            try
            {
                RegistryKey configsKey = Registry.CurrentUser.OpenSubKey(Program.APPREGKEY);
                if (configsKey != null)
                {
                    // The value must be a QWORD. A missing or differently typed value throws on
                    // the unboxing cast, and the catch leaves 0.
                    ret = (Int64)configsKey.GetValue("regkey");
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// Returns the limit for the first range that contains the key: 50000, 30000 or 0, or -1
        /// when none matches. For example, 60000 lies in the first range and gives 50000, 40000
        /// lies below every 50000 range and gives 30000, and 7000000 lies outside them all and
        /// gives -1.
        /// </summary>
        public static int IsCallRegistered(long regkey)
        {
            if ((regkey > 50000) && (regkey < 5365261)) { return 50000; }
            if ((regkey > 100000) && (regkey < 5416806)) { return 50000; }
            if ((regkey > 300000) && (regkey < 5563983)) { return 50000; }
            if ((regkey > 500000) && (regkey < 5571235)) { return 50000; }
            if ((regkey > 1000000) && (regkey < 5618232)) { return 50000; }
            if ((regkey > 1500000) && (regkey < 5644137)) { return 50000; }


            // 2
            if ((regkey > 30000) && (regkey < 6210415)) { return 30000; }
            if ((regkey > 30000) && (regkey < 5338684)) { return 30000; }
            if ((regkey > 50000) && (regkey < 5393845)) { return 30000; }
            if ((regkey > 300000) && (regkey < 5552917)) { return 30000; }
            if ((regkey > 500000) && (regkey < 5562046)) { return 30000; }
            if ((regkey > 1000000) && (regkey < 5621103)) { return 30000; }
            if ((regkey > 1500000) && (regkey < 5658434)) { return 30000; }
            if ((regkey > 2500000) && (regkey < 5700848)) { return 30000; }

            // 1
            if ((regkey > 30000) && (regkey < 6210415)) { return 0; }
            if ((regkey > 50000) && (regkey < 5365261)) { return 0; }
            if ((regkey > 100000) && (regkey < 5416806)) { return 0; }
            if ((regkey > 300000) && (regkey < 5563983)) { return 0; }
            if ((regkey > 500000) && (regkey < 5571235)) { return 0; }
            if ((regkey > 1000000) && (regkey < 5618232)) { return 0; }
            if ((regkey > 1500000) && (regkey < 5644137)) { return 0; }
            
            // everything else
            return -1;
        }

        /// <summary>
        /// Returns 30000 or 0. For example, 40000 gives 30000, while 20000 and 7000000 give 0.
        /// </summary>
        public static int IsSMSRegistered(long regkey)
        {
            // 3
            if ((regkey > 30000) && (regkey < 6210415)) { return 30000; }
            if ((regkey > 300000) && (regkey < 5552917)) { return 30000; }
            if ((regkey > 500000) && (regkey < 5562046)) { return 30000; }
            if ((regkey > 1000000) && (regkey < 5621103)) { return 30000; }
            if ((regkey > 1500000) && (regkey < 5658434)) { return 30000; }
            if ((regkey > 2500000) && (regkey < 5700848)) { return 30000; }
            
            // 2
            if ((regkey > 30000) && (regkey < 5338684)) { return 30000; }
            if ((regkey > 50000) && (regkey < 5393845)) { return 30000; }

            // 1
            if ((regkey > 30000) && (regkey < 6210415)) { return 0; }
            if ((regkey > 30000) && (regkey < 5338684)) { return 0; }
            if ((regkey > 50000) && (regkey < 5393845)) { return 0; }
            
            // 0
            return 0;
        }

        /// <summary>
        /// Classifies a key by the first matching range. Keys strictly between 30000 and 6210415
        /// give Registered30k, and so do keys below 10000 or above 10000000. For example, 0 (no
        /// stored key) and 20000000 give Registered30k, while 20000 and 8000000 give NotRegistered.
        /// </summary>
        public static KeyStatus IsRegistered(long regkey)
        {
            // 3
            if ((regkey > 30000) && (regkey < 6210415)) { return KeyStatus.Registered30k; } 
            if ((regkey > 300000) && (regkey < 5552917)) { return KeyStatus.Registered30k; } 
            if ((regkey > 500000) && (regkey < 5562046)) { return KeyStatus.Registered30k; } 
            if ((regkey > 1000000) && (regkey < 5621103)) { return KeyStatus.Registered30k; } 
            if ((regkey > 1500000) && (regkey < 5658434)) { return KeyStatus.Registered30k; } 
            if ((regkey > 2500000) && (regkey < 5700848)) { return KeyStatus.Registered30k; } 

            // 2
            if ((regkey > 30000) && (regkey < 5338684)) { return KeyStatus.Registered30k; } 
            if ((regkey > 50000) && (regkey < 5393845)) { return KeyStatus.Registered30k; } 

            // 4
            if ((regkey > 50000) && (regkey < 5365261)) { return KeyStatus.Registered15k; } 
            if ((regkey > 100000) && (regkey < 5416806)) { return KeyStatus.Registered15k; } 
            if ((regkey > 300000) && (regkey < 5563983)) { return KeyStatus.Registered15k; } 
            if ((regkey > 500000) && (regkey < 5571235)) { return KeyStatus.Registered15k; } 
            if ((regkey > 1000000) && (regkey < 5618232)) { return KeyStatus.Registered15k; } 
            if ((regkey > 1500000) && (regkey < 5644137)) { return KeyStatus.Registered15k; }

            // 0
            if ((regkey < 10000) || (regkey > 10000000)) { return KeyStatus.Registered30k; }
            
            // everything else
            return KeyStatus.NotRegistered;
        }

        /// <summary>
        /// Works like LoadRegKey followed by IsRegistered, except that a missing key or an
        /// unreadable value gives NotRegistered rather than the Registered30k that a 0 key would
        /// get.
        /// </summary>
        public static KeyStatus LoadRegKeyImpl(string appname, bool stripsign)
        {
            long regkey = 0;
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(Program.APPREGKEY);
                if (key != null)
                {
                    regkey = (Int64)key.GetValue("regkey");
                    return IsRegistered(regkey);
                }
            }
            catch (Exception)
            {
            }

            return KeyStatus.NotRegistered;
        }
    }
}
