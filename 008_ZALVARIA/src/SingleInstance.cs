using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ZALVARIA
{
    // One connector per user. The first instance listens on a loopback port named after the assembly GUID and the
    // user; a later instance finds the port taken (this works across processes on Windows and Linux alike) and
    // ShowFirstInstance asks the first one, through that port, to show its window.
    internal static class SingleInstance
    {
        private static TcpListener listener;

        private static int Port
        {
            get
            {
                uint hash = 2166136261;
                foreach (char c in ProgramInfo.AssemblyGuid + "|" + Environment.UserName)
                    hash = (hash ^ c) * 16777619;
                return 49152 + (int)(hash % 16000);
            }
        }

        internal static bool Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Loopback, Port);
                listener.Start();
                listener.BeginAcceptTcpClient(OnShowRequest, listener);
                return true;
            }
            catch (SocketException)
            {
                listener = null;
                return false;
            }
        }

        internal static void ShowFirstInstance()
        {
            try
            {
                using (var client = new TcpClient())
                    client.Connect(IPAddress.Loopback, Port);
            }
            catch (SocketException)
            {
                // the first instance has just ended
            }
        }

        internal static void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }

        private static void OnShowRequest(IAsyncResult ar)
        {
            var l = (TcpListener)ar.AsyncState;
            try
            {
                l.EndAcceptTcpClient(ar).Close();
            }
            catch (Exception)
            {
                return; // stopped
            }
            Form form = Common.MainForm;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke((MethodInvoker)delegate
                {
                    form.Show();
                    form.WindowState = FormWindowState.Normal;
                    form.BringToFront();
                });
            l.BeginAcceptTcpClient(OnShowRequest, l);
        }
    }
}
