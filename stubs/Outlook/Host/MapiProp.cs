// Stand-in for Outlook 2003's MAPI objects behind MailItem.MAPIOBJECT and AddressEntry.MAPIOBJECT: a managed
// object with MAPI's COM interface IMAPIProp, called through its vtable by the MAPI32.DLL stand-in
// (stubs/MAPI, HrGetOneProp). Only GetProps does work.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OutlookHost
{
    /// <summary>
    /// MAPI's IMAPIProp. After IUnknown the vtable holds GetLastError, SaveChanges, GetProps
    /// (slot 5); the later methods are not declared, nobody calls them.
    /// </summary>
    [ComVisible(true)]
    [Guid("00020303-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMAPIProp
    {
        [PreserveSig]
        int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError);

        [PreserveSig]
        int SaveChanges(uint ulFlags);

        /// <summary>
        /// lpPropTagArray points to { uint cValues; uint tags[cValues] }. The result is one block
        /// from Marshal.AllocHGlobal (malloc): the SPropValue array (16 bytes each: tag, pad,
        /// pointer to an ANSI string) followed by the strings, so one free() releases it.
        /// </summary>
        [PreserveSig]
        int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);
    }

    /// <summary>
    /// Answers PR_TRANSPORT_MESSAGE_HEADERS (a mail's internet headers) and PR_SMTP_ADDRESS (an
    /// address entry's SMTP address); a property it does not have comes back as PT_ERROR with
    /// MAPI_E_NOT_FOUND, and GetProps then returns MAPI_W_ERRORS_RETURNED.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class MapiPropObject : IMAPIProp
    {
        internal const uint PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E;
        internal const uint PR_SMTP_ADDRESS = 0x39FE001E;
        private const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
        private const int MAPI_E_NO_SUPPORT = unchecked((int)0x80040102);
        private const int MAPI_W_ERRORS_RETURNED = 0x00040380;
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private readonly string transportHeaders;
        private readonly string smtpAddress;

        internal MapiPropObject(string transportHeaders, string smtpAddress)
        {
            this.transportHeaders = transportHeaders;
            this.smtpAddress = smtpAddress;
        }

        public int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError)
        {
            lppMAPIError = IntPtr.Zero;
            return MAPI_E_NO_SUPPORT;
        }

        public int SaveChanges(uint ulFlags)
        {
            return 0;
        }

        public int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray)
        {
            lpcValues = 0;
            lppPropArray = IntPtr.Zero;
            if (lpPropTagArray == IntPtr.Zero)
            {
                return E_INVALIDARG;
            }

            int count = Marshal.ReadInt32(lpPropTagArray);
            uint[] tags = new uint[count];
            byte[][] strings = new byte[count][];
            int size = 16 * count;
            for (int i = 0; i < count; i++)
            {
                tags[i] = unchecked((uint)Marshal.ReadInt32(lpPropTagArray, 4 + 4 * i));
                string value = tags[i] == PR_TRANSPORT_MESSAGE_HEADERS ? transportHeaders
                             : tags[i] == PR_SMTP_ADDRESS ? smtpAddress
                             : null;
                if (value != null)
                {
                    strings[i] = Encoding.Default.GetBytes(value + "\0");
                    size += strings[i].Length;
                }
            }

            IntPtr block = Marshal.AllocHGlobal(size);
            int offset = 16 * count;
            int result = 0;
            for (int i = 0; i < count; i++)
            {
                IntPtr entry = block + 16 * i;
                Marshal.WriteInt32(entry, 4, 0);
                if (strings[i] != null)
                {
                    Marshal.WriteInt32(entry, 0, unchecked((int)tags[i]));
                    Marshal.WriteIntPtr(entry, 8, block + offset);
                    Marshal.Copy(strings[i], 0, block + offset, strings[i].Length);
                    offset += strings[i].Length;
                }
                else
                {
                    Marshal.WriteInt32(entry, 0, unchecked((int)((tags[i] & 0xFFFF0000) | 0x000A)));
                    Marshal.WriteInt64(entry, 8, unchecked((uint)MAPI_E_NOT_FOUND));
                    result = MAPI_W_ERRORS_RETURNED;
                }
            }
            lpcValues = (uint)count;
            lppPropArray = block;
            return result;
        }
    }
}
