using System;
using System.Windows.Forms;

namespace SerialPortTerminal
    {
    static class Program
        {
        // The main entry point: runs the terminal window.
        [STAThread]
        static void Main()
            {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmTerminal());
            }
        }
    }
