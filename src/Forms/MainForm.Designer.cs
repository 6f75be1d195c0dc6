namespace BraleLia.Forms
{
	partial class MainForm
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.grpControls = new System.Windows.Forms.GroupBox();
			this.chkLogfile = new System.Windows.Forms.CheckBox();
			this.chkAutoconnect = new System.Windows.Forms.CheckBox();
			this.chkConnectmode = new System.Windows.Forms.CheckBox();
			this.btnConnectchat = new System.Windows.Forms.Button();
			this.btnConnect = new System.Windows.Forms.Button();
			this.notifyIconStatus = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextNotifyIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemHeader = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuItemChat = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemSimconn = new System.Windows.Forms.ToolStripMenuItem();
			this.tt_tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.grpControls.SuspendLayout();
			this.contextNotifyIcon.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpControls
			// 
			this.grpControls.BackColor = System.Drawing.Color.WhiteSmoke;
			this.grpControls.Controls.Add(this.chkLogfile);
			this.grpControls.Controls.Add(this.chkAutoconnect);
			this.grpControls.Controls.Add(this.chkConnectmode);
			this.grpControls.Controls.Add(this.btnConnectchat);
			this.grpControls.Controls.Add(this.btnConnect);
			this.grpControls.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.grpControls.Location = new System.Drawing.Point(0, 0);
			this.grpControls.Margin = new System.Windows.Forms.Padding(2);
			this.grpControls.Name = "grpControls";
			this.grpControls.Padding = new System.Windows.Forms.Padding(2);
			this.grpControls.Size = new System.Drawing.Size(216, 143);
			this.grpControls.TabIndex = 3;
			this.grpControls.TabStop = false;
			this.grpControls.Text = "Controls";
			// 
			// chkLogfile
			// 
			this.chkLogfile.AutoSize = true;
			this.chkLogfile.Location = new System.Drawing.Point(12, 87);
			this.chkLogfile.Name = "chkLogfile";
			this.chkLogfile.Size = new System.Drawing.Size(84, 17);
			this.chkLogfile.TabIndex = 4;
			this.chkLogfile.Text = "Keep log file";
			this.chkLogfile.UseVisualStyleBackColor = true;
			this.chkLogfile.CheckedChanged += new System.EventHandler(this.chkLogfile_CheckedChanged);
			// 
			// chkAutoconnect
			// 
			this.chkAutoconnect.AutoSize = true;
			this.chkAutoconnect.Enabled = false;
			this.chkAutoconnect.Location = new System.Drawing.Point(139, 110);
			this.chkAutoconnect.Name = "chkAutoconnect";
			this.chkAutoconnect.Size = new System.Drawing.Size(114, 17);
			this.chkAutoconnect.TabIndex = 3;
			this.chkAutoconnect.Text = "Chat auto connect";
			this.chkAutoconnect.UseVisualStyleBackColor = true;
			this.chkAutoconnect.Visible = false;
			this.chkAutoconnect.CheckedChanged += new System.EventHandler(this.chkAutoconnect_CheckedChanged);
			// 
			// chkConnectmode
			// 
			this.chkConnectmode.AutoCheck = false;
			this.chkConnectmode.AutoSize = true;
			this.chkConnectmode.Cursor = System.Windows.Forms.Cursors.No;
			this.chkConnectmode.Enabled = false;
			this.chkConnectmode.Location = new System.Drawing.Point(12, 110);
			this.chkConnectmode.Name = "chkConnectmode";
			this.chkConnectmode.Size = new System.Drawing.Size(113, 17);
			this.chkConnectmode.TabIndex = 2;
			this.chkConnectmode.Text = "SimConnect Mode";
			this.chkConnectmode.UseVisualStyleBackColor = true;
			this.chkConnectmode.CheckedChanged += new System.EventHandler(this.ChkConnectmode_CheckedChanged);
			// 
			// btnConnectchat
			// 
			this.btnConnectchat.Location = new System.Drawing.Point(3, 18);
			this.btnConnectchat.Name = "btnConnectchat";
			this.btnConnectchat.Size = new System.Drawing.Size(201, 29);
			this.btnConnectchat.TabIndex = 0;
			this.btnConnectchat.Text = "Connect to chat";
			this.btnConnectchat.UseVisualStyleBackColor = true;
			this.btnConnectchat.TextChanged += new System.EventHandler(this.btnConnectchat_TextChanged);
			this.btnConnectchat.Click += new System.EventHandler(this.BtnConnectchat_Click);
			// 
			// btnConnect
			// 
			this.btnConnect.Enabled = false;
			this.btnConnect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnConnect.Location = new System.Drawing.Point(3, 54);
			this.btnConnect.Margin = new System.Windows.Forms.Padding(2);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(201, 28);
			this.btnConnect.TabIndex = 1;
			this.btnConnect.Text = "Connect to FSX/P3D";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.TextChanged += new System.EventHandler(this.btnConnect_TextChanged);
			this.btnConnect.Click += new System.EventHandler(this.BtnConnect_Click);
			// 
			// notifyIconStatus
			// 
			this.notifyIconStatus.ContextMenuStrip = this.contextNotifyIcon;
			this.notifyIconStatus.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconStatus.Icon")));
			this.notifyIconStatus.Text = "BraleLia";
			this.notifyIconStatus.Visible = true;
			this.notifyIconStatus.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIconStatus_MouseDoubleClick);
			// 
			// contextNotifyIcon
			// 
			this.contextNotifyIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripMenuItemHeader,
			this.toolStripSeparator1,
			this.MenuItemChat,
			this.MenuItemSimconn});
			this.contextNotifyIcon.Name = "contextNotifyIcon";
			this.contextNotifyIcon.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.contextNotifyIcon.Size = new System.Drawing.Size(172, 76);
			this.contextNotifyIcon.Text = "Menu";
			// 
			// toolStripMenuItemHeader
			// 
			this.toolStripMenuItemHeader.Enabled = false;
			this.toolStripMenuItemHeader.Name = "toolStripMenuItemHeader";
			this.toolStripMenuItemHeader.Size = new System.Drawing.Size(171, 22);
			this.toolStripMenuItemHeader.Text = "BraleLia";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(168, 6);
			// 
			// MenuItemChat
			// 
			this.MenuItemChat.Name = "MenuItemChat";
			this.MenuItemChat.Size = new System.Drawing.Size(171, 22);
			this.MenuItemChat.Text = "Connect Chat";
			this.MenuItemChat.Click += new System.EventHandler(this.MenuItemChat_Click);
			// 
			// MenuItemSimconn
			// 
			this.MenuItemSimconn.Name = "MenuItemSimconn";
			this.MenuItemSimconn.Size = new System.Drawing.Size(171, 22);
			this.MenuItemSimconn.Text = "Open SimConnect";
			this.MenuItemSimconn.Click += new System.EventHandler(this.MenuItemSimconn_Click);
			// 
			// tt_tooltip
			// 
			this.tt_tooltip.Popup += new System.Windows.Forms.PopupEventHandler(this.tt_tooltip_Popup);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(207, 134);
			this.Controls.Add(this.grpControls);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "BraleLia";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.grpControls.ResumeLayout(false);
			this.grpControls.PerformLayout();
			this.contextNotifyIcon.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.GroupBox grpControls;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.Button btnConnectchat;
		private System.Windows.Forms.CheckBox chkConnectmode;
		private System.Windows.Forms.CheckBox chkLogfile;
		private System.Windows.Forms.CheckBox chkAutoconnect;
		private System.Windows.Forms.NotifyIcon notifyIconStatus;
		private System.Windows.Forms.ContextMenuStrip contextNotifyIcon;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHeader;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem MenuItemChat;
		private System.Windows.Forms.ToolStripMenuItem MenuItemSimconn;
		private System.Windows.Forms.ToolTip tt_tooltip;
	}
}
