/*
 * Starts the tray application. When SingleInstance.Start reports another running instance, it asks
 * that instance to show itself, tells the user and exits. Otherwise it builds the tray icon and
 * runs a message loop with no main form, so it keeps running until that loop is exited. Exceptions
 * that escape the loop are shown in a message box, and SingleInstance.Stop still runs afterwards.
 * ProgramInfo returns the entry assembly's Guid attribute, or an empty string if there is none.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;

namespace ZALVARIA
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool isFirstInstance = SingleInstance.Start();
            
            if (!isFirstInstance)
            {
                SingleInstance.ShowFirstInstance();
                MessageBox.Show("There is already an instance of this program running");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                using (ProcessIcon pi = new ProcessIcon())
                {
                    pi.Display();
                    Application.Run();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Critical error in application. Error: " + ex.Message);
            }

            SingleInstance.Stop();
        }
    }

    public static class ProgramInfo
    {
        public static string AssemblyGuid
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
                if (attributes.Length == 0)
                {
                    return String.Empty;
                }
                return ((GuidAttribute)attributes[0]).Value;
            }
        }
    }
}
