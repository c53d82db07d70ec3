using System;
using System.Windows.Forms;

namespace BackgroundProcessor
{
    // About dialog - program name, version, release date and copyright
    public partial class frmAbout : Form
    {
        public frmAbout()
        {
            InitializeComponent();
        }

        private void frmAbout_Load(object sender, EventArgs e)
        {
            try
            {
                lblProgramName.Text = clsObjects.ProgramName;
                lblVersion.Text = "Version: " + clsObjects.Version;
                lblReleaseDate.Text = "Released: " + clsObjects.ReleaseDate;
                lblCopyright.Text = "Copyright " + clsObjects.GetCopyright();
                lblReverseEngineer.Text = clsObjects.GetReverseEngineer();
            }
            catch (Exception excep)
            {
                // An error while filling the labels goes to clsDisplay.Unhandled with this
                // handler's name, so the box still opens with the labels set before the failure.
                clsDisplay.Unhandled(excep, "frmAbout_Load");
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
