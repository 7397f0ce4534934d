/*
 * Scans text, byte arrays and streams with the Windows Antimalware Scan Interface through the
 * native calls in AMSI_NativeMethods. Every scan opens its own context and session, scans, then
 * closes the session and uninitializes the context, so no native handle outlives a call. Each scan
 * method returns one of three results: null on failure, with the failing HRESULT in code and a
 * message in Error; otherwise true when AMSI reports a detection and false when it does not, with
 * the raw AMSI result in code. ScanStream turns its input into a byte array and passes it to
 * ScanBytes.
 */
using System;
using System.IO;

namespace FenneNix
{
    public class AMSIWrapper
    {
        /// <summary>
        /// Application name handed to AmsiInitialize on every scan; it is set only by the
        /// constructor.
        /// </summary>
        private string _ProgramName;

        public AMSIWrapper(string programName)
        {
            _ProgramName = programName;
        }

        /// <summary>
        /// Only the failure paths set this, so a successful scan leaves any earlier message in
        /// place.
        /// </summary>
        public string Error { get; set; }

        public bool? ScanString(string target, string targetName, out int code)
        {
            code = 0;
            IntPtr amsiContext;
            IntPtr amsiSession;
            var result = AMSI_RESULT.AMSI_RESULT_CLEAN;

            // A negative HRESULT means failure; nothing has been opened yet, so there is nothing
            // to release.
            var hr = AMSI_NativeMethods.AmsiInitialize(_ProgramName, out amsiContext);
            if (hr < 0)
            {
                code = hr;
                Error = "Failed to initialize the amsi";
                return null;
            }

            hr = AMSI_NativeMethods.AmsiOpenSession(amsiContext, out amsiSession);
            if (hr < 0)
            {
                code = hr;
                Error = "Failed to open session for amsi";
                AMSI_NativeMethods.AmsiUninitialize(amsiContext);
                return null;
            }

            hr = AMSI_NativeMethods.AmsiScanString(amsiContext, target, targetName, amsiSession, out result);
            if (hr < 0)
            {
                code = hr;
                Error = "Failed to scan the provided string";
                // Cleanup runs in the reverse order of opening: the session is closed before the
                // context it belongs to.
                AMSI_NativeMethods.AmsiCloseSession(amsiContext, amsiSession);
                AMSI_NativeMethods.AmsiUninitialize(amsiContext);
                return null;
            }

            AMSI_NativeMethods.AmsiCloseSession(amsiContext, amsiSession);
            AMSI_NativeMethods.AmsiUninitialize(amsiContext);

            code = (int)result;
            // Results at or above the detected threshold count as malware, and clean or
            // not-detected results give false.
            return result >= AMSI_RESULT.AMSI_RESULT_DETECTED;
        }

        public bool? ScanBytes(byte[] targetArray, string targetName, out int code)
        {
            code = 0;
            if (targetArray.Length > uint.MaxValue)
            {
                Error = "Target array exceeded the max length of: " + uint.MaxValue.ToString();
                return null;
            }

            IntPtr amsiContext;
            IntPtr amsiSession;
            var result = AMSI_RESULT.AMSI_RESULT_CLEAN;

            var hr = AMSI_NativeMethods.AmsiInitialize(_ProgramName, out amsiContext);
            if (hr < 0)
            {
                code = hr;
                Error = "Failed to initialize the amsi";
                return null;
            }

            hr = AMSI_NativeMethods.AmsiOpenSession(amsiContext, out amsiSession);
            if (hr < 0)
            {
                code = hr;
                Error = "Failed to open session for amsi";
                AMSI_NativeMethods.AmsiUninitialize(amsiContext);
                return null;
            }

            hr = AMSI_NativeMethods.AmsiScanBuffer(amsiContext, targetArray, (uint)targetArray.Length, targetName, amsiSession, out result);
            if (hr < 0)
            {
                code = hr;
                Error = "Failed to scan the provided byte array";
                AMSI_NativeMethods.AmsiCloseSession(amsiContext, amsiSession);
                AMSI_NativeMethods.AmsiUninitialize(amsiContext);
                return null;
            }

            AMSI_NativeMethods.AmsiCloseSession(amsiContext, amsiSession);
            AMSI_NativeMethods.AmsiUninitialize(amsiContext);

            code = (int)result;
            return result >= AMSI_RESULT.AMSI_RESULT_DETECTED;
        }

        public bool? ScanStream(Stream dataStream, string dataName, out int code)
        {
            code = 0;
            byte[] data;

            // MemoryStream.ToArray copies the whole buffer whatever its Position, while CopyTo
            // below reads only from the current position to the end. A non-memory stream that was
            // already partly read is therefore scanned only from that point.
            var memoryStream = dataStream as MemoryStream;
            if (memoryStream != null)
            {
                data = memoryStream.ToArray();
            }
            else
            {
                using (var buffer = new MemoryStream())
                {
                    dataStream.CopyTo(buffer);
                    data = buffer.ToArray();
                }
            }

            return ScanBytes(data, dataName, out code);
        }
    }
}
