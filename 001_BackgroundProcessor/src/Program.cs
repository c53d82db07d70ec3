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
            Application.Run(clsObjects.MainForm);
        }
    }
}
