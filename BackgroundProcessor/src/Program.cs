using System;
using System.Windows.Forms;

namespace BackgroundProcessor
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            clsObjects.CommandLine = new clsCommandLine(args);
            clsObjects.MainForm = new frmMain();
            try
            {
                Application.Run(clsObjects.MainForm);
            }
            catch (ObjectDisposedException) when (clsObjects.MainForm.IsDisposed)
            {
                // the form closed itself while loading (/ProcessExit, /Exit or a failed start),
                // which Mono's message loop reports this way
            }
        }
    }
}
