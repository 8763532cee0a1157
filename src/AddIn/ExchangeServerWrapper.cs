/*
 * Turns an Outlook address of type "EX" into its SMTP form. It resolves the address as a recipient
 * through the MAPI namespace and reads PR_SMTP_ADDRESS from the resolved address entry's raw MAPI
 * object. ConvertToSMTP drives the lookup and returns the input address unchanged whenever the
 * type differs, resolution fails, the read yields nothing or an exception is thrown.
 * GetMAPIProperty does the native work: it initializes MAPI, queries the COM object for an
 * interface, reads one property, and in a finally block releases the buffer and COM pointers it
 * obtained before uninitializing MAPI. One shared instance is exposed through Instance, and the
 * class keeps no other state.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvolin.CA.OutlookIntegration2003.AddIn
{
    /// <summary>
    /// Provide weapper which allow to access exchange server in different way
    /// </summary>
    public class ExchangeServerWrapper
    {
        /// <summary>
        /// Static instance of this class
        /// </summary>
        private static readonly ExchangeServerWrapper instance = new ExchangeServerWrapper();
        /// <summary>
        /// To check if the email address type is "EX"
        /// </summary>
        private const string EXCHANGESERVER = "EX";
        /// <summary>
        /// MAPI constant
        /// </summary>
        private const string MAPI = "MAPI";

        /// <summary>
        /// Get the unique instance
        /// </summary>
        public static ExchangeServerWrapper Instance
        {
            get
            {
                // The instance is built by the static field initializer and the constructor is
                // private, so every caller gets the same object.
                return instance;
            }
        }

        /// <summary>
        /// Prevents a default instance of the ExchangeServerWrapper class from being created
        /// </summary>
        private ExchangeServerWrapper()
        {
        }

        /// <summary>
        /// Convert EXCHANGE server address to SMTP address.
        /// </summary>
        /// <param name="application">Outlook Application object</param>
        /// <param name="emailAddressType">sender email address type</param>
        /// <param name="emailAddress">sender email address</param>
        /// <returns>a smtp email address</returns>
        public string ConvertToSMTP(Microsoft.Office.Interop.Outlook._Application application, string emailAddressType, string emailAddress)
        {
            try
            {
                // Only addresses whose type is exactly "EX" (ordinal, case-sensitive comparison)
                // are converted; for example an "SMTP" type skips straight to returning
                // emailAddress as given.
                if (emailAddressType == EXCHANGESERVER)
                {
                    ////Public email address format is /O=ORGANIZATION/OU=SITE/CN=RECIPIENTS/CN=3066C520BD134BDFBD241AC3575DAF65-707095656
                    Microsoft.Office.Interop.Outlook.Recipient recip = application.GetNamespace(MAPI).CreateRecipient(emailAddress);
                    // Resolve must succeed before AddressEntry is read; an unresolved recipient
                    // falls through to the fallback return at the end.
                    if (recip.Resolve())
                    {
                        string emailAddrMapi = GetMAPIProperty(recip.AddressEntry.MAPIOBJECT);
                        // An empty result from GetMAPIProperty means the property could not be
                        // read, so the original address is returned instead.
                        if (!string.IsNullOrEmpty(emailAddrMapi))
                        {
                            Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
                            return emailAddrMapi;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed, so the caller still receives the original
                // address rather than an exception.
                Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
            }

            return emailAddress;
        }

        /// <summary>
        /// Get Email PR_SMTP_ADDRESS property from MAPI object.
        /// </summary>
        /// <param name="oMAPIObject">SMTP address object</param>
        /// <returns>string Email</returns>
        public static string GetMAPIProperty(object oMAPIObject)
        {
            // A null object yields an empty string without initializing MAPI, so no cleanup is
            // needed on this path.
            if (oMAPIObject == null)
            {
                Lorvolin.LoggerIF.ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), "MAPI object is null");
                Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
                return string.Empty;
            }

            string email = string.Empty;
            IntPtr propValue = IntPtr.Zero;
            IntPtr comObj = IntPtr.Zero;
            IntPtr entryProp = IntPtr.Zero;
            uint entryPropId = 972947486; // PR_SMTP_ADDRESS
            try
            {
                // MAPI is initialized before any native call and paired with MAPIUninitialize in
                // the finally block, which runs on every exit path including the early returns
                // below.
                Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.MAPIInitialize(IntPtr.Zero);
                comObj = Marshal.GetIUnknownForObject(oMAPIObject);
                Guid iid = new Guid("00020303-0000-0000-C000-000000000046");
                // QueryInterface returns a nonzero HRESULT on failure; the early return still runs
                // the finally block, which releases comObj.
                if (0 != Marshal.QueryInterface(comObj, ref iid, out entryProp))
                {
                    Lorvolin.LoggerIF.ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), "Fail to get property");
                    Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
                    return string.Empty;
                }

                try
                {
                    // On success HrGetOneProp stores a MAPI-allocated buffer in propValue, which
                    // the finally block frees with MAPIFreeBuffer; a zero pointer afterward means
                    // no value came back.
                    Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.HrGetOneProp(entryProp, entryPropId, ref propValue);
                    if (propValue == IntPtr.Zero)
                    {
                        Lorvolin.LoggerIF.ErrorLog.Instance.Warning(System.Reflection.MethodBase.GetCurrentMethod(), "Fail to get the field from the MAPI property");
                        Lorvolin.LoggerIF.DebugLog.Instance.Exit(System.Reflection.MethodBase.GetCurrentMethod());
                        return string.Empty;
                    }

                    Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.SPropValue mapiResult = (Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.SPropValue)Marshal.PtrToStructure(propValue, typeof(Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.SPropValue));
                    // The Value field is read as a pointer to an ANSI string; an exception here is
                    // caught locally, so cleanup still runs and the empty initial value of email
                    // is returned.
                    email = Marshal.PtrToStringAnsi(new IntPtr(mapiResult.Value));
                }
                catch (System.Exception ex)
                {
                    Lorvolin.LoggerIF.ErrorLog.Instance.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message, ex);
                }
            }
            finally
            {
                if (propValue != IntPtr.Zero)
                {
                    Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.MAPIFreeBuffer(propValue);
                }

                // GetIUnknownForObject and a successful QueryInterface each add a COM reference,
                // so each non-zero pointer is released once here.
                if (entryProp != IntPtr.Zero)
                {
                    Marshal.Release(entryProp);
                }

                if (comObj != IntPtr.Zero)
                {
                    Marshal.Release(comObj);
                }

                Lorvolin.CA.OutlookIntegrationCommon.Win32Interop.UnsafeNativeMethods.MAPIUninitialize();
            }

            return email;
        }
    }
}
