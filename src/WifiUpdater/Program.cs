/*
 * Starts the Windows Forms application: it enables visual styles, turns off GDI+ compatible text
 * rendering, and runs MainForm on an STA thread until that form closes.
 */
using System;
using System.Windows.Forms;

namespace WifiUpdater
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
