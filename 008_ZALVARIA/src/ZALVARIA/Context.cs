/*
 * Builds the tray context menu with Show, Clear Log and Exit items, each acting on the static
 * Common.MainForm or Common.ExitProgram, so MainForm must be assigned before any item is clicked.
 */
using System;
using System.Windows.Forms;

namespace ZALVARIA {
	internal class ContextMenu {
		internal ContextMenuStrip Create() {
			// Add the default menu options.
			var menu = new ContextMenuStrip();
			ToolStripMenuItem item;

			// Show
			item = new ToolStripMenuItem();
			item.Text = "Show";
			item.Click += new EventHandler(Open_Click);
			menu.Items.Add(item);

			// Clear Log
			item = new ToolStripMenuItem();
			item.Text = "Clear Log";
			item.Click += new EventHandler(ClearLog_Click);
			menu.Items.Add(item);

			// Exit.
			item = new ToolStripMenuItem();
			// Exit goes through Common.ExitProgram, so the user still gets its confirmation
			// dialogs.
			item.Click += new EventHandler(Exit_Click);
			item.Text = "Exit";
			menu.Items.Add(item);


			return menu;
		}

		private void Open_Click(object sender, EventArgs e) {
			Common.MainForm.Show();
			Common.MainForm.BringToFront();
		}

		private void ClearLog_Click(object sender, EventArgs e) {
			Common.MainForm.ClearLog();
		}

		private void Exit_Click(object sender, EventArgs e) {
			Common.ExitProgram();
		}
	}
}
