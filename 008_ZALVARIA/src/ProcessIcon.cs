/*
 * Owns the tray icon. Display shows the icon with its context menu, stores the menu, a new Config
 * and a new main form in Common, and then shows that form. A left double-click reshows the stored
 * form, so Display must run first. Dispose releases the icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZALVARIA.Properties;

namespace ZALVARIA
{
    class ProcessIcon : IDisposable
    {
        NotifyIcon ni;
        public ProcessIcon()
        {
            ni = new NotifyIcon();
        }

        public void Dispose()
        {
            ni.Dispose();
        }

        internal void Display()
        {
            ni.MouseDoubleClick += new MouseEventHandler(ni_MouseDoubleClick);
            ni.Icon = Resources.favicon_ot;
            ni.Text = "Order Time Connector";
            ni.Visible = true;
            //Attach a context menu
            ni.ContextMenuStrip = new ContextMenu().Create();
            Common.TskBar = ni.ContextMenuStrip;

            Common.QBConfig = new Config();

            Common.MainForm = new frmMain();
            Common.MainForm.Show();
        }

        void ni_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Common.MainForm.Show();
                Common.MainForm.BringToFront();
            }
        }
    }
}
