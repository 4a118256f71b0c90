using System;
using System.Windows.Forms;

namespace SollaFen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before the first window is created, otherwise Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until frmMain closes.
            Application.Run(new frmMain());
        }
    }
}
