namespace BackgroundProcessor
{
    partial class frmMain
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.cmdRunBackground = new System.Windows.Forms.Button();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.chkBackground = new System.Windows.Forms.CheckBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopyScreenLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearScreenLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuViewLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDeleteLog = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuTrayOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTraySyncNow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuTrayExit = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblLastDataSync = new System.Windows.Forms.Label();
            this.lblLastLicenseSync = new System.Windows.Forms.Label();
            this.lblNodeID = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblLastDBBackup = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblLicenseType = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblLicenseExpireDate = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.groupSyncStatus = new System.Windows.Forms.GroupBox();
            this.cmdSyncAbort = new System.Windows.Forms.Button();
            this.lblSyncStatus4 = new System.Windows.Forms.Label();
            this.lblSyncStatus3 = new System.Windows.Forms.Label();
            this.lblSyncStatus2 = new System.Windows.Forms.Label();
            this.lblSyncStatus1 = new System.Windows.Forms.Label();
            this.pnlSyncInfo = new System.Windows.Forms.Panel();
            this.chkForceDownload = new System.Windows.Forms.CheckBox();
            this.cmdInstallUpdate = new System.Windows.Forms.Button();
            this.menuStrip1.SuspendLayout();
            this.contextMenuTray.SuspendLayout();
            this.groupSyncStatus.SuspendLayout();
            this.pnlSyncInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdRunBackground
            // 
            this.cmdRunBackground.Location = new System.Drawing.Point(219, 16);
            this.cmdRunBackground.Name = "cmdRunBackground";
            this.cmdRunBackground.Size = new System.Drawing.Size(93, 30);
            this.cmdRunBackground.TabIndex = 0;
            this.cmdRunBackground.Text = "Sync Now";
            this.cmdRunBackground.UseVisualStyleBackColor = true;
            this.cmdRunBackground.Click += new System.EventHandler(this.cmdRunBackground_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatus.Location = new System.Drawing.Point(12, 157);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(477, 279);
            this.txtStatus.TabIndex = 0;
            // 
            // chkBackground
            // 
            this.chkBackground.AutoSize = true;
            this.chkBackground.Checked = true;
            this.chkBackground.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkBackground.Location = new System.Drawing.Point(9, 16);
            this.chkBackground.Name = "chkBackground";
            this.chkBackground.Size = new System.Drawing.Size(173, 17);
            this.chkBackground.TabIndex = 13;
            this.chkBackground.Text = "Enable background processing";
            this.chkBackground.UseVisualStyleBackColor = true;
            this.chkBackground.CheckedChanged += new System.EventHandler(this.chkBackground_CheckedChanged);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(808, 24);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(103, 22);
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCopyScreenLog,
            this.mnuClearScreenLog});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // mnuCopyScreenLog
            // 
            this.mnuCopyScreenLog.Name = "mnuCopyScreenLog";
            this.mnuCopyScreenLog.Size = new System.Drawing.Size(227, 22);
            this.mnuCopyScreenLog.Text = "Copy Screen Log to Clipboard";
            this.mnuCopyScreenLog.Click += new System.EventHandler(this.mnuCopyScreenLog_Click);
            // 
            // mnuClearScreenLog
            // 
            this.mnuClearScreenLog.Name = "mnuClearScreenLog";
            this.mnuClearScreenLog.Size = new System.Drawing.Size(227, 22);
            this.mnuClearScreenLog.Text = "Clear Screen Log";
            this.mnuClearScreenLog.Click += new System.EventHandler(this.mnuClearScreenLog_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuViewLog,
            this.mnuDeleteLog,
            this.toolStripSeparator1,
            this.mnuOptions});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // mnuViewLog
            // 
            this.mnuViewLog.Name = "mnuViewLog";
            this.mnuViewLog.Size = new System.Drawing.Size(155, 22);
            this.mnuViewLog.Text = "View Log File";
            this.mnuViewLog.Click += new System.EventHandler(this.mnuViewLog_Click);
            // 
            // mnuDeleteLog
            // 
            this.mnuDeleteLog.Name = "mnuDeleteLog";
            this.mnuDeleteLog.Size = new System.Drawing.Size(155, 22);
            this.mnuDeleteLog.Text = "Delete Log File";
            this.mnuDeleteLog.Click += new System.EventHandler(this.mnuDeleteLog_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(152, 6);
            // 
            // mnuOptions
            // 
            this.mnuOptions.Name = "mnuOptions";
            this.mnuOptions.Size = new System.Drawing.Size(155, 22);
            this.mnuOptions.Text = "Options...";
            this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAbout});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(114, 22);
            this.mnuAbout.Text = "About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuTray;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Background Processor";
            this.notifyIcon.Visible = true;
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.notifyIcon_BalloonTipClicked);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // contextMenuTray
            // 
            this.contextMenuTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTrayOpen,
            this.mnuTraySyncNow,
            this.toolStripSeparator2,
            this.mnuTrayExit});
            this.contextMenuTray.Name = "contextMenuStrip1";
            this.contextMenuTray.Size = new System.Drawing.Size(133, 76);
            // 
            // mnuTrayOpen
            // 
            this.mnuTrayOpen.Name = "mnuTrayOpen";
            this.mnuTrayOpen.Size = new System.Drawing.Size(132, 22);
            this.mnuTrayOpen.Text = "Open";
            this.mnuTrayOpen.Click += new System.EventHandler(this.mnuTrayOpen_Click);
            // 
            // mnuTraySyncNow
            // 
            this.mnuTraySyncNow.Name = "mnuTraySyncNow";
            this.mnuTraySyncNow.Size = new System.Drawing.Size(132, 22);
            this.mnuTraySyncNow.Text = "Sync Now";
            this.mnuTraySyncNow.Click += new System.EventHandler(this.mnuTraySyncNow_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(129, 6);
            // 
            // mnuTrayExit
            // 
            this.mnuTrayExit.Name = "mnuTrayExit";
            this.mnuTrayExit.Size = new System.Drawing.Size(132, 22);
            this.mnuTrayExit.Text = "Exit";
            this.mnuTrayExit.Click += new System.EventHandler(this.mnuTrayExit_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Last Data Sync:";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(510, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(108, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Last License Update:";
            // 
            // lblLastDataSync
            // 
            this.lblLastDataSync.AutoSize = true;
            this.lblLastDataSync.Location = new System.Drawing.Point(141, 60);
            this.lblLastDataSync.Name = "lblLastDataSync";
            this.lblLastDataSync.Size = new System.Drawing.Size(54, 13);
            this.lblLastDataSync.TabIndex = 2;
            this.lblLastDataSync.Text = "DataSync";
            // 
            // lblLastLicenseSync
            // 
            this.lblLastLicenseSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLastLicenseSync.AutoSize = true;
            this.lblLastLicenseSync.Location = new System.Drawing.Point(642, 54);
            this.lblLastLicenseSync.Name = "lblLastLicenseSync";
            this.lblLastLicenseSync.Size = new System.Drawing.Size(68, 13);
            this.lblLastLicenseSync.TabIndex = 8;
            this.lblLastLicenseSync.Text = "LicenseSync";
            // 
            // lblNodeID
            // 
            this.lblNodeID.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblNodeID.AutoSize = true;
            this.lblNodeID.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNodeID.Location = new System.Drawing.Point(658, 10);
            this.lblNodeID.Name = "lblNodeID";
            this.lblNodeID.Size = new System.Drawing.Size(109, 20);
            this.lblNodeID.TabIndex = 6;
            this.lblNodeID.Text = "9999999999";
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(602, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Node ID:";
            // 
            // lblLastDBBackup
            // 
            this.lblLastDBBackup.AutoSize = true;
            this.lblLastDBBackup.Location = new System.Drawing.Point(141, 82);
            this.lblLastDBBackup.Name = "lblLastDBBackup";
            this.lblLastDBBackup.Size = new System.Drawing.Size(59, 13);
            this.lblLastDBBackup.TabIndex = 4;
            this.lblLastDBBackup.Text = "DBBackup";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 82);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(123, 13);
            this.label5.TabIndex = 3;
            this.label5.Text = "Last Off-Site DB Backup";
            // 
            // lblLicenseType
            // 
            this.lblLicenseType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLicenseType.AutoSize = true;
            this.lblLicenseType.Location = new System.Drawing.Point(642, 76);
            this.lblLicenseType.Name = "lblLicenseType";
            this.lblLicenseType.Size = new System.Drawing.Size(68, 13);
            this.lblLicenseType.TabIndex = 10;
            this.lblLicenseType.Text = "LicenseType";
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(510, 76);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(74, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "License Type:";
            // 
            // lblLicenseExpireDate
            // 
            this.lblLicenseExpireDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLicenseExpireDate.AutoSize = true;
            this.lblLicenseExpireDate.Location = new System.Drawing.Point(642, 98);
            this.lblLicenseExpireDate.Name = "lblLicenseExpireDate";
            this.lblLicenseExpireDate.Size = new System.Drawing.Size(73, 13);
            this.lblLicenseExpireDate.TabIndex = 12;
            this.lblLicenseExpireDate.Text = "LicenseExpire";
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(510, 98);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(105, 13);
            this.label8.TabIndex = 11;
            this.label8.Text = "License Expire Date:";
            // 
            // groupSyncStatus
            // 
            this.groupSyncStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupSyncStatus.Controls.Add(this.cmdSyncAbort);
            this.groupSyncStatus.Controls.Add(this.lblSyncStatus4);
            this.groupSyncStatus.Controls.Add(this.lblSyncStatus3);
            this.groupSyncStatus.Controls.Add(this.lblSyncStatus2);
            this.groupSyncStatus.Controls.Add(this.lblSyncStatus1);
            this.groupSyncStatus.Location = new System.Drawing.Point(506, 157);
            this.groupSyncStatus.Name = "groupSyncStatus";
            this.groupSyncStatus.Size = new System.Drawing.Size(290, 235);
            this.groupSyncStatus.TabIndex = 1;
            this.groupSyncStatus.TabStop = false;
            this.groupSyncStatus.Text = "Sync Status";
            // 
            // cmdSyncAbort
            // 
            this.cmdSyncAbort.Location = new System.Drawing.Point(66, 199);
            this.cmdSyncAbort.Name = "cmdSyncAbort";
            this.cmdSyncAbort.Size = new System.Drawing.Size(163, 23);
            this.cmdSyncAbort.TabIndex = 4;
            this.cmdSyncAbort.Text = "Abort";
            this.cmdSyncAbort.UseVisualStyleBackColor = true;
            this.cmdSyncAbort.Click += new System.EventHandler(this.cmdSyncAbort_Click);
            // 
            // lblSyncStatus4
            // 
            this.lblSyncStatus4.Location = new System.Drawing.Point(16, 141);
            this.lblSyncStatus4.Name = "lblSyncStatus4";
            this.lblSyncStatus4.Size = new System.Drawing.Size(257, 42);
            this.lblSyncStatus4.TabIndex = 3;
            this.lblSyncStatus4.Text = "SyncStatus4";
            this.lblSyncStatus4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblSyncStatus3
            // 
            this.lblSyncStatus3.Location = new System.Drawing.Point(16, 103);
            this.lblSyncStatus3.Name = "lblSyncStatus3";
            this.lblSyncStatus3.Size = new System.Drawing.Size(257, 38);
            this.lblSyncStatus3.TabIndex = 2;
            this.lblSyncStatus3.Text = "SyncStatus3";
            this.lblSyncStatus3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblSyncStatus2
            // 
            this.lblSyncStatus2.Location = new System.Drawing.Point(16, 64);
            this.lblSyncStatus2.Name = "lblSyncStatus2";
            this.lblSyncStatus2.Size = new System.Drawing.Size(257, 39);
            this.lblSyncStatus2.TabIndex = 1;
            this.lblSyncStatus2.Text = "SyncStatus2";
            this.lblSyncStatus2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblSyncStatus1
            // 
            this.lblSyncStatus1.Location = new System.Drawing.Point(16, 30);
            this.lblSyncStatus1.Name = "lblSyncStatus1";
            this.lblSyncStatus1.Size = new System.Drawing.Size(257, 34);
            this.lblSyncStatus1.TabIndex = 0;
            this.lblSyncStatus1.Text = "SyncStatus1";
            this.lblSyncStatus1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pnlSyncInfo
            // 
            this.pnlSyncInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSyncInfo.Controls.Add(this.chkForceDownload);
            this.pnlSyncInfo.Controls.Add(this.lblLastDBBackup);
            this.pnlSyncInfo.Controls.Add(this.cmdRunBackground);
            this.pnlSyncInfo.Controls.Add(this.chkBackground);
            this.pnlSyncInfo.Controls.Add(this.lblLicenseExpireDate);
            this.pnlSyncInfo.Controls.Add(this.label1);
            this.pnlSyncInfo.Controls.Add(this.label8);
            this.pnlSyncInfo.Controls.Add(this.lblLicenseType);
            this.pnlSyncInfo.Controls.Add(this.lblLastDataSync);
            this.pnlSyncInfo.Controls.Add(this.label6);
            this.pnlSyncInfo.Controls.Add(this.label5);
            this.pnlSyncInfo.Controls.Add(this.label3);
            this.pnlSyncInfo.Controls.Add(this.label2);
            this.pnlSyncInfo.Controls.Add(this.lblNodeID);
            this.pnlSyncInfo.Controls.Add(this.lblLastLicenseSync);
            this.pnlSyncInfo.Location = new System.Drawing.Point(12, 29);
            this.pnlSyncInfo.Name = "pnlSyncInfo";
            this.pnlSyncInfo.Size = new System.Drawing.Size(784, 122);
            this.pnlSyncInfo.TabIndex = 2;
            // 
            // chkForceDownload
            // 
            this.chkForceDownload.AutoSize = true;
            this.chkForceDownload.Location = new System.Drawing.Point(9, 39);
            this.chkForceDownload.Name = "chkForceDownload";
            this.chkForceDownload.Size = new System.Drawing.Size(142, 17);
            this.chkForceDownload.TabIndex = 14;
            this.chkForceDownload.Text = "Force full data download";
            this.chkForceDownload.UseVisualStyleBackColor = true;
            // 
            // cmdInstallUpdate
            // 
            this.cmdInstallUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdInstallUpdate.Location = new System.Drawing.Point(506, 406);
            this.cmdInstallUpdate.Name = "cmdInstallUpdate";
            this.cmdInstallUpdate.Size = new System.Drawing.Size(93, 30);
            this.cmdInstallUpdate.TabIndex = 16;
            this.cmdInstallUpdate.Text = "Install Update";
            this.cmdInstallUpdate.UseVisualStyleBackColor = true;
            this.cmdInstallUpdate.Click += new System.EventHandler(this.cmdInstallUpdate_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(808, 448);
            this.Controls.Add(this.cmdInstallUpdate);
            this.Controls.Add(this.pnlSyncInfo);
            this.Controls.Add(this.groupSyncStatus);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Background Processor";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Shown += new System.EventHandler(this.frmMain_Shown);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.contextMenuTray.ResumeLayout(false);
            this.groupSyncStatus.ResumeLayout(false);
            this.pnlSyncInfo.ResumeLayout(false);
            this.pnlSyncInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuOptions;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuAbout;
        private System.Windows.Forms.ToolStripMenuItem mnuViewLog;
        private System.Windows.Forms.ToolStripMenuItem mnuDeleteLog;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        public System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label lblLastDataSync;
        public System.Windows.Forms.Label lblLastLicenseSync;
        private System.Windows.Forms.ContextMenuStrip contextMenuTray;
        private System.Windows.Forms.ToolStripMenuItem mnuTrayOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuTraySyncNow;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem mnuTrayExit;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuCopyScreenLog;
        private System.Windows.Forms.ToolStripMenuItem mnuClearScreenLog;
        private System.Windows.Forms.Label lblNodeID;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.Label lblLastDBBackup;
        private System.Windows.Forms.Label label5;
        public System.Windows.Forms.Label lblLicenseType;
        private System.Windows.Forms.Label label6;
        public System.Windows.Forms.Label lblLicenseExpireDate;
        private System.Windows.Forms.Label label8;
        public System.Windows.Forms.GroupBox groupSyncStatus;
        public System.Windows.Forms.Label lblSyncStatus4;
        public System.Windows.Forms.Label lblSyncStatus3;
        public System.Windows.Forms.Label lblSyncStatus2;
        public System.Windows.Forms.Label lblSyncStatus1;
        public System.Windows.Forms.Button cmdSyncAbort;
        public System.Windows.Forms.CheckBox chkBackground;
        public System.Windows.Forms.Button cmdRunBackground;
        private System.Windows.Forms.Panel pnlSyncInfo;
        public System.Windows.Forms.CheckBox chkForceDownload;
        public System.Windows.Forms.Button cmdInstallUpdate;
    }
}
