namespace Brimeto.SSM.SyncHost
{
    partial class SystemTray
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon SyncHostNotifyIcon;
        private System.Windows.Forms.ContextMenuStrip SyncHostContextMenu;
        private System.Windows.Forms.ToolStripMenuItem Exit;
        private System.Windows.Forms.Timer CountdownTimer;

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
            this.SyncHostNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SyncHostContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.CountdownTimer = new System.Windows.Forms.Timer(this.components);
            this.SyncHostContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // SyncHostNotifyIcon
            // 
            this.SyncHostNotifyIcon.ContextMenuStrip = this.SyncHostContextMenu;
            this.SyncHostNotifyIcon.Visible = true;
            // 
            // SyncHostContextMenu
            // 
            this.SyncHostContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Exit});
            this.SyncHostContextMenu.Name = "SyncHostContextMenu";
            this.SyncHostContextMenu.Size = new System.Drawing.Size(103, 28);
            // 
            // Exit
            // 
            this.Exit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(102, 24);
            this.Exit.Tag = "Exit";
            this.Exit.Text = "Exit";
            // 
            // CountdownTimer
            // 
            this.CountdownTimer.Interval = 10000;
            this.CountdownTimer.Tick += new System.EventHandler(this.CountDownTimer_Tick);
            // 
            // SystemTray
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(8, 7);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SystemTray";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Brimeto Survey Project Sync Host";
            this.SyncHostContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
