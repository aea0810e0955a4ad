/*
 * Reads single MAPI properties from the MAPI COM objects behind Outlook objects. Each reader takes
 * the object's IUnknown, queries for IMAPIProp and calls HrGetOneProp to get a native SPropValue
 * buffer. It copies the needed value out, then frees the buffer with MAPIFreeBuffer and releases
 * both interface pointers in a finally block. HrGetOneProp and MAPIFreeBuffer are bound at runtime
 * to the 32-bit or 64-bit MAPI32 entry points. The string and long readers decode the SPropValue
 * union directly, while the byte-array and string-array readers share GetPropertiesByArray, which
 * reads the union as a count plus a pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SelveNor
{
    internal static class MAPIComHelper
    {
        /// <summary>
        /// COM interface identifiers as GUID strings; of these, the readers below query only
        /// IID_IMAPIProp.
        /// </summary>
        const string IID_IMAPISession = "00020300-0000-0000-C000-000000000046"; 
        const string IID_IMAPIProp = "00020303-0000-0000-C000-000000000046";
        const string IID_IMAPITable = "00020301-0000-0000-C000-000000000046";
        const string IID_IMAPIMsgStore = "00020306-0000-0000-C000-000000000046";
        const string IID_IMAPIFolder = "0002030C-0000-0000-C000-000000000046";
        const string IID_IMAPISpoolerService = "0002031E-0000-0000-C000-000000000046";
        const string IID_IMAPIStatus = "0002031E-0000-0000-C000-000000000046";
        const string IID_IMessage = "00020307-0000-0000-C000-000000000046";
        const string IID_IAddrBook = "00020309-0000-0000-C000-000000000046";
        const string IID_IProfSect = "00020304-0000-0000-C000-000000000046";
        const string IID_IMAPIContainer = "0002030B-0000-0000-C000-000000000046";
        const string IID_IABContainer = "0002030D-0000-0000-C000-000000000046";
        const string IID_IMsgServiceAdmin = "0002031D-0000-0000-C000-000000000046";
        const string IID_IProfAdmin = "0002031C-0000-0000-C000-000000000046";
        const string IID_IMailUser = "0002030A-0000-0000-C000-000000000046";
        const string IID_IDistList = "0002030E-0000-0000-C000-000000000046";
        const string IID_IAttachment = "00020308-0000-0000-C000-000000000046";
        const string IID_IMAPIControl = "0002031B-0000-0000-C000-000000000046"; 
        const string IID_IMAPILogonRemote = "00020346-0000-0000-C000-000000000046";
        const string IID_IMAPIForm = "00020327-0000-0000-C000-000000000046";

        const int S_OK = 0;
        /// <summary>
        /// Property tags that callers pass as uiPropertyTag. By the MAPI standard, the low 16 bits
        /// of a tag give the value type and the high 16 bits give the property id.
        /// </summary>
        public const int PR_ATTACH_CONTENT_ID_W = 0x3712001F;
        public const int PR_ATTACH_SIZE = 0x0E200003;
        public const int PR_ATTACH_LONG_PATHNAME = 0x370D001E;
        public const int PR_ATTACH_METHOD = 0x37050003;
        public const uint PR_SMTP_ADDRESS = 0x39FE001E;
        public const uint PR_OBJECT_TYPE = 0x0FFE0003;
        public const uint PR_EMS_AB_PROXY_ADDRESSES = 0x800F101E;
        public const uint PR_SEARCH_KEY = 0x300B0102;
        public const uint PR_MESSAGE_FLAGS = 0x0E070003;
        public const uint MSGFLAG_UNSENT = 0x00000008;
        public const uint MAPI_DISTLIST = 8;
        public const uint MAPI_MAILUSER = 6;
        public const uint PR_ATTACH_PATHNAME = 0x3708001F;
        public const uint PR_ORIGINAL_DISPLAYNAME = 0x3A13001E;

        // utilities to make memory reading/writing (and dll calling) x86/x64 agnostic

        [DllImport("MAPI32.DLL", EntryPoint = "HrSetOneProp@8", CharSet = CharSet.Ansi)]
        private static extern void HrSetOneProp(IntPtr pmp, IntPtr pprop);

        private static void HrGetOneProp(IntPtr pmp, uint ulPropTag, out IntPtr ppProp)
        {
            if (Environment.Is64BitProcess)
            {
                NativeMethods.HrGetOneProp64(pmp, ulPropTag, out ppProp);
            }
            else
            {
                NativeMethods.HrGetOneProp32(pmp, ulPropTag, out ppProp);
            }
        }

        /// <summary>
        /// Frees a buffer returned by HrGetOneProp; it must be called once per non-zero buffer.
        /// </summary>
        private static void MAPIFreeBuffer(IntPtr lpBuffer)
        {
            if (Environment.Is64BitProcess)
            {
                NativeMethods.MAPIFreeBuffer64(lpBuffer);
            }
            else
            {
                NativeMethods.MAPIFreeBuffer32(lpBuffer);
            }
        }

        [ComVisible(false)]
        private struct LPArray
        {
            /// <summary>
            /// Count followed by a pointer, the form the SPropValue union takes for binary and
            /// multi-valued properties.
            /// </summary>
            public uint cValues;
            public IntPtr ObjectPtr;
        }

        [ComVisible(false)]
        private struct SPropValue
        {
            public uint ulPropTag;
            /// <summary>
            /// Padding so that Value starts 8 bytes in, where the native union sits on both 32-bit
            /// and 64-bit builds.
            /// </summary>
            public uint dwAlignPad;
            /// <summary>
            /// The 8-byte union read raw; each reader decides whether it holds a number or a
            /// pointer.
            /// </summary>
            public long Value;
        };

        [ComVisible(false)]
        private struct SPropValueLPArray
        {
            public uint ulPropTag;
            public uint dwAlignPad;
            public LPArray Array;
        };

        /// <summary>
        /// Copies cValues bytes from the property's data pointer, so it suits binary properties.
        /// Returns null when the property can't be read.
        /// </summary>
        public static byte[] GetMAPIPropertyMemArray(object oMAPIObject, uint uiPropertyTag)
        {
            // Returning from inside the foreach disposes the iterator, which runs
            // GetPropertiesByArray's finally block and frees the native buffer.
            foreach (var item in GetPropertiesByArray(oMAPIObject, uiPropertyTag))
            {
                uint cValues = item.cValues;
                byte[] array = new byte[cValues];
                for (int i = 0; i < cValues; ++i)
                {
                    array[i] = Marshal.ReadByte(item.ObjectPtr, i);
                }

                return array;
            }

            return null;
        }

        /// <summary>
        /// Reads cValues pointers spaced IntPtr.Size apart and converts each to an ANSI string. For
        /// example, element 2 sits at offset 16 in a 64-bit process and at offset 8 in a 32-bit
        /// one.
        /// </summary>
        public static string[] GetMAPIPropertyArray(object oMAPIObject, uint uiPropertyTag)
        {
            foreach (var item in GetPropertiesByArray(oMAPIObject, uiPropertyTag))
            {
                uint cValues = item.cValues;
                string[] array = new string[cValues];
                for (int i = 0; i < cValues; ++i)
                {
                    IntPtr pointer = Marshal.ReadIntPtr(item.ObjectPtr, IntPtr.Size*i);
                    array[i] = Marshal.PtrToStringAnsi(pointer);
                }

                return array;
            }

            return null;
        }

        /// <summary>
        /// Iterator that yields at most one LPArray, pointing into the native buffer. The caller
        /// must copy the data before the iteration ends, because the finally block frees the buffer
        /// at that point. An empty sequence means null object, no IMAPIProp, no buffer or an
        /// exception.
        /// </summary>
        private static IEnumerable<LPArray> GetPropertiesByArray(object oMAPIObject, uint uiPropertyTag)
        {
            if (oMAPIObject != null)
            {
                IntPtr pBuf = IntPtr.Zero;
                IntPtr unknownForObject = IntPtr.Zero;
                IntPtr propIntPtr = IntPtr.Zero;
                try
                {
                    unknownForObject = Marshal.GetIUnknownForObject(oMAPIObject);
                    Guid IID_PROP = new Guid(IID_IMAPIProp);
                    if (S_OK == Marshal.QueryInterface(unknownForObject, ref IID_PROP, out propIntPtr))
                    {
                        // The value is kept in a nullable and yielded after the inner try: C#
                        // doesn't allow a yield return inside a try that has a catch clause.
                        LPArray? prop = null;
                        try
                        {
                            HrGetOneProp(propIntPtr, uiPropertyTag, out pBuf);
                            if (pBuf != IntPtr.Zero)
                            {
                                var spropValue = (SPropValueLPArray)Marshal.PtrToStructure(pBuf, typeof(SPropValueLPArray));
                                prop = spropValue.Array;
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (prop != null)
                        {
                            yield return prop.Value;
                        }
                    }
                }
                finally
                {
                    if (pBuf != IntPtr.Zero)
                    {
                        MAPIFreeBuffer(pBuf);
                    }

                    if (propIntPtr != IntPtr.Zero)
                    {
                        Marshal.Release(propIntPtr);
                    }

                    if (unknownForObject != IntPtr.Zero)
                    {
                        Marshal.Release(unknownForObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the property as an ANSI string taken from the pointer in the union. It returns
        /// an empty string for a null object, a missing IMAPIProp, a missing buffer, or an
        /// exception while reading.
        /// </summary>
        public static string GetMAPIProperty(object oMAPIObject, uint uiPropertyTag)
        {
            if (null == oMAPIObject)
            {
                return "";
            }

            String strResult = "";
            IntPtr pBuf = IntPtr.Zero;
            IntPtr pUnk = IntPtr.Zero;
            IntPtr pProp = IntPtr.Zero;
            try
            {
                pUnk = Marshal.GetIUnknownForObject(oMAPIObject);
                Guid IID_PROP = new Guid(IID_IMAPIProp);
                // The early returns inside try still pass through the finally, so pUnk is released
                // even when the query fails.
                if (Marshal.QueryInterface(pUnk, ref IID_PROP, out pProp) != S_OK)
                {
                    return "";
                }

                try
                {
                    HrGetOneProp(pProp, uiPropertyTag, out pBuf);
                    if (pBuf == IntPtr.Zero)
                    {
                        return "";
                    }
                    var s = ((SPropValue)Marshal.PtrToStructure(pBuf, typeof(SPropValue)));
                    strResult = Marshal.PtrToStringAnsi(new IntPtr(s.Value));
                }
                catch (Exception)
                {
                }

            }
            finally
            {
                if (pBuf != IntPtr.Zero)
                {
                    MAPIFreeBuffer(pBuf);
                }
                if (pProp != IntPtr.Zero)
                {
                    Marshal.Release(pProp);
                }

                if (pUnk != IntPtr.Zero)
                {
                    Marshal.Release(pUnk);
                }
            }
            return strResult;
        }

        /// <summary>
        /// Returns defValue on the same failure cases where GetMAPIProperty returns an empty
        /// string. Otherwise the union is read as a number.
        /// </summary>
        public static long GetMAPIPropertyLong(object oMAPIObject, uint uiPropertyTag, long defValue)
        {
            if (null == oMAPIObject)
            {
                return defValue;
            }

            long result = defValue;
            IntPtr pBuf = IntPtr.Zero;
            IntPtr pUnk = IntPtr.Zero;
            IntPtr pProp = IntPtr.Zero;
            try
            {
                pUnk = Marshal.GetIUnknownForObject(oMAPIObject);
                Guid iidProp = new Guid(IID_IMAPIProp);
                if (Marshal.QueryInterface(pUnk, ref iidProp, out pProp) != S_OK)
                {
                    return defValue;
                }

                try
                {
                    HrGetOneProp(pProp, uiPropertyTag, out pBuf);
                    if (pBuf == IntPtr.Zero)
                    {
                        return defValue;
                    }
                    var s = ((SPropValue)Marshal.PtrToStructure(pBuf, typeof(SPropValue)));
                    // The 8-byte union is returned as is, except for PT_LONG tags such as
                    // PR_ATTACH_SIZE, where the property occupies only the low 4 bytes.
                    result = (uiPropertyTag & 0xFFFF) == 0x0003 ? (int)s.Value : s.Value;
                }
                catch (Exception)
                {
                }

            }
            finally
            {
                if (pBuf != IntPtr.Zero)
                {
                    MAPIFreeBuffer(pBuf);
                }
                if (pProp != IntPtr.Zero)
                {
                    Marshal.Release(pProp);
                }

                if (pUnk != IntPtr.Zero)
                {
                    Marshal.Release(pUnk);
                }
            }
            return result;
        }

        /// <summary>
        /// Raw MAPI32 imports, split by export name because the 32-bit exports are decorated and
        /// the 64-bit ones are not.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("MAPI32.DLL", EntryPoint= "HrGetOneProp@12", CharSet = CharSet.Ansi)]
            public static extern void HrGetOneProp32(IntPtr pmp, uint ulPropTag, [Out] out IntPtr ppProp);

            [DllImport("MAPI32.DLL", EntryPoint= "MAPIFreeBuffer@4", CharSet = CharSet.Ansi)]
            public static extern void MAPIFreeBuffer32(IntPtr lpBuffer);

            [DllImport("MAPI32.DLL", EntryPoint= "HrGetOneProp", CharSet = CharSet.Ansi)]
            public static extern void HrGetOneProp64(IntPtr pmp, uint ulPropTag, [Out] out IntPtr ppProp);

            [DllImport("MAPI32.DLL", EntryPoint= "MAPIFreeBuffer", CharSet = CharSet.Ansi)]
            public static extern void MAPIFreeBuffer64(IntPtr lpBuffer);
        }
    }
}
