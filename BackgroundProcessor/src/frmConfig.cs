/*
 * Copies the node ID, both passwords, the timer flag and the sync interval from clsObjects into
 * the Options dialog when it loads. On OK it checks that the two numeric fields hold whole
 * numbers, writes every value back to clsObjects and has clsMain.SaveINI store them. A failed
 * check returns before any value is assigned, so clsObjects stays unchanged and the dialog stays
 * open. Cancel closes with DialogResult.Cancel and also changes nothing.
 */
using System;
using System.Windows.Forms;

namespace BackgroundProcessor
{
    // Options dialog - edits the settings that clsMain.SaveINI writes to the INI
    public partial class frmConfig : Form
    {
        public frmConfig()
        {
            InitializeComponent();
        }

        private void frmConfig_Load(object sender, EventArgs e)
        {
            try
            {
                txtNodeID.Text = clsObjects.DataSyncNodeID.ToString();
                txtDataSyncPassword.Text = clsObjects.DataSyncPassword;
                chkDataSyncAuto.Checked = clsObjects.DataSyncAuto;
                txtTimerMinutes.Text = clsObjects.DataSyncTimerMinutes.ToString();
                txtLicenseSyncPassword.Text = clsObjects.LicenseSyncPassword;
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "frmConfig_Load");
            }
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (!clsCommon.IsInt64(txtNodeID.Text) || !clsCommon.IsInt64(txtTimerMinutes.Text))
                {
                    MessageBox.Show("The Node ID and the sync interval must be whole numbers.", "Options", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The licence uses the data sync node, as LoadINI reads it.
                clsObjects.DataSyncNodeID = clsCommon.StringToInt64(txtNodeID.Text);
                clsObjects.LicenseSyncNodeID = clsObjects.DataSyncNodeID;
                clsObjects.DataSyncPassword = txtDataSyncPassword.Text;
                clsObjects.DataSyncAuto = chkDataSyncAuto.Checked;
                // The interval is raised to clsObjects.MinimumDataSyncMinutes when it is lower.
                // For example, with a minimum of 5, an entry of 2, 0 or -3 is stored as 5 and an
                // entry of 30 stays 30.
                clsObjects.DataSyncTimerMinutes = Math.Max((int)clsCommon.StringToInt64(txtTimerMinutes.Text), clsObjects.MinimumDataSyncMinutes);
                clsObjects.LicenseSyncPassword = txtLicenseSyncPassword.Text;

                // The dialog closes with DialogResult.OK even when SaveINI returns false. Only the
                // note is skipped, and clsObjects already holds the new values.
                if (clsMain.SaveINI()) clsDisplay.Note("Options saved");
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "frmConfig - cmdOK_Click");
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
