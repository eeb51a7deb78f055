/*
 * Holds Win32 interop declarations; NMHDR's sequential layout lets Marshal copy it to and from
 * unmanaged memory, as the tests do.
 */
using System;
using System.Runtime.InteropServices;

namespace FSLib.Windows.API
{
    public static class NativeMethods
    {
        /// <summary>
        /// WM_NOTIFY消息的LParam所指向的通知头
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }
    }
}
