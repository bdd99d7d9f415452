/*
 * Managed wrapper over a COM directory object, either local or, through SetComputer, on a named
 * computer, that lists, opens, creates and removes named children. Children come back as
 * DirectoryItem objects built from the COM item and its name. The interface GUIDs they use are
 * computed once from the interop types in the static constructor. Open, create and remove turn COM
 * failures into null or false. CreateChild throws only when the name already exists. Dispose
 * releases the COM object, and no other member may be used after it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ComDirectory
{
    public class DirectoryWrapper : IDisposable
    {
        static DirectoryWrapper()
        {
            ItemInterfaceGuid = Marshal.GenerateGuidForType(typeof(ComInterop.IDirectoryItem));
            ContainerInterfaceGuid = Marshal.GenerateGuidForType(typeof(ComInterop.IDirectoryContainer));
        }

        public DirectoryWrapper(string computer)
            : this()
        {
            _directory.SetComputer(computer);
        }

        public DirectoryWrapper()
        {
            _directory = (ComInterop.IDirectory)new ComInterop.DirectoryClass();
        }

        /// <summary>
        /// Returns a copy of source with additional empty slots at the end. GetChildNames calls it
        /// once per batch, so each batch copies every name gathered so far.
        /// </summary>
        private string[] GrowArray(string[] source, uint additional)
        {
            string[] temp = new string[source.Length + additional];

            for (int i = 0; i < source.Length; i++)
            {
                temp[i] = source[i];
            }
            return temp;
        }

        public string[] GetChildNames()
        {
            uint count;
            IntPtr buffer;
            string[] result = new string[0];
            int file_count = 0;

            ComInterop.IEnumNames names;
            _directory.EnumChildren(out names);
            // Names arrive in batches of up to 10. The loop ends when Next returns a failure
            // HRESULT or an empty batch.
            while (names.Next((uint)10, out buffer, out count) >= 0 && count > 0)
            {
                result = GrowArray(result, count);
                while (count > 0)
                {
                    // The batch is an array of pointers to native strings, read from last to
                    // first, so names within one batch land reversed: pointers p0, p1, p2 are
                    // stored as p2, p1, p0. Each string is freed after it is copied, and the
                    // pointer array is freed after the batch.
                    IntPtr cur = System.Runtime.InteropServices.Marshal.ReadIntPtr(buffer, (int)(--count * IntPtr.Size));
                    result[file_count++] = Marshal.PtrToStringUni(cur);
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(cur);
                }
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(buffer);
            }
            return result;
        }

        public DirectoryItem CreateChild(string name)
        {
            // An existing child is released before throwing so the COM reference taken by the
            // lookup is not left open. This exception is raised outside the try, so it reaches the
            // caller.
            DirectoryItem existing = FindChild(name);
            if (existing != null)
            {
                existing.Release();
                throw new ArgumentException(string.Intern(StringResources.StringLookup.GetString("", 624935566)) + name + string.Intern(StringResources.StringLookup.GetString("", 572362889)));
            }
            try
            {
                object instance;
                _directory.CreateChild(name, ref ContainerInterfaceGuid, ref ItemInterfaceGuid, out instance);
                ComInterop.IDirectoryItem item = (ComInterop.IDirectoryItem)instance;
                return new DirectoryItem(item, name);
            }
            catch
            {
                // Any failure of the COM create call or of the cast yields null instead of an
                // exception.
                return null;
            }
        }

        public bool TryRemove(string name)
        {
            try
            {
                _directory.RemoveChild(name);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any failure, including a missing child, yields null. CreateChild treats null as "name is
        /// free".
        /// </summary>
        public DirectoryItem FindChild(string name)
        {
            try
            {
                object instance;
                _directory.OpenChild(name, ref ItemInterfaceGuid, out instance);
                ComInterop.IDirectoryItem item = (ComInterop.IDirectoryItem)instance;
                return new DirectoryItem(item, name);
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            Marshal.ReleaseComObject(_directory);
            _directory = null;
        }

        internal static Guid ItemInterfaceGuid;
        internal static Guid ContainerInterfaceGuid;
        private ComInterop.IDirectory _directory;
    }
}
