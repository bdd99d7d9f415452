/*
 * Windows Forms data object that offers one virtual file under a given name for transfer, without
 * creating a file on disk. The constructor stores a descriptor stream that describes a single file
 * with a progress-UI flag. It also registers the contents format with no data. Contents are
 * produced only when GetData is asked for the matching format. The callback then writes the file's
 * bytes into a new MemoryStream, which replaces the stored data. The nested classes give the
 * descriptor's sequential layout and are serialized through StreamCopier.WriteStruct.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;
using Logging;

namespace FileTransfer
{
    public class FileDataObject : DataObject, System.Runtime.InteropServices.ComTypes.IDataObject
    {
        public delegate void MaterializeCallback(Stream stream);

        private string _fileName;
        private MaterializeCallback _materializeCallback;

        public FileDataObject(string fileName, MaterializeCallback materializeCallback)
        {
            _fileName = fileName;
            _materializeCallback = materializeCallback;

            Log.Debug("constructor");
            SetData(string.Intern(StringResources.StringLookup.GetString("", 1181907506)), CreateFileGroupDescriptor());
            Log.Debug("after Setting FileGroupDescriptorW");
            // Registers the contents format with no bytes yet; the real stream is supplied later
            // by GetData.
            SetData(string.Intern(StringResources.StringLookup.GetString("", 1305012591)), (Stream)null);
            Log.Debug("after Setting FileContents=null");
        }

        public override Object GetData(String format, Boolean autoConvert)
        {
            Log.Debug("GetData", format, autoConvert);

            // Ordinal, case-insensitive match. Each matching request runs the callback again and
            // stores a fresh stream before the base class returns it.
            if (string.Compare(format, string.Intern(StringResources.StringLookup.GetString("", 279968157)),
                    StringComparison.OrdinalIgnoreCase) == 0)
            {
                SetData(string.Intern(StringResources.StringLookup.GetString("", 200671001)), CreateFileContents());
            }

            return base.GetData(format, autoConvert);
        }

        private MemoryStream CreateFileGroupDescriptor()
        {
            FileGroupHeader header = new FileGroupHeader();
            // The group holds exactly one descriptor, so the count written ahead of it is 1.
            header.Count = 1;

            FileDescriptor file = new FileDescriptor();
            file.Flags = 0x00004000; // FD_PROGRESSUI
            file.FileName = _fileName;

            // do not dispose, will be done by calling method
            MemoryStream st = new MemoryStream();

            // Header and descriptor are written back to back, giving a count followed by the
            // descriptor array. Every descriptor field other than Flags and FileName stays at
            // zero.
            PathUtils.StreamCopier.WriteStruct(st, header);
            PathUtils.StreamCopier.WriteStruct(st, file);

            return st;
        }

        private MemoryStream CreateFileContents()
        {
            Log.Debug("returning memorystream for FileContents");

            // The callback gets an empty stream and must write the complete file contents before
            // returning. The stream is returned as the callback leaves it.
            MemoryStream st = new MemoryStream();
            _materializeCallback(st);
            return st;
        }


        /// <summary>
        /// Holds only the descriptor count, written immediately before the descriptors.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class FileGroupHeader
        {
            // Let's play it safe and design this to fit nicely in any reasonable alignment/packing pattern
            public UInt32 Count;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private sealed class FileDescriptor
        {
            // Don't use typeof(UInt32)) for 16 and 32 bit fields - will cause problem with Marshal.OffsetOf().
            public UInt32 Flags;
            public Guid ClassId;
            public NativeSize Size;
            public NativePoint Point;
            public UInt32 Attributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public UInt32 FileSizeHigh;
            public UInt32 FileSizeLow;
            /// <summary>
            /// The name is marshalled into a fixed 260-character Unicode buffer inside the
            /// descriptor.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String FileName;
        }

        /// <summary>
        /// Width and height pair embedded in the descriptor; it is left at zero here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class NativeSize
        {
            public Int32 Width;
            public Int32 Height;
        }

        [StructLayout(LayoutKind.Sequential)]
        private sealed class NativePoint
        {
            public Int32 X;
            public Int32 Y;
        }
    }
}
