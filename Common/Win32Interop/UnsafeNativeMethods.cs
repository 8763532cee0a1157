using System;
using System.Runtime.InteropServices;

namespace Lorvolin.CA.OutlookIntegrationCommon.Win32Interop
{
    /// <summary>
    /// Extended MAPI entry points of MAPI32.DLL (on Linux the stand-in libMAPI32.DLL.so beside the
    /// assemblies, built from stubs/MAPI/mapi.c).
    /// </summary>
    public static class UnsafeNativeMethods
    {
        /// <summary>
        /// One MAPI property value: tag, padding and the 8-byte value (for a string property a
        /// pointer to the string).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SPropValue
        {
            public uint ulPropTag;
            public uint dwAlignPad;
            public long Value;
        }

        [DllImport("MAPI32.DLL")]
        public static extern int MAPIInitialize(IntPtr lpMapiInit);

        [DllImport("MAPI32.DLL")]
        public static extern void MAPIUninitialize();

        /// <summary>
        /// Reads one property of an IMAPIProp; ppProp gets a buffer to free with MAPIFreeBuffer, or
        /// stays zero when the property is missing.
        /// </summary>
        [DllImport("MAPI32.DLL")]
        public static extern int HrGetOneProp(IntPtr pmp, uint ulPropTag, ref IntPtr ppProp);

        [DllImport("MAPI32.DLL")]
        public static extern uint MAPIFreeBuffer(IntPtr lpBuffer);
    }
}
