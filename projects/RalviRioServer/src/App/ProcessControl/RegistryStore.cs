/*
 * Wraps one registry subkey, opened or created by the constructor, as a string map in which empty
 * and missing values both read as null.
 */
using System;
using Microsoft.Win32;
using PathUtils;

namespace App.ProcessControl {
    public class RegistryStore : IDisposable {
        private RegistryKey _key;

        public RegistryStore(RegistryKey root, string subkey) {
            _key = root.CreateSubKey(subkey);
        }
        public void Dispose() {
            PathUtils.DisposeHelper.DisposeRef(ref _key);
        }
        public string this[string name] {
            get {
                return DelimitedText.NullIfEmpty(_key.GetValue(name, null) as string);
            }
            set {
                string normalized = DelimitedText.NullIfEmpty(value);
                // Assigning null or an empty string deletes the value instead of storing it, and
                // deleting an absent value does not throw.
                if (normalized == null) {
                    _key.DeleteValue(name, throwOnMissingValue:false);
                }
                else {
                    _key.SetValue(name, normalized);
                }
            }
        }
    }
}
