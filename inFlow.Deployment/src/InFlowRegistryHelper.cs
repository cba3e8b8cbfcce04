/*
 * Reads and writes string values under Software\inFlow Inventory, either in the current-user or
 * local-machine hive or under a database-profile subkey of the local-machine key. Each call opens
 * the key fresh through GetKeyHelper, which tries write access, then read-only, then creation, and
 * disposes the key when done. Reads never throw and return the default on any failure, while
 * writes pass exceptions on.
 */
using System;
using Microsoft.Win32;

namespace inFlow.Deployment
{
    public static class InFlowRegistryHelper
    {
        public const string ApplicationName = "inFlow Inventory";
        
        private static string RegistryPath => string.Format(@"Software\{0}", ApplicationName);

        /// <summary>
        /// Example: profile inFlow gives Software\inFlow Inventory\inFlow.
        /// </summary>
        private static string RegistryPathWithDatabaseProfile(string databaseProfile)
        {
            return string.Format(@"Software\{0}\{1}", ApplicationName, databaseProfile);
        }

        public static string GetCurrentUserValue(string name, string defaultValue)
        {
            return GetValueHelper(GetCurrentUserSubkey, name, defaultValue);
        }

        public static void SetCurrentUserValue(string name, string value)
        {
            SetValueHelper(GetCurrentUserSubkey, name, value);
        }

        public static string GetLocalMachineValue(string name, string defaultValue)
        {
            return GetValueHelper(GetLocalMachineSubkey, name, defaultValue);
        }

        public static void SetLocalMachineValue(string name, string value)
        {
            SetValueHelper(GetLocalMachineSubkey, name, value);
        }

        internal static string GetLocalMachineWithDatabaseProfileValue(string databaseProfile, string name, string defaultValue)
        {
            return GetValueHelper(() => GetLocalMachineSubkeyWithDatabaseProfile(databaseProfile), name, defaultValue);
        }

        internal static void SetLocalMachineWithDatabaseProfileValue(string databaseProfile, string name, string value)
        {
            SetValueHelper(() => GetLocalMachineSubkeyWithDatabaseProfile(databaseProfile), name, value);
        }

        private static void SetValueHelper(Func<RegistryKey> getKey, string valueName, string value)
        {
            using (var subKey = getKey())
            {
                // A null value deletes the entry, and deleting a missing entry does not throw.
                // Exceptions are not caught here, so a key that could not be opened or created
                // reaches the caller as an exception.
                if (value == null)
                {
                    subKey.DeleteValue(valueName, false);
                    return;
                }
                subKey.SetValue(valueName, value);
            }
        }

        private static string GetValueHelper(Func<RegistryKey> getKey, string valueName, string defaultValue)
        {
            try
            {
                using (var subKey = getKey())
                {
                    // GetValue returns defaultValue when the entry is absent, and ToString turns
                    // non-string data such as DWORDs into text. A null key or an access error
                    // lands in the catch and yields defaultValue.
                    return subKey.GetValue(valueName, defaultValue)?.ToString();
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        private static RegistryKey GetCurrentUserSubkey()
        {
            return GetKeyHelper(RegistryHive.CurrentUser, RegistryPath);
        }

        private static RegistryKey GetLocalMachineSubkey()
        {
            return GetKeyHelper(RegistryHive.LocalMachine, RegistryPath);
        }

        private static RegistryKey GetLocalMachineSubkeyWithDatabaseProfile(string databaseProfile)
        {
            return GetKeyHelper(RegistryHive.LocalMachine, RegistryPathWithDatabaseProfile(databaseProfile));
        }

        private static RegistryKey GetKeyHelper(RegistryHive hive, string registryPath)
        {
            // On a 64-bit system the 64-bit view is opened explicitly, so a 32-bit process reads
            // the same keys as 64-bit ones instead of the redirected Wow6432Node branch.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                RegistryKey subKey = null;
                try
                {
                    // Write access may be refused, for example in the local-machine hive without
                    // elevation; the key is then opened read-only.
                    subKey = baseKey.OpenSubKey(registryPath, true);
                }
                catch
                {
                    try
                    {
                        subKey = baseKey.OpenSubKey(registryPath);
                    }
                    catch
                    {
                        //do nothing
                    }
                }
                // A missing key makes OpenSubKey return null without throwing, so it is created
                // here. If creation also fails, null is returned, which reads turn into the
                // default and writes into an exception.
                if (subKey == null)
                {
                    try
                    {
                        subKey = baseKey.CreateSubKey(registryPath);
                    }
                    catch
                    {
                        //do nothing
                    }
                }
                // The caller owns the returned key and must dispose it.
                return subKey;
            }
        }
    }
}
