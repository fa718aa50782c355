using System;
using System.Windows.Forms;

namespace TimeCalc
{
    static class Program
    {
        /// <summary>
        /// Starts TimeCalc with its main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
