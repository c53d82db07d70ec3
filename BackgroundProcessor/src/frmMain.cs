/*
 * Main window of a background sync tool that lives mostly in the system tray. Load calls
 * clsMain.StartApp and closes the window if it fails. Load then sets the title, the background
 * checkbox and which controls show, based on whether syncing is allowed on this computer. Shown
 * and Resize hide the window into the tray, and the tray icon, its menu and balloon clicks bring
 * it back through ShowMainWindow. Syncs run through clsMain.RunBackgroundProcess and are stopped
 * only by raising the clsDisplay.UserAbort flag. Every exit path ends in Close, which triggers
 * clsMain.EndApp in FormClosing and logging of the close reason in FormClosed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using BackgroundProcessor;


namespace BackgroundProcessor
{
    public partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Startup runs here rather than in the constructor, so the designer controls and their
        /// event wiring already exist when clsMain.StartApp runs.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            string ThisMessage = "";

            try
            {

                // On failure the message is shown only when StartApp filled it in. The return
                // stops the rest of the setup from touching a form that is already closing.
                if (clsMain.StartApp(out ThisMessage) == false)
                {
                    if (string.IsNullOrEmpty(ThisMessage) == false) MessageBox.Show(ThisMessage, clsObjects.ProgramName);
                    CloseMainWindow();
                    return;
                }

                this.Text = clsObjects.ServerName;

                // The designer starts this box checked, so when DisableBackgroundCheckBox is true
                // this assignment changes the value and fires chkBackground_CheckedChanged. That
                // handler sets clsObjects.BackgroundEnabled and logs it as a user action.
                chkBackground.Checked = !clsObjects.DisableBackgroundCheckBox;

                mnuTraySyncNow.Visible = clsMain.SyncAllowedOnThisComputer();
                
                if (clsObjects.IsDeveloper == false)
                {
                    // For anyone but a developer the title-bar close button is disabled, leaving
                    // the File and tray Exit items, which ask for confirmation, as the normal way
                    // out.
                    clsDisplay.DisableCloseButton(this.Handle.ToInt32());
                }

                chkForceDownload.Visible = clsObjects.IsDeveloper;

                // On computers where syncing is not allowed, the whole status panel and the
                // Options menu are hidden. The tray Sync Now item was already hidden a few lines
                // above.
                if (clsMain.SyncAllowedOnThisComputer() == false)
                {
                    pnlSyncInfo.Visible = false;
                    mnuOptions.Visible = false;
                    clsDisplay.Note("This is a network workstation or unconfigured computer - syncing is not permitted");
                }
                
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "frmMain_Load");
            }
        }

        /// <summary>
        /// Public so other code can redraw the status after a sync or license change. The INI
        /// status file is opened again on every call, so the labels show what was last written
        /// there.
        /// </summary>
        public void RefreshForm()
        {
            try
            {
                IniFile MyIniFile = new IniFile(clsObjects.INIStatusFileName);

                lblNodeID.Text = clsObjects.DataSyncNodeID.ToString();

                if (clsMain.SyncAllowedOnThisComputer() == true)
                {
                    lblLastDataSync.Text = MyIniFile.Read("DataSync", "LastSuccessful");
                    lblLastDBBackup.Text = MyIniFile.Read("DataSync", "LastDBBackup");
                    // NotifyIcon.Text is limited to 63 characters, so a longer text is cut there.
                    string TipText = clsObjects.ServerName + " - Last Sync: " + lblLastDataSync.Text;
                    // For example, a 40-character server name plus the 14 characters of " - Last
                    // Sync: " plus a 20-character value gives 74 characters, which is cut to 63.
                    notifyIcon.Text = TipText.Substring(0, Math.Min(TipText.Length, 63));
                }
                else
                {
                    notifyIcon.Text = clsObjects.ServerName;                
                }

                // The license labels are filled only where syncing is allowed. Otherwise they keep
                // their designer text, but Load has hidden the panel that contains them.
                if (clsMain.SyncAllowedOnThisComputer() == true)
                {

                    lblLastLicenseSync.Text = clsCommon.DateTimeToBlank(clsObjects.myLicense.ObtainDate);
                    lblLicenseExpireDate.Text = clsCommon.DateTimeToBlank(clsObjects.myLicense.ExpireDate);
                    lblLicenseType.Text = clsObjects.myLicense.GetLicenseStatusString(clsObjects.myLicense.LicenseStatus);

                }


            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "RefreshForm");
            }

        }

        /// <summary>
        /// Both buttons stay disabled until RunBackgroundProcess returns, because the call is made
        /// directly on the UI thread. This keeps a second sync or an update from starting while the
        /// first is running.
        /// </summary>
        private void cmdRunBackground_Click(object sender, EventArgs e)
        {
            cmdRunBackground.Enabled = false;
            cmdInstallUpdate.Enabled = false;
            clsDisplay.Hourglass(true);
            clsMain.RunBackgroundProcess(false);
            clsDisplay.Hourglass(false);
            cmdRunBackground.Enabled = true;
            cmdInstallUpdate.Enabled = true;
        }

        /// <summary>
        /// Runs for user clicks and also when Load sets Checked in code, so the log entry says
        /// "User" in both cases.
        /// </summary>
        private void chkBackground_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                clsObjects.BackgroundEnabled = chkBackground.Checked;
                if (chkBackground.Checked)
                {
                    clsLog.LogAdd("User enabled background processing");
                }
                else
                {
                    clsLog.LogAdd("User disabled background processing");
                }
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "chkBackground_CheckedChanged");
            }
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            UserClosingWindow();
        }

        /// <summary>
        /// Shared by the File and tray Exit items. Any answer other than Yes leaves the program
        /// running.
        /// </summary>
        private void UserClosingWindow()
        {
            var DialogResult = MessageBox.Show(clsObjects.ProgramName + " should remain running at all times (except when performing a software update).  Are you sure you want to exit?", "Exit?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (DialogResult != DialogResult.Yes) return;

            CloseMainWindow();
        }

        /// <summary>
        /// The log file is checked before Notepad is launched, so a missing file gives an error
        /// note instead of an empty editor.
        /// </summary>
        private void mnuViewLog_Click(object sender, EventArgs e)
        {
            try
            {
                if (clsCommon.FileExists(clsLog.LogFullName) == false)
                {
                    clsDisplay.Error("Missing file - " + clsLog.LogFullName);
                    return;
                }

                clsDisplay.Note("User accessed " + clsObjects.ProgramName + " Log File");
                clsCommon.ShellToEXE("Notepad.exe", clsLog.LogFullName, ProcessWindowStyle.Maximized, false, 0);
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "mnuViewLog_Click");
            }
        }

        private void mnuDeleteLog_Click(object sender, EventArgs e)
        {
            try
            {
                if (clsCommon.FileExists(clsLog.LogFullName) == false)
                {
                    clsDisplay.Error("Missing file - " + clsLog.LogFullName);
                    return;
                }

                // Confirmation happens after the existence check, so the user is never asked to
                // delete a file that is not there.
                var DialogResult = MessageBox.Show("Are you sure you want to delete the log file?", "Delete Log File", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (DialogResult != DialogResult.Yes) return;

                clsCommon.DeleteFile(clsLog.LogFullName);
                // The deletion is recorded through clsLog after the file is gone.
                clsLog.LogAdd("User deleted the prior log file");
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "mnuDeleteLog_Click");
            }

        }

        private void mnuOptions_Click(object sender, EventArgs e)
        {
            // The dialog is created outside the try so the finally block can always close and
            // dispose it, even if ShowDialog throws.
            frmConfig MyForm = new frmConfig();
            try
            {
                MyForm.ShowDialog();
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "mnuOptions_Click");
            }
            finally
            {
                MyForm.Close();
                MyForm.Dispose();
                MyForm = null;
            }
        }

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            // Same create, show and dispose pattern as the Options dialog.
            frmAbout MyForm = new frmAbout();

            try
            {
                MyForm.ShowDialog();
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "mnuAbout_Click");
            }
            finally
            {
                MyForm.Close();
                MyForm.Dispose();
                MyForm = null;
            }
        }

        /// <summary>
        /// Minimizing hides the form so it appears only as the tray icon. The designer starts the
        /// window minimized.
        /// </summary>
        private void frmMain_Resize(object sender, EventArgs e)
        {
            try
            {
                if (FormWindowState.Minimized == this.WindowState)
                {
                     this.Hide();
                }

            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "frmMain_Resize");
            }
        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowMainWindow();

        }

        /// <summary>
        /// Show must come before restoring the state, because a hidden, minimized form would
        /// otherwise stay invisible. Focus then brings it forward.
        /// </summary>
        private void ShowMainWindow()
        {
            try
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;                
                this.Focus();
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "ShowMainWindow");
            }
        }

        private void frmMain_Shown(object sender, EventArgs e)
        {
            try
            {
                // Developers see the window normally. For everyone else it is hidden right after
                // it first appears, so it runs in the tray.
                if (clsObjects.IsDeveloper == true)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                else
                {
                    this.Hide();

                }

                // DoEvents processes pending window messages so the hide or restore takes effect
                // before startup continues.
                Application.DoEvents();

            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "frmMain_Shown");
            }
        }

        private void mnuTrayOpen_Click(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        /// <summary>
        /// The designer wires both DoubleClick and MouseDoubleClick, so one double-click on the
        /// icon reaches ShowMainWindow through each handler.
        /// </summary>
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowMainWindow();
        }

        private void mnuTraySyncNow_Click(object sender, EventArgs e)
        {
            // Unlike the Sync Now button, this path leaves the buttons and the cursor unchanged
            // while the sync runs.
            clsMain.RunBackgroundProcess(false);
        }

        private void mnuTrayExit_Click(object sender, EventArgs e)
        {
            UserClosingWindow();
        }

        /// <summary>
        /// The tray icon is hidden before Close so it does not stay in the notification area after
        /// the program exits. Close then raises FormClosing and FormClosed.
        /// </summary>
        private void CloseMainWindow()
        {
            try
            {
                notifyIcon.Visible = false;
                this.Close();
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "CloseMainWindow");
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // EndApp runs on every close, whatever the reason. The event is never cancelled, so
            // the close always goes ahead.
            clsMain.EndApp();
 
        }

        /// <summary>
        /// Public entry point for other code to show tray notifications. Clicking a balloon reopens
        /// the window through notifyIcon_BalloonTipClicked.
        /// </summary>
        public void ShowBalloon(int Timeout, string Title, string Msg, ToolTipIcon aIcon)
        {
            
            try
            {
                notifyIcon.ShowBalloonTip(Timeout, Title, Msg, aIcon);
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "ShowBalloon");
            }
        }


        private void mnuCopyScreenLog_Click(object sender, EventArgs e)
        {

            try
            {
                Clipboard.Clear();
                // Clipboard.SetText throws on an empty string, so copying a cleared screen log
                // ends in clsDisplay.Unhandled.
                Clipboard.SetText(txtStatus.Text);
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "mnuCopyScreenLog_Click");
            }

        }

        private void mnuClearScreenLog_Click(object sender, EventArgs e)
        {

            try
            {
                txtStatus.Text = "";
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "mnuClearScreenLog_Click");
            }

        }

        /// <summary>
        /// Only sets a flag and relabels the button. The running sync must check
        /// clsDisplay.UserAbort to stop, and the label is not reset here.
        /// </summary>
        private void cmdSyncAbort_Click(object sender, EventArgs e)
        {
            clsDisplay.UserAbort = true;
            cmdSyncAbort.Text = "Aborting...";
        }

        private void cmdInstallUpdate_Click(object sender, EventArgs e)
        {

            long MyUpdateVersion;
            string ThisMessage = "";
            DialogResult MyResponse = DialogResult.None;

            // The version comparison picks one of three paths. For example, with 120 installed, an
            // update file of 119 stops here, 120 asks whether to reapply, and 121 goes straight to
            // the final confirmation.
            MyUpdateVersion = clsMain.GetINIUpdateVersion();

            if (MyUpdateVersion < clsObjects.SoftwareVersion)
            {
                ThisMessage = "The update file is older than the version currently installed.  Updating is not needed at this time.";
                clsDisplay.Note(ThisMessage);
                MessageBox.Show(ThisMessage, "No Update Needed", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }
            else if (MyUpdateVersion == clsObjects.SoftwareVersion)
            {
                ThisMessage = "The update file is the same version as that currently installed.  Updating is not needed.  Do you want to re-apply the update?" + "\r\n\r\n" + "IMPORTANT: This update should only be installed at the direction of support.";
                clsDisplay.Note(ThisMessage);
                MyResponse = MessageBox.Show(ThisMessage, "No Update Needed", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (MyResponse != DialogResult.Yes)
                {
                    clsLog.LogAdd("User decided not to apply (save version) update");
                    return;
                }
            }

            // Both the same-version path after a Yes and the newer-version path arrive here. The
            // user is asked once more before anything is installed.
            ThisMessage = "You are about to install an update to " + clsObjects.MainProgramName + ".  Please exit " + clsObjects.MainProgramName + " and all other software before proceeding as your computer will be restarted during the update process.";

            ThisMessage = ThisMessage + "\r\n\r\n" + "Current Version: " + clsObjects.SoftwareVersion.ToString();
            ThisMessage = ThisMessage + "\r\n" + "New Version: " + MyUpdateVersion.ToString();

            clsDisplay.Note(ThisMessage);

            MyResponse = MessageBox.Show(ThisMessage + "\r\n" + "Apply update and restart your computer now?", "Update And Restart Now", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (MyResponse != DialogResult.Yes)
            {
                clsLog.LogAdd("User decided not to apply update");
            }
            else ApplyClientUpdate();


        }

        /// <summary>
        /// The installer path is built by plain concatenation, so MainProgramDBFolder must end with
        /// a path separator. The installer is started with silent switches, then the process timer
        /// is stopped and the window closes.
        /// </summary>
        private void ApplyClientUpdate()
        {
            bool UpdateStarted = false;

            try
            {
                string MyFileName = clsObjects.MainProgramDBFolder + "Install\\Client_Update.exe";
                string ThisMessage = "";


                clsLog.LogAdd("Applying client update from " + MyFileName);

                // A missing installer returns before UpdateStarted is set, so the finally block
                // turns the process timer back on.
                if (clsCommon.FileExists(MyFileName) == false)
                {
                    ThisMessage = "The client update install file does not exist";
                    clsDisplay.Error(ThisMessage);
                    MessageBox.Show(ThisMessage, "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    return;
                }

                Process MyProcess = new Process();
                MyProcess.StartInfo.FileName = MyFileName;
                MyProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                MyProcess.StartInfo.Arguments = "/SILENT /SUPPRESSMSGBOXES";
                MyProcess.Start();
                // The flag is set only after Start returns. If Start throws, it stays false and
                // the timer is restored.
                UpdateStarted = true;

                clsMain.DisableProcessTimer();

                clsDisplay.Note("Installing update, please wait.  Your computer will be automatically restarted shortly.");

                // The half-second pause blocks the UI thread before the window closes.
                System.Threading.Thread.Sleep(500);

                CloseMainWindow();
            }
            catch (Exception excep)
            {
                clsDisplay.Unhandled(excep, "ApplyClientUpdate");
            }
            finally
            {
                // Once the installer runs the program is closing, so the timer stays off.
                if (!UpdateStarted) clsMain.EnableProcessTimer();
            }

        }

        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            ShowMainWindow();
        }

        /// <summary>
        /// Logs why the form closed. Any CloseReason value not listed is passed over without a log
        /// entry.
        /// </summary>
        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            clsLog.LogAdd("Program main form closed");

            switch (e.CloseReason)
            {
                case CloseReason.ApplicationExitCall:
                    clsLog.LogAdd("Close Reason: Application Exit Call");
                    break;
                case CloseReason.FormOwnerClosing:
                    clsLog.LogAdd("Close Reason: Form Owner Closing");
                    break;
                case CloseReason.MdiFormClosing:
                    clsLog.LogAdd("Close Reason: MDI Form Closing");
                    break;
                case CloseReason.None:
                    clsLog.LogAdd("Close Reason: None");
                    break;
                case CloseReason.TaskManagerClosing:
                    clsLog.LogAdd("Close Reason: Task Manager Closing");
                    break;
                case CloseReason.UserClosing:
                    clsLog.LogAdd("Close Reason: User Closing");
                    break;
                case CloseReason.WindowsShutDown:
                    clsLog.LogAdd("Close Reason: Windows Shut Down");
                    break;
                default:
                    break;

            }

            // If the window closes mid-sync, extra sync details are logged for later diagnosis.
            if (clsObjects.DataSyncInProgress)
            {
                clsLog.LogAdd("A Data Sync was in progress when the program was exited");
                clsMain.LogDataSyncInformation();
                

            }
            

        }



    }

}
