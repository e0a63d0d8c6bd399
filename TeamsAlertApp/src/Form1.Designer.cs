namespace TeamsAlertApp
{
	partial class Form1
	{
		private System.ComponentModel.IContainer components;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.txtChimeServerUrl = new System.Windows.Forms.TextBox();
			this.btnConnect = new System.Windows.Forms.Button();
			this._trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this._trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsmOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmExit = new System.Windows.Forms.ToolStripMenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.chkPlaySound = new System.Windows.Forms.CheckBox();
			this.chkStartAutomatically = new System.Windows.Forms.CheckBox();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.minimizeToTrayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsslSpacer = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.tsslVersionNumber = new System.Windows.Forms.ToolStripStatusLabel();
			this.llLogs = new System.Windows.Forms.LinkLabel();
			this.label3 = new System.Windows.Forms.Label();
			this.picConnection = new System.Windows.Forms.PictureBox();
			this.lblConnectionState = new System.Windows.Forms.Label();
			this._trayMenu.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picConnection)).BeginInit();
			this.SuspendLayout();
			// 
			// txtChimeServerUrl
			// 
			this.txtChimeServerUrl.Location = new System.Drawing.Point(12, 34);
			this.txtChimeServerUrl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtChimeServerUrl.Name = "txtChimeServerUrl";
			this.txtChimeServerUrl.Size = new System.Drawing.Size(388, 25);
			this.txtChimeServerUrl.TabIndex = 0;
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(301, 66);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(99, 32);
			this.btnConnect.TabIndex = 1;
			this.btnConnect.Text = "Connect";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// _trayIcon
			// 
			this._trayIcon.ContextMenuStrip = this._trayMenu;
			this._trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("_trayIcon.Icon")));
			this._trayIcon.Text = "Chime Alert Assistant";
			this._trayIcon.Visible = true;
			this._trayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this._trayIcon_MouseDoubleClick);
			// 
			// _trayMenu
			// 
			this._trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsmOpen,
			this.tsmExit});
			this._trayMenu.Name = "_trayMenu";
			this._trayMenu.Size = new System.Drawing.Size(104, 48);
			// 
			// tsmOpen
			// 
			this.tsmOpen.Name = "tsmOpen";
			this.tsmOpen.Size = new System.Drawing.Size(103, 22);
			this.tsmOpen.Text = "&Open";
			this.tsmOpen.Click += new System.EventHandler(this.tsmOpen_Click);
			// 
			// tsmExit
			// 
			this.tsmExit.Name = "tsmExit";
			this.tsmExit.Size = new System.Drawing.Size(103, 22);
			this.tsmExit.Text = "E&xit";
			this.tsmExit.Click += new System.EventHandler(this.tsmExit_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(115, 17);
			this.label1.TabIndex = 3;
			this.label1.Text = "Chime Server URL:";
			// 
			// chkPlaySound
			// 
			this.chkPlaySound.AutoSize = true;
			this.chkPlaySound.Location = new System.Drawing.Point(12, 104);
			this.chkPlaySound.Name = "chkPlaySound";
			this.chkPlaySound.Size = new System.Drawing.Size(143, 21);
			this.chkPlaySound.TabIndex = 6;
			this.chkPlaySound.Text = "Play Sound On Alert";
			this.chkPlaySound.UseVisualStyleBackColor = true;
			this.chkPlaySound.CheckedChanged += new System.EventHandler(this.chkPlaySound_CheckedChanged);
			// 
			// chkStartAutomatically
			// 
			this.chkStartAutomatically.AutoSize = true;
			this.chkStartAutomatically.Location = new System.Drawing.Point(12, 131);
			this.chkStartAutomatically.Name = "chkStartAutomatically";
			this.chkStartAutomatically.Size = new System.Drawing.Size(219, 21);
			this.chkStartAutomatically.TabIndex = 7;
			this.chkStartAutomatically.Text = "Start Automatically with Windows";
			this.chkStartAutomatically.UseVisualStyleBackColor = true;
			this.chkStartAutomatically.CheckedChanged += new System.EventHandler(this.chkStartAutomatically_CheckedChanged);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripDropDownButton1,
			this.tsslSpacer,
			this.toolStripStatusLabel1,
			this.tsslVersionNumber});
			this.statusStrip1.Location = new System.Drawing.Point(0, 196);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(414, 22);
			this.statusStrip1.TabIndex = 8;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripDropDownButton1
			// 
			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.minimizeToTrayToolStripMenuItem,
			this.exitToolStripMenuItem});
			this.toolStripDropDownButton1.Image = global::TeamsAlertApp.Properties.Resources.favicon;
			this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			this.toolStripDropDownButton1.Size = new System.Drawing.Size(67, 20);
			this.toolStripDropDownButton1.Text = "Menu";
			// 
			// minimizeToTrayToolStripMenuItem
			// 
			this.minimizeToTrayToolStripMenuItem.Name = "minimizeToTrayToolStripMenuItem";
			this.minimizeToTrayToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.minimizeToTrayToolStripMenuItem.Text = "&Minimize to tray";
			this.minimizeToTrayToolStripMenuItem.Click += new System.EventHandler(this.minimizeToTrayToolStripMenuItem_Click);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// tsslSpacer
			// 
			this.tsslSpacer.Name = "tsslSpacer";
			this.tsslSpacer.Size = new System.Drawing.Size(281, 17);
			this.tsslSpacer.Spring = true;
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(51, 17);
			this.toolStripStatusLabel1.Text = "Version: ";
			// 
			// tsslVersionNumber
			// 
			this.tsslVersionNumber.Name = "tsslVersionNumber";
			this.tsslVersionNumber.Size = new System.Drawing.Size(0, 17);
			// 
			// llLogs
			// 
			this.llLogs.AutoSize = true;
			this.llLogs.Location = new System.Drawing.Point(126, 155);
			this.llLogs.Name = "llLogs";
			this.llLogs.Size = new System.Drawing.Size(77, 17);
			this.llLogs.TabIndex = 9;
			this.llLogs.TabStop = true;
			this.llLogs.Text = "placeholder";
			this.llLogs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llLogs_LinkClicked);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 155);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(108, 17);
			this.label3.TabIndex = 10;
			this.label3.Text = "Application Logs:";
			// 
			// picConnection
			// 
			this.picConnection.Image = global::TeamsAlertApp.Properties.Resources.error;
			this.picConnection.Location = new System.Drawing.Point(12, 66);
			this.picConnection.Name = "picConnection";
			this.picConnection.Size = new System.Drawing.Size(32, 32);
			this.picConnection.TabIndex = 5;
			this.picConnection.TabStop = false;
			// 
			// lblConnectionState
			// 
			this.lblConnectionState.AutoSize = true;
			this.lblConnectionState.Location = new System.Drawing.Point(50, 74);
			this.lblConnectionState.Name = "lblConnectionState";
			this.lblConnectionState.Size = new System.Drawing.Size(86, 17);
			this.lblConnectionState.TabIndex = 11;
			this.lblConnectionState.Text = "Disconnected";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(414, 218);
			this.ControlBox = false;
			this.Controls.Add(this.lblConnectionState);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.llLogs);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.chkStartAutomatically);
			this.Controls.Add(this.chkPlaySound);
			this.Controls.Add(this.picConnection);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.txtChimeServerUrl);
			this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Chime Teams Alerting ";
			this.Load += new System.EventHandler(this.Form1_Load);
			this._trayMenu.ResumeLayout(false);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picConnection)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.TextBox txtChimeServerUrl;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.NotifyIcon _trayIcon;
		private System.Windows.Forms.ContextMenuStrip _trayMenu;
		private System.Windows.Forms.ToolStripMenuItem tsmExit;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox picConnection;
		private System.Windows.Forms.CheckBox chkPlaySound;
		private System.Windows.Forms.CheckBox chkStartAutomatically;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripStatusLabel tsslVersionNumber;
		private System.Windows.Forms.LinkLabel llLogs;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
		private System.Windows.Forms.ToolStripMenuItem minimizeToTrayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripStatusLabel tsslSpacer;
		private System.Windows.Forms.ToolStripMenuItem tsmOpen;
		private System.Windows.Forms.Label lblConnectionState;
	}
}
