namespace BackgroundProcessor
{
    partial class frmConfig
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblNodeID = new System.Windows.Forms.Label();
            this.txtNodeID = new System.Windows.Forms.TextBox();
            this.lblDataSyncPassword = new System.Windows.Forms.Label();
            this.txtDataSyncPassword = new System.Windows.Forms.TextBox();
            this.chkDataSyncAuto = new System.Windows.Forms.CheckBox();
            this.lblTimerMinutes = new System.Windows.Forms.Label();
            this.txtTimerMinutes = new System.Windows.Forms.TextBox();
            this.lblLicenseSyncPassword = new System.Windows.Forms.Label();
            this.txtLicenseSyncPassword = new System.Windows.Forms.TextBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblNodeID
            // 
            this.lblNodeID.Location = new System.Drawing.Point(12, 15);
            this.lblNodeID.Size = new System.Drawing.Size(150, 20);
            this.lblNodeID.Text = "Node ID:";
            // 
            // txtNodeID
            // 
            this.txtNodeID.Location = new System.Drawing.Point(170, 12);
            this.txtNodeID.Name = "txtNodeID";
            this.txtNodeID.Size = new System.Drawing.Size(200, 20);
            // 
            // lblDataSyncPassword
            // 
            this.lblDataSyncPassword.Location = new System.Drawing.Point(12, 45);
            this.lblDataSyncPassword.Size = new System.Drawing.Size(150, 20);
            this.lblDataSyncPassword.Text = "Data Sync Password:";
            // 
            // txtDataSyncPassword
            // 
            this.txtDataSyncPassword.Location = new System.Drawing.Point(170, 42);
            this.txtDataSyncPassword.Name = "txtDataSyncPassword";
            this.txtDataSyncPassword.Size = new System.Drawing.Size(200, 20);
            this.txtDataSyncPassword.UseSystemPasswordChar = true;
            // 
            // chkDataSyncAuto
            // 
            this.chkDataSyncAuto.Location = new System.Drawing.Point(170, 70);
            this.chkDataSyncAuto.Name = "chkDataSyncAuto";
            this.chkDataSyncAuto.Size = new System.Drawing.Size(200, 20);
            this.chkDataSyncAuto.Text = "Data Sync on the timer";
            // 
            // lblTimerMinutes
            // 
            this.lblTimerMinutes.Location = new System.Drawing.Point(12, 101);
            this.lblTimerMinutes.Size = new System.Drawing.Size(150, 20);
            this.lblTimerMinutes.Text = "Data Sync Every (min):";
            // 
            // txtTimerMinutes
            // 
            this.txtTimerMinutes.Location = new System.Drawing.Point(170, 98);
            this.txtTimerMinutes.Name = "txtTimerMinutes";
            this.txtTimerMinutes.Size = new System.Drawing.Size(200, 20);
            // 
            // lblLicenseSyncPassword
            // 
            this.lblLicenseSyncPassword.Location = new System.Drawing.Point(12, 131);
            this.lblLicenseSyncPassword.Size = new System.Drawing.Size(150, 20);
            this.lblLicenseSyncPassword.Text = "License Password:";
            // 
            // txtLicenseSyncPassword
            // 
            this.txtLicenseSyncPassword.Location = new System.Drawing.Point(170, 128);
            this.txtLicenseSyncPassword.Name = "txtLicenseSyncPassword";
            this.txtLicenseSyncPassword.Size = new System.Drawing.Size(200, 20);
            this.txtLicenseSyncPassword.UseSystemPasswordChar = true;
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(214, 165);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 25);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(295, 165);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 25);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // frmConfig
            // 
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(384, 202);
            this.Controls.Add(this.lblNodeID);
            this.Controls.Add(this.txtNodeID);
            this.Controls.Add(this.lblDataSyncPassword);
            this.Controls.Add(this.txtDataSyncPassword);
            this.Controls.Add(this.chkDataSyncAuto);
            this.Controls.Add(this.lblTimerMinutes);
            this.Controls.Add(this.txtTimerMinutes);
            this.Controls.Add(this.lblLicenseSyncPassword);
            this.Controls.Add(this.txtLicenseSyncPassword);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.Load += new System.EventHandler(this.frmConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblNodeID;
        public System.Windows.Forms.TextBox txtNodeID;
        private System.Windows.Forms.Label lblDataSyncPassword;
        public System.Windows.Forms.TextBox txtDataSyncPassword;
        public System.Windows.Forms.CheckBox chkDataSyncAuto;
        private System.Windows.Forms.Label lblTimerMinutes;
        public System.Windows.Forms.TextBox txtTimerMinutes;
        private System.Windows.Forms.Label lblLicenseSyncPassword;
        public System.Windows.Forms.TextBox txtLicenseSyncPassword;
        public System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
    }
}
