using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace Privivio.Platform
{
    /// <summary>
    /// Represents a Windows registry key.
    /// </summary>
    public sealed class RegistryKey : DisposableBase
    {
        /// <summary>
        /// Owned handle; disposing this key closes it unless the handle was built as non-owning, as
        /// the IntPtr constructor does.
        /// </summary>
        private readonly SafeRegistryKeyHandle _handle;
        private readonly RegistryAccessRights _accessRights;

        #region Constructors

        internal RegistryKey(SafeRegistryKeyHandle handle, RegistryAccessRights accessRights)
        {
            _handle = handle;
            _accessRights = accessRights;
        }

        /// <summary>
        /// Wraps a raw handle without taking ownership, so disposing this key never closes it;
        /// suited to predefined root handles.
        /// </summary>
        internal RegistryKey(IntPtr handle, RegistryAccessRights accessRights)
        {
            _handle = new SafeRegistryKeyHandle(handle, false);
            _accessRights = accessRights;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create a registry child key with the specified options. This key must have HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as a root.
        /// </summary>
        /// <param name="path">The subkey path to create.</param>
        /// <param name="class">The class type of this key.</param>
        /// <param name="options">The options for this key.</param>
        /// <param name="accessRights">The access rights for this key.</param>
        /// <param name="securityDescriptor">An optional security descriptor to apply to this key.</param>
        /// <param name="isCreated">An indicator if the key was created.</param>
        /// <returns>The registry key.</returns>
        public RegistryKey Create(string path, string @class, RegitryKeyOptions options, RegistryAccessRights accessRights, GenericSecurityDescriptor securityDescriptor, out bool isCreated)
        {
            if (path == null) { throw new ArgumentNullException("path"); }

            // The security attributes must stay alive until the native call returns, because only
            // their pointer is passed; the using block keeps them alive and then frees them.
            using (SecurityAttributes securityAttributes = new SecurityAttributes(securityDescriptor, true))
            {
                SafeRegistryKeyHandle subKeyHandle;
                RegistryCreationDisposition disposition;
                // A failed native status throws here, so a subkey handle is only wrapped on
                // success.
                NativeResult.ThrowOnWin32Error(NativeMethods.RegCreateKeyExW(_handle, path, 0, @class, options, accessRights, securityAttributes.Pointer, out subKeyHandle, out disposition));

                // The disposition tells a new key apart from an existing one that was opened
                // instead; both return a usable key.
                isCreated = disposition == RegistryCreationDisposition.CreatedNew;
                // The caller owns the returned key and must dispose it. Its rights are the ones
                // requested, not queried back from the system.
                return new RegistryKey(subKeyHandle, accessRights);
            }
        }

        /// <summary>
        /// Create a registry child key with the specified access rights. This key must have HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as a root.
        /// </summary>
        /// <param name="path">The subkey path to create.</param>
        /// <param name="accessRights">The access rights for this key.</param>
        /// <returns>The new registry key.</returns>
        public RegistryKey Create(string path, RegistryAccessRights accessRights)
        {
            bool isCreated;
            return Create(path, null, RegitryKeyOptions.None, accessRights, null, out isCreated);
        }

        /// <summary>
        /// Creates or opens a transacted registry child key with the specified options. This key must have HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as a root.
        /// </summary>
        /// <param name="transaction">The KTM transaction to use.</param>
        /// <param name="path">The subkey path to create.</param>
        /// <param name="class">The class type of this key.</param>
        /// <param name="options">The options for this key.</param>
        /// <param name="accessRights">The access rights for this key.</param>
        /// <param name="securityDescriptor">An optional security descriptor to apply to this key.</param>
        /// <param name="isCreated">An indicator if the key was created.</param>
        /// <returns>The new registry key.</returns>
        public RegistryKey Create(KtmTransaction transaction, string path, string @class, RegitryKeyOptions options, RegistryAccessRights accessRights, GenericSecurityDescriptor securityDescriptor, out bool isCreated)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (path == null) { throw new ArgumentNullException("path"); }

            using (SecurityAttributes securityAttributes = new SecurityAttributes(securityDescriptor, true))
            {
                SafeRegistryKeyHandle subKeyHandle;
                RegistryCreationDisposition disposition;
                // The final IntPtr.Zero is the reserved extended-parameter slot. The transaction
                // handle is borrowed, so the transaction must outlive this call.
                NativeResult.ThrowOnWin32Error(NativeMethods.RegCreateKeyTransactedW(_handle, path, 0, @class, options, accessRights, securityAttributes.Pointer, out subKeyHandle, out disposition, transaction.DangerousGetHandle(), IntPtr.Zero));

                isCreated = disposition == RegistryCreationDisposition.CreatedNew;
                return new RegistryKey(subKeyHandle, accessRights);
            }
        }

        /// <summary>
        /// Create a registry child key with the specified access rights. This key must have HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as a root.
        /// </summary>
        /// <param name="transaction">The KTM transaction to use.</param>
        /// <param name="path">The subkey path to create.</param>
        /// <param name="accessRights">The access rights for this key.</param>
        /// <returns>The new registry key.</returns>
        public RegistryKey Create(KtmTransaction transaction, string path, RegistryAccessRights accessRights)
        {
            bool isCreated;
            return Create(transaction, path, null, RegitryKeyOptions.None, accessRights, null, out isCreated);
        }

        /// <summary>
        /// Opens a registry child key with the specified access rights. This key must have HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as a root.
        /// </summary>
        /// <param name="path">The subkey path to create.</param>
        /// <param name="accessRights">The access rights for this key.</param>
        /// <returns>The new registry key.</returns>
        public RegistryKey Open(string path, RegistryAccessRights accessRights)
        {
            if (path == null) { throw new ArgumentNullException("path"); }

            SafeRegistryKeyHandle subKeyHandle;
            NativeResult.ThrowOnWin32Error(NativeMethods.RegOpenKeyExW(_handle, path, 0, accessRights, out subKeyHandle));

            return new RegistryKey(subKeyHandle, accessRights);
        }

        /// <summary>
        /// Opens a transacted registry child key with the specified access rights. This key must have HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER as a root.
        /// </summary>
        /// <param name="transaction">The KTM transaction to use.</param>
        /// <param name="path">The subkey path to create.</param>
        /// <param name="accessRights">The access rights for this key.</param>
        /// <returns>The new registry key.</returns>
        public RegistryKey Open(KtmTransaction transaction, string path, RegistryAccessRights accessRights)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (path == null) { throw new ArgumentNullException("path"); }

            SafeRegistryKeyHandle subKeyHandle;
            // The opened key stays tied to the transaction; later operations through it take part
            // in that transaction.
            NativeResult.ThrowOnWin32Error(NativeMethods.RegOpenKeyTransactedW(_handle, path, 0, accessRights, out subKeyHandle, transaction.DangerousGetHandle(), IntPtr.Zero));

            return new RegistryKey(subKeyHandle, accessRights);
        }

        /// <summary>
        /// Deletes a subkey. This method cannot delete keys with subkeys.
        /// </summary>
        /// <param name="path">The path to the subkey to delete.</param>
        public void Delete(string path)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteKeyW(_handle, path));
        }

        /// <summary>
        /// Deletes a subkey. This method cannot delete keys with subkeys.
        /// </summary>
        /// <param name="path">The path to the subkey to delete.</param>
        /// <param name="accessRights">The additional access rights for deleting the key.</param>
        public void Delete(string path, RegistryAccessRights accessRights)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            // The access rights select the registry view the key is deleted from, for example the
            // 64-bit view.
            NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteKeyExW(_handle, path, accessRights, 0));
        }

        /// <summary>
        /// Deletes a transacted subkey. This method cannot delete keys with subkeys.
        /// </summary>
        /// <param name="transaction">The KTM transaction to use.</param>
        /// <param name="path">The path to the subkey to delete.</param>
        /// <param name="accessRights">The additional access rights for deleting the key.</param>
        public void Delete(KtmTransaction transaction, string path, RegistryAccessRights accessRights)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (path == null) { throw new ArgumentNullException("path"); }
            NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteKeyTransactedW(_handle, path, accessRights, 0, transaction.DangerousGetHandle(), IntPtr.Zero));
        }

        /// <summary>
        /// Deletes a transacted subkey. This method cannot delete keys with subkeys.
        /// </summary>
        /// <param name="transaction">The KTM transaction to use.</param>
        /// <param name="path">The path to the subkey to delete.</param>
        public void Delete(KtmTransaction transaction, string path)
        {
            // With no rights given, this overload always deletes from the 64-bit registry view.
            Delete(transaction, path, RegistryAccessRights.Wow64Key64);
        }

        /// <summary>
        /// Deletes a subkey, recursively walking the key structure to any level to delete all subkeys that match the path.
        /// </summary>
        /// <param name="path">The path to the subkey to delete.</param>
        public void DeleteTree(string path)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            // Unlike Delete, this removes the subkey together with everything below it, so callers
            // need nothing to be empty first.
            NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteTreeW(_handle, path));
        }

        /// <summary>
        /// Flushes this key to disk. Be careful with this method as it slows down the registry
        /// by using a reliable user mode lazy flush.
        /// </summary>
        public void Flush()
        {
            NativeResult.ThrowOnWin32Error(NativeMethods.RegFlushKey(_handle));
        }

        /// <summary>
        /// Copies all keys and values to another key.
        /// </summary>
        /// <param name="sourcePath">The path to copy.</param>
        /// <param name="destinationKey">The key to copy into.</param>
        public void CopyTree(string sourcePath, RegistryKey destinationKey)
        {
            if (sourcePath == null) { throw new ArgumentNullException("sourcePath"); }
            if (destinationKey == null) { throw new ArgumentNullException("destinationKey"); }
            // The destination must be an open key with write access; the copy merges into it
            // rather than replacing it.
            NativeResult.ThrowOnWin32Error(NativeMethods.RegCopyTreeW(_handle, sourcePath, destinationKey._handle));
        }

        /// <summary>
        /// Gets a value associated with this key.
        /// </summary>
        /// <param name="path">The subkey path.</param>
        /// <param name="valueName">The value name to get.</param>
        /// <returns>The value information structure.</returns>
        public RegistryValueInfo GetValue(string path, string valueName)
        {
            // A null path is allowed and passed through, so the value is read from this key
            // itself. Only valueName is required.
            if (valueName == null) { throw new ArgumentNullException("valueName"); }

            int length = 0;
            // The first call passes no buffer and only asks for the required size. The flag
            // 0x1000FFFF accepts any value type.
            NativeResult.ThrowOnWin32Error(NativeMethods.RegGetValueW(_handle, path, valueName, 0x1000FFFF, IntPtr.Zero, IntPtr.Zero, ref length));

            // If the value grows between the two calls, the second call fails and throws rather
            // than truncating.
            byte[] data = new byte[length];
            RegistryValueType type;
            NativeResult.ThrowOnWin32Error(NativeMethods.RegGetValueW(_handle, path, valueName, 0x1000FFFF, out type, data, ref length));

            // The second call may report fewer bytes than the probe did, so the segment uses the
            // updated length and not the array size.
            ArraySegment<byte> dataSegment = new ArraySegment<byte>(data, 0, length);
            return new RegistryValueInfo(valueName, dataSegment, type);
        }

        /// <summary>
        /// Sets a value associated with this key.
        /// </summary>
        /// <param name="path">The subkey path.</param>
        /// <param name="valueInfo">The value information structure to save.</param>
        public void SetValue(string path, RegistryValueInfo valueInfo)
        {
            if (valueInfo == null) { throw new ArgumentNullException("valueInfo"); }

            // Type None or null data means "remove": the value is deleted instead of written, so a
            // missing value throws.
            if (valueInfo.Type == RegistryValueType.None || valueInfo.Data == null)
            {
                NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteKeyValueW(_handle, path, valueInfo.Name));
            }
            else
            {
                // Path may be null to target this key itself; otherwise the value is written in
                // the named subkey.
                NativeResult.ThrowOnWin32Error(NativeMethods.RegSetKeyValueW(_handle, path, valueInfo.Name, valueInfo.Type, valueInfo.Data, valueInfo.Data.Length));
            }
        }

        /// <summary>
        /// Only the managed path releases the handle; the SafeHandle finalizes itself otherwise.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the subkeys for this key.
        /// </summary>
        public IEnumerable<RegistryKeyInfo> KeyInfos
        {
            // This is an iterator: the key is queried only when enumeration starts, and again on
            // each new enumeration.
            get
            {
                int subKeyCount;
                int maxSubKeyLength;
                int maxClassLength;

                // Only the subkey count and the longest name and class lengths are requested.
                // These lengths leave out the terminating null.
                NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryInfoKeyW(_handle,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out subKeyCount,
                    out maxSubKeyLength, out maxClassLength,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));

                // The +1 leaves room for the null terminator, so each enumeration fits; for
                // example a longest name of 10 needs 11 chars.
                char[] name = new char[maxSubKeyLength + 1];
                char[] classValue = new char[maxClassLength + 1];

                for (int index = 0; index < subKeyCount; index++)
                {
                    // The lengths are reset on every pass because the native call overwrites them
                    // with the actual length.
                    int nameLength = name.Length;
                    int classLength = classValue.Length;
                    System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime;
                    // If subkeys are added or removed during enumeration, the index may run past
                    // the end and throw.
                    NativeResult.ThrowOnWin32Error(NativeMethods.RegEnumKeyExW(_handle, index, name, ref nameLength, IntPtr.Zero,
                        classValue, ref classLength, out lastWriteTime));

                    yield return new RegistryKeyInfo(
                        new string(name, 0, nameLength),
                        new string(classValue, 0, classLength),
                        DateTime.FromFileTime(((long)lastWriteTime.dwHighDateTime << 32) + (uint)lastWriteTime.dwLowDateTime));
                }
            }
        }

        /// <summary>
        /// Gets the values in this key with serialization information.
        /// </summary>
        public IDictionary<string, RegistryValueInfo> ValueInfos { get { return new RegistryValueInfoDictionary(this); } }

        /// <summary>
        /// Gets the values in this key.
        /// </summary>
        public IDictionary<string, object> Values { get { return new RegistryValueDictionary(this); } }

        #endregion

        /// <summary>
        /// A lazily loaded, sorted snapshot of the key's values. Writes go straight to the registry
        /// and update the snapshot only once it has been loaded.
        /// </summary>
        private sealed class RegistryValueInfoDictionary : IDictionary<string, RegistryValueInfo>
        {
            private readonly RegistryKey _key;
            private SortedDictionary<string, RegistryValueInfo> _storage;

            /// <summary>
            /// The first read loads all values at once. Later registry changes made outside this
            /// view are not seen.
            /// </summary>
            private void CheckLoaded()
            {
                if (_storage == null)
                {
                    int valueCount;
                    int maxValueNameLength;
                    int maxVaueDataLength;

                    NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryInfoKeyW(_key._handle,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out valueCount,
                        out maxValueNameLength, out maxVaueDataLength, IntPtr.Zero, IntPtr.Zero));

                    _storage = new SortedDictionary<string, RegistryValueInfo>();
                    char[] nameBuffer = new char[maxValueNameLength + 1];
                    // The +1 keeps a value of maximum size from failing. The buffer is reused for
                    // every value.
                    byte[] dataBuffer = new byte[maxVaueDataLength + 1];

                    for (int index = 0; index < valueCount; index++)
                    {
                        int nameLength = nameBuffer.Length;
                        int dataLength = dataBuffer.Length;
                        RegistryValueType type;
                        NativeResult.ThrowOnWin32Error(NativeMethods.RegEnumValueW(_key._handle, index, nameBuffer, ref nameLength, IntPtr.Zero, out type, dataBuffer, ref dataLength));

                        string name = new string(nameBuffer, 0, nameLength);
                        // The segment points into the shared dataBuffer, so each entry's data
                        // depends on RegistryValueInfo keeping its own copy.
                        ArraySegment<byte> data = new ArraySegment<byte>(dataBuffer, 0, dataLength);
                        // Add throws on duplicate names, which the registry does not produce
                        // within one key.
                        _storage.Add(name, new RegistryValueInfo(name, data, type));
                    }
                }
            }

            public RegistryValueInfoDictionary(RegistryKey key)
            {
                _key = key;
            }

            #region IDictionary (typed)

            public bool ContainsKey(string key)
            {
                CheckLoaded();
                return _storage.ContainsKey(key);
            }

            public bool TryGetValue(string key, out RegistryValueInfo value)
            {
                CheckLoaded();
                return _storage.TryGetValue(key, out value);
            }

            public void Add(string key, RegistryValueInfo value)
            {
                // Null, None or null data turns Add into a delete, which throws if the value does
                // not exist.
                if (value == null || value.Type == RegistryValueType.None || value.Data == null)
                {
                    Remove(key);
                    return;
                }

                if (_storage != null)
                {
                    _storage[key] = value;
                }

                // A null name here writes the key's default value.
                NativeResult.ThrowOnWin32Error(NativeMethods.RegSetValueExW(_key._handle, key, IntPtr.Zero, value.Type, value.Data, value.Data.Length));
            }

            public bool Remove(string key)
            {
                // The registry is updated first, so if the delete fails the snapshot is left
                // unchanged.
                NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteValueW(_key._handle, key));

                // Returns true when nothing is loaded, because the native delete already
                // succeeded.
                return _storage != null ? _storage.Remove(key) : true;
            }

            public ICollection<string> Keys { get { CheckLoaded(); return _storage.Keys; } }

            public ICollection<RegistryValueInfo> Values { get { CheckLoaded(); return _storage.Values; } }

            public RegistryValueInfo this[string key]
            {
                get
                {
                    // The indexer always reads fresh from the registry, unlike TryGetValue, and
                    // refreshes the snapshot if one is loaded.
                    int length = 0;
                    NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryValueExW(_key._handle, key, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref length));

                    byte[] data = new byte[length];
                    RegistryValueType type;
                    NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryValueExW(_key._handle, key, IntPtr.Zero, out type, data, ref length));

                    ArraySegment<byte> dataSegment = new ArraySegment<byte>(data, 0, length);
                    RegistryValueInfo info = new RegistryValueInfo(key, dataSegment, type);

                    if (_storage != null)
                    {
                        _storage[key] = info;
                    }

                    return info;
                }
                set
                {
                    Add(key, value);
                }
            }

            #endregion
            #region ICollection (typed)

            public bool Contains(KeyValuePair<string, RegistryValueInfo> item)
            {
                CheckLoaded();
                // Only the name is compared; the value part of the item is ignored.
                return _storage.ContainsKey(item.Key);
            }

            public void Add(KeyValuePair<string, RegistryValueInfo> item)
            {
                Add(item.Key, item.Value);
            }

            public bool Remove(KeyValuePair<string, RegistryValueInfo> item)
            {
                return Remove(item.Key);
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public void CopyTo(KeyValuePair<string, RegistryValueInfo>[] array, int arrayIndex)
            {
                CheckLoaded();
                _storage.CopyTo(array, arrayIndex);
            }

            public int Count { get { CheckLoaded(); return _storage.Count; } }

            /// <summary>
            /// Based on the rights requested when the key was opened, not on the key's actual ACL.
            /// </summary>
            public bool IsReadOnly { get { return !_key._accessRights.HasFlag(RegistryAccessRights.SetValue); } }

            #endregion
            #region IEnumerable (typed)

            public IEnumerator<KeyValuePair<string, RegistryValueInfo>> GetEnumerator()
            {
                CheckLoaded();
                return _storage.GetEnumerator();
            }

            #endregion
            #region IEnumerable (untyped)

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                CheckLoaded();
                return _storage.GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// The same snapshot behavior as the typed view, with values converted to plain CLR
        /// objects.
        /// </summary>
        private sealed class RegistryValueDictionary : IDictionary<string, object>
        {
            private readonly RegistryKey _key;
            private SortedDictionary<string, object> _storage;

            private object ObjectFromInfo(RegistryValueInfo valueInfo)
            {
                switch (valueInfo.Type)
                {
                    case RegistryValueType.String:
                    case RegistryValueType.ExpandString:
                        return valueInfo.GetString();
                    case RegistryValueType.Binary:
                        // Binary data is returned as the info's Data array.
                        return valueInfo.Data;
                    case RegistryValueType.Int32LE:
                    case RegistryValueType.Int32BE:
                        // Both 32-bit byte orders go through the same GetInt32 call.
                        return valueInfo.GetInt32();
                    case RegistryValueType.MultiString:
                        return valueInfo.GetMultiString();
                    case RegistryValueType.Int64LE:
                        return valueInfo.GetInt64();
                    default:
                        // Types not handled here come back as null, so their presence shows up but
                        // their content does not.
                        return null;
                }
            }

            private RegistryValueInfo InfoFromObject(object value)
            {
                // Null means "remove" to Add.
                if (value == null) { return null; }

                Type type = value.GetType();
                if (type == typeof(int)) { return new RegistryValueInfo(null, (int)value); }
                if (type == typeof(long)) { return new RegistryValueInfo(null, (long)value); }
                // byte[] values are always written as Binary. A string is always written as
                // String, never ExpandString.
                if (type == typeof(byte[])) { return new RegistryValueInfo(null, (byte[])value, RegistryValueType.Binary); }
                if (type == typeof(string)) { return new RegistryValueInfo(null, (string)value, RegistryValueType.String); }
                if (type == typeof(string[])) { return new RegistryValueInfo(null, (string[])value); }
                // Unsupported CLR types give null, which makes Add delete the value instead of
                // writing it.
                return null;
            }

            private void CheckLoaded()
            {
                if (_storage == null)
                {
                    int valueCount;
                    int maxValueNameLength;
                    int maxVaueDataLength;

                    NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryInfoKeyW(_key._handle,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out valueCount,
                        out maxValueNameLength, out maxVaueDataLength, IntPtr.Zero, IntPtr.Zero));

                    _storage = new SortedDictionary<string, object>();
                    char[] nameBuffer = new char[maxValueNameLength + 1];
                    byte[] dataBuffer = new byte[maxVaueDataLength + 1];

                    for (int index = 0; index < valueCount; index++)
                    {
                        int nameLength = nameBuffer.Length;
                        int dataLength = dataBuffer.Length;
                        RegistryValueType type;
                        NativeResult.ThrowOnWin32Error(NativeMethods.RegEnumValueW(_key._handle, index, nameBuffer, ref nameLength, IntPtr.Zero, out type, dataBuffer, ref dataLength));

                        string name = new string(nameBuffer, 0, nameLength);
                        ArraySegment<byte> data = new ArraySegment<byte>(dataBuffer, 0, dataLength);
                        RegistryValueInfo info = new RegistryValueInfo(name, data, type);
                        _storage.Add(name, ObjectFromInfo(info));
                    }
                }
            }

            public RegistryValueDictionary(RegistryKey key)
            {
                _key = key;
            }

            #region IDictionary (typed)

            public bool ContainsKey(string key)
            {
                CheckLoaded();
                return _storage.ContainsKey(key);
            }

            public bool TryGetValue(string key, out object value)
            {
                CheckLoaded();
                return _storage.TryGetValue(key, out value);
            }

            public void Add(string key, object value)
            {
                RegistryValueInfo info = InfoFromObject(value);
                if (info == null)
                {
                    Remove(key);
                    return;
                }

                if (_storage != null)
                {
                    // The caller's object is cached as given, not a round-trip of the stored data.
                    _storage[key] = value;
                }

                NativeResult.ThrowOnWin32Error(NativeMethods.RegSetValueExW(_key._handle, key, IntPtr.Zero, info.Type, info.Data, info.Data.Length));
            }

            public bool Remove(string key)
            {
                NativeResult.ThrowOnWin32Error(NativeMethods.RegDeleteValueW(_key._handle, key));

                return _storage != null ? _storage.Remove(key) : true;
            }

            public ICollection<string> Keys { get { CheckLoaded(); return _storage.Keys; } }

            public ICollection<object> Values { get { CheckLoaded(); return _storage.Values; } }

            public object this[string key]
            {
                get
                {
                    int length = 0;
                    NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryValueExW(_key._handle, key, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref length));

                    byte[] data = new byte[length];
                    RegistryValueType type;
                    NativeResult.ThrowOnWin32Error(NativeMethods.RegQueryValueExW(_key._handle, key, IntPtr.Zero, out type, data, ref length));

                    ArraySegment<byte> dataSegment = new ArraySegment<byte>(data, 0, length);
                    RegistryValueInfo info = new RegistryValueInfo(key, dataSegment, type);
                    object value = ObjectFromInfo(info);

                    if (_storage != null)
                    {
                        _storage[key] = value;
                    }

                    return value;
                }
                set
                {
                    Add(key, value);
                }
            }

            #endregion
            #region ICollection (typed)

            public bool Contains(KeyValuePair<string, object> item)
            {
                CheckLoaded();
                return _storage.ContainsKey(item.Key);
            }

            public void Add(KeyValuePair<string, object> item)
            {
                Add(item.Key, item.Value);
            }

            public bool Remove(KeyValuePair<string, object> item)
            {
                return Remove(item.Key);
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
            {
                CheckLoaded();
                _storage.CopyTo(array, arrayIndex);
            }

            public int Count { get { CheckLoaded(); return _storage.Count; } }

            public bool IsReadOnly { get { return !_key._accessRights.HasFlag(RegistryAccessRights.SetValue); } }

            #endregion
            #region IEnumerable (typed)

            public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
            {
                CheckLoaded();
                return _storage.GetEnumerator();
            }

            #endregion
            #region IEnumerable (untyped)

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                CheckLoaded();
                return _storage.GetEnumerator();
            }

            #endregion
        }
    }
}
