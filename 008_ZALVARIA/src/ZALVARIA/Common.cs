/*
 * Holds the static state shared across the program: the settings folder under the user's
 * application-data directory and its chunk subfolders, the main form, the loaded configuration and
 * the tray menu. ExitProgram asks the user to confirm before closing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZALVARIA {
	internal class Common {
		/// <summary>
		/// Ends with a separator, because Config appends its file name by plain string
		/// concatenation.
		/// </summary>
		internal static string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalteZo/OrderTime/");
		internal static frmMain MainForm;
		internal static Config QBConfig;
		internal static ContextMenuStrip TskBar;
		internal static string ResponseChunkFolder = Path.Combine(Common.ConfigPath, "ResponseChunks");
		internal static string PreferenceChunkFolder = Path.Combine(Common.ConfigPath, "PreferenceChunks");

		internal static void ExitProgram() {
			// While a run is in progress, a confirmed exit is handed to the form through QueueQuit
			// rather than calling Application.Exit here.
			if (MainForm.IsRunning) {
				MessageBox.Show(Properties.Resources.InfoMsgUploadIsRunning, Application.ProductName);
			    var res = MessageBox.Show("Do you want to stop the program and close?", "", MessageBoxButtons.YesNo);
			    if (res == DialogResult.Yes) {
			        MainForm.QueueQuit();
			    }
			} else if (MessageBox.Show("Are you sure you want to Exit?", Application.ProductName, MessageBoxButtons
																									   .YesNo) == DialogResult.Yes) {
				MainForm.frmMain_Closing(null, new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
				Application.Exit();
			}
		}

		internal static bool IsNumber(string s) {
			double i = 0;
			// Any text that double.TryParse accepts under the current culture counts, such as
			// "1e3"; null or empty returns false.
			if (double.TryParse(s, out i)) {
				return true;
			}

			return false;
		}
	}
}
