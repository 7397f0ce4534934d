using System;
using System.Runtime.InteropServices;

namespace FenneNix
{

    internal static class AMSI_NativeMethods
    {
        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int AmsiInitialize([MarshalAs(UnmanagedType.LPWStr)] string appName,
            out IntPtr amsiContext);

        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void AmsiUninitialize(IntPtr amsiContext);

        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int AmsiOpenSession(IntPtr amsiContext, out IntPtr session);

        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void AmsiCloseSession(IntPtr amsiContext, IntPtr session);

        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int AmsiScanString(IntPtr amsiContext, [MarshalAs(UnmanagedType.LPWStr), In] string @string,
            [MarshalAs(UnmanagedType.LPWStr), In] string contentName, IntPtr session, out AMSI_RESULT result);

        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int AmsiScanBuffer(IntPtr amsiContext, byte[] buffer, uint length,
            string contentName, IntPtr session, out AMSI_RESULT result);

        [DllImport("Amsi.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool AmsiResultIsMalware(AMSI_RESULT result);
    }

    internal enum AMSI_RESULT
    {
        AMSI_RESULT_CLEAN = 0,
        AMSI_RESULT_NOT_DETECTED = 1,
        AMSI_RESULT_DETECTED = 32768,
    }
}
