using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using PathUtils;

namespace App.ProcessControl {
    public static class ContainerPicker {

        /// <summary>
        /// Displays Windows browser for Active Directory containers.
        /// </summary>
        /// 
        /// <param name="parent">IWin32Window; owner for the Browse dialog</param>
        /// 
        /// <param name="initialOUPathLDAP">string; LDAP formatted path appended to the root of the browser.
        /// EXAMPLE: DC=domain,DC=company,DC=com </param>
        /// 
        /// <param name="initialUsername">string; should be an LDAP fully qualified username
        /// EXAMPLE: CN=user,OU=organizational unit,DC=domain,DC=company,DC=com </param>
        /// 
        /// <param name="initialPassword">string; password string for the username specified in
        /// initialUsername. The credentials are only used if both username and password are given.</param>
        /// 
        /// <param name="selectedOU">string; OU chosen by the user
        /// EXAMPLE: OU=organizational unit,DC=domain,DC=company,DC=com</param>
        /// 
        public static Boolean BrowseForContainer(IWin32Window parent,
            string initialOUPathLDAP,
            string initialUsername,
            string initialPassword,
            out string selectedOU) {

            var info = new DsBrowseNative.BrowseInfo();
            info.StructSize = Marshal.SizeOf(typeof(DsBrowseNative.BrowseInfo));
            if (parent != null) {
                info.OwnerHandle = parent.Handle;
            }
            info.PathLength = 256;
            info.FilterFlags = 7;
            info.Flags = 0x190000;
            info.Root = string.Intern("RalviRio Server, Active Directory");
            info.PathBuffer = new String('\0', 256);
            if (initialOUPathLDAP != null) {
                info.Root = string.Intern("RalviRio Server, Active Directory: ") + initialOUPathLDAP;
            }
            if ((initialUsername != null) && (initialPassword != null)) {
                info.UserName = initialUsername;
                info.Password = initialPassword;
                info.Flags = info.Flags | 0xA00000;
            }

            DsBrowseNative.BrowseResult res = (DsBrowseNative.BrowseResult)DsBrowseNative.DsBrowseForContainerW(ref info);
            switch (res) {
                case DsBrowseNative.BrowseResult.Ok:
                    selectedOU = DelimitedText.NullIfEmpty(info.PathBuffer);
                    return true;

                case DsBrowseNative.BrowseResult.Cancelled:
                    selectedOU = null;
                    return true;

                default:
                    selectedOU = null;
                    return false;
            }
        }

        private static class DsBrowseNative {

            /// <summary>
            /// The DsBrowseForContainer function enables applications to display a container browser.
            /// Calling DsBrowseForContainer results in a call to LoadLibrary on dsuiext.dll.
            /// </summary>
            /// <returns>DSBR_OK Browse query succeeded. DSBR_CANCELLED User canceled the browse query. DSBR_ERROR A catastrophic error occurred.</returns>
            [DllImport("dsuiext.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 DsBrowseForContainerW(ref BrowseInfo info);

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct BrowseInfo {
                public Int32 StructSize;
                public IntPtr OwnerHandle;
                public String Caption;
                public String Title;
                public String Root;
                public String PathBuffer;
                public Int32 PathLength;
                public Int32 Flags;
                public IntPtr Callback;
                public IntPtr CallbackData;
                public Int32 FilterFlags;
                public String UserName;
                public String Password;
                public String Server;
                public Int32 Reserved;
            }

            public enum BrowseResult : int {
                Failed = -1,
                Ok = 1,
                Cancelled = 2
            }
        }
    }
}
