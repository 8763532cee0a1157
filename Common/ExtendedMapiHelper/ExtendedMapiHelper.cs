using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Lorvolin.CA.OutlookIntegrationCommon.Win32Interop;
using Lorvolin.LoggerIF;

namespace Lorvolin.CA.ExtendedMapiHelper
{
    /// <summary>
    /// Reads a mail's internet headers through Extended MAPI.
    /// </summary>
    public class ExtendedMapiHelper
    {
        #region Private Attributes
        /// <summary>PR_TRANSPORT_MESSAGE_HEADERS (PT_STRING8).</summary>
        private const uint PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E;
        /// <summary>IID_IMAPIProp.</summary>
        private static readonly Guid IID_IMAPIProp = new Guid("00020303-0000-0000-C000-000000000046");
        private static readonly ExtendedMapiHelper instance = new ExtendedMapiHelper();
        #endregion

        #region Constructors
        private ExtendedMapiHelper()
        {
        }
        #endregion

        #region Public methods
        public static ExtendedMapiHelper Instance()
        {
            return instance;
        }

        /// <summary>
        /// The value of the named internet header of a mail (name compared case-insensitively,
        /// folded lines joined), or an empty string when the mail or the header is missing.
        /// </summary>
        /// <param name="mapiObject">the mail's MAPIOBJECT</param>
        /// <param name="header">the header name, e.g. "X-Mailer"</param>
        public string ReadMessageHeader(object mapiObject, string header)
        {
            DebugLog.Instance.Enter(MethodBase.GetCurrentMethod());

            string value = string.Empty;
            try
            {
                if (mapiObject != null && !string.IsNullOrEmpty(header))
                {
                    value = FindHeader(ReadTransportMessageHeaders(mapiObject), header);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Error(MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            DebugLog.Instance.Exit(MethodBase.GetCurrentMethod());
            return value;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// PR_TRANSPORT_MESSAGE_HEADERS of the MAPI object, or empty when it has none.
        /// </summary>
        private static string ReadTransportMessageHeaders(object mapiObject)
        {
            string headers = string.Empty;
            IntPtr unknown = IntPtr.Zero;
            IntPtr mapiProp = IntPtr.Zero;
            IntPtr propValue = IntPtr.Zero;

            UnsafeNativeMethods.MAPIInitialize(IntPtr.Zero);
            try
            {
                unknown = Marshal.GetIUnknownForObject(mapiObject);
                Guid iid = IID_IMAPIProp;
                if (Marshal.QueryInterface(unknown, ref iid, out mapiProp) != 0 || mapiProp == IntPtr.Zero)
                {
                    ErrorLog.Instance.Warning(MethodBase.GetCurrentMethod(), "The MAPI object has no IMAPIProp");
                    return headers;
                }

                if (UnsafeNativeMethods.HrGetOneProp(mapiProp, PR_TRANSPORT_MESSAGE_HEADERS, ref propValue) == 0 && propValue != IntPtr.Zero)
                {
                    UnsafeNativeMethods.SPropValue value = (UnsafeNativeMethods.SPropValue)Marshal.PtrToStructure(propValue, typeof(UnsafeNativeMethods.SPropValue));
                    headers = Marshal.PtrToStringAnsi(new IntPtr(value.Value)) ?? string.Empty;
                }
            }
            finally
            {
                if (propValue != IntPtr.Zero)
                {
                    UnsafeNativeMethods.MAPIFreeBuffer(propValue);
                }
                if (mapiProp != IntPtr.Zero)
                {
                    Marshal.Release(mapiProp);
                }
                if (unknown != IntPtr.Zero)
                {
                    Marshal.Release(unknown);
                }
                UnsafeNativeMethods.MAPIUninitialize();
            }
            return headers;
        }

        /// <summary>
        /// The first header with the given name in "Name: value" lines; a line that starts with a
        /// blank or a tab continues the previous header.
        /// </summary>
        private static string FindHeader(string headers, string name)
        {
            string current = null;
            bool found = false;
            using (StringReader reader = new StringReader(headers))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                    {
                        if (found)
                        {
                            current += " " + line.Trim();
                        }
                        continue;
                    }
                    if (found)
                    {
                        break;
                    }

                    int colon = line.IndexOf(':');
                    if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        found = true;
                        current = line.Substring(colon + 1).Trim();
                    }
                }
            }
            return found ? current.Trim() : string.Empty;
        }
        #endregion
    }
}

namespace ExtendedMapiHelper
{
    // ContactItem.cs imports this global namespace ("using ExtendedMapiHelper;"); its calls bind to
    // Lorvolin.CA.ExtendedMapiHelper. A namespace exists in a referenced assembly only through a
    // type, hence this internal marker.
    internal static class NamespaceMarker
    {
    }
}
