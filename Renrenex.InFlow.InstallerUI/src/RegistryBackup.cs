/*
 * Copies the names, data and kinds of the values directly under one registry key, and later writes
 * them back, creating the key if needed. Subkeys are not copied. A backup keeps the base
 * RegistryKey it came from, so that key must still be open when RestoreValues runs.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Renrenex.InFlow.InstallerUI
{
    class RegistryBackup
    {
        /// <summary>
        /// Returns null when the subkey does not exist or any read fails, so callers must check for
        /// null before restoring.
        /// </summary>
        public static RegistryBackup BackupValues(RegistryKey baseKey, string keyPath)
        {
            try
            {
                var key = baseKey.OpenSubKey(keyPath);
                if (key == null) return null;

                var backup = new RegistryBackup(baseKey, keyPath);
                var valueNames = key.GetValueNames();
                foreach (var valueName in valueNames)
                {
                    var value = key.GetValue(valueName);
                    var valueKind = key.GetValueKind(valueName);

                    backup.Values.Add(new RegistryValue { Name = valueName, Value = value, ValueKind = valueKind });
                }

                key.Close();

                return backup;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Existing values are kept unless overwrite is true, so only missing values are written.
        /// Every error, including a null backup, is swallowed.
        /// </summary>
        public static void RestoreValues(RegistryBackup backup, bool overwrite = false)
        {
            try
            {
                // Opened writable because SetValue below needs write access.
                var key = backup.BaseKey.OpenSubKey(backup.KeyPath, true);
                if (key == null)
                {
                    key = backup.BaseKey.CreateSubKey(backup.KeyPath);
                }

                foreach (var registryValue in backup.Values)
                {
                    if (overwrite || key.GetValue(registryValue.Name, null) == null)
                    {
                        key.SetValue(registryValue.Name, registryValue.Value, registryValue.ValueKind);
                    }
                }

                key.Close();
            }
            catch
            {
                // Ignore
            }
        }

        public RegistryKey BaseKey { get; set; }
        public string KeyPath { get; set; }
        public List<RegistryValue> Values { get; set; }

        public RegistryBackup(RegistryKey baseKey, string keyPath)
        {
            this.BaseKey = baseKey;
            this.KeyPath = keyPath;
            this.Values = new List<RegistryValue>();
        }

        public class RegistryValue
        {
            public string Name { get; set; }
            public object Value { get; set; }
            public RegistryValueKind ValueKind { get; set; }
        }
    }
}
