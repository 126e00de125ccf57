/*
 * Runs a hidden, fully transparent form that opens the service hosts on load and closes itself
 * once no service has been active for about the configured delay. The countdown timer keeps
 * ticking the whole time. Service lifetime events disarm the countdown when services start and
 * rearm it when all have stopped. Closing the form, by countdown or the tray Exit item, closes the
 * hosts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brimeto.Survey.Project;
using System.Diagnostics;
using Brimeto.Survey.Project.SyncService;

namespace Brimeto.SSM.SyncHost
{
    public partial class SystemTray : Form
    {
        public SystemTray(ConsoleOptions consoleOptions)
        {
            InitializeComponent();

            if (consoleOptions.Tray)
            {
                InitializeNotifyIcon();
            }

            // Delay is in seconds and zero falls back to 10. Values above int.MaxValue / 500
            // (4294967) are capped so that multiplying by 500 ms cannot overflow an int.
            uint shutdownDelaySeconds = consoleOptions.Delay;

            // Use a signed value for time intervals, just in case
            int shutdownDelayTicks = shutdownDelaySeconds > 0 
                ? (shutdownDelaySeconds > (int.MaxValue / 500) ? int.MaxValue / 500 : (int)shutdownDelaySeconds) 
                : 10;

            // Two ticks make up the delay, so each tick lasts half of it
            // A Delay of 30 gives 15000 ms here.
            CountdownTimer.Interval = shutdownDelayTicks * 500;
        }

        private static TraceSwitch ShutDownTimerSwitch = new TraceSwitch("ShutDownTimer", "Log the usage of service instances.");
        private bool m_ShutdownTimerArmed;
        private int m_ShutdownTickCount;

        private void InitializeNotifyIcon()
        {
            SyncHostNotifyIcon.Icon = Properties.Resources.brimeto;
            SyncHostNotifyIcon.Text = "Brimeto Survey Project Sync Host";
            SyncHostNotifyIcon.Visible = true;

            ToolStripItem item = SyncHostNotifyIcon.ContextMenuStrip.Items["Exit"];
            item.Click += new EventHandler(exitMenuItem_Click);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Handlers are attached before OpenHosts runs, so any lifetime event it raises reaches
            // them.
            ServiceLifetimeMonitor.ServicesStarted += ServiceLifetimeMonitor_ServicesStarted;
            ServiceLifetimeMonitor.AllServicesStopped += ServiceLifetimeMonitor_AllServicesStopped;

            // Arming with a count of 1 before the hosts open means the form closes on the second
            // tick unless a service start disarms it first.
            m_ShutdownTickCount = 1;
            m_ShutdownTimerArmed = true;
            CountdownTimer.Enabled = true;

            ServiceHostsManager.OpenHosts();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            ServiceHostsManager.CloseHosts();

            ServiceLifetimeMonitor.ServicesStarted -= ServiceLifetimeMonitor_ServicesStarted;
            ServiceLifetimeMonitor.AllServicesStopped -= ServiceLifetimeMonitor_AllServicesStopped;

            CountdownTimer.Dispose();

            base.OnFormClosing(e);
        }

        private void CountDownTimer_Tick(object sender, EventArgs e)
        {
            if (m_ShutdownTimerArmed)
            {
                // The pre-decrement from 1 leaves 0 on the first armed tick; the second tick gives
                // -1 and closes the form.
                if (--m_ShutdownTickCount < 0)
                {
                    this.Close();
                }
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ServiceLifetimeMonitor_ServicesStarted(object sender, EventArgs e)
        {
            // The timer keeps running; its ticks do nothing until AllServicesStopped rearms the
            // countdown.
            m_ShutdownTimerArmed = false;
        }

        private void ServiceLifetimeMonitor_AllServicesStopped(object sender, EventArgs e)
        {
            // Resetting to 1 restarts the full two-tick grace period, whatever count was left
            // before.
            m_ShutdownTickCount = 1;
            m_ShutdownTimerArmed = true;
        }
    }
}
