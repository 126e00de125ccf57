/*
 * Tests a tray sync host and how its command line is read. The first test runs the tray form on
 * its own STA thread with a one second delay. When the form is shown, it opens a client session,
 * and a Windows Forms timer disposes that session 2.5 seconds later. The test thread then waits
 * for the form's message loop to end on its own. Afterwards it checks when the session ended,
 * whether that thread caught any exception, and that the hosts report closed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Brimeto.SSM.SyncHost;
using Brimeto.Survey.Project;
using Brimeto.Survey.Project.SyncService;
using Xunit;

// The hosts open once per process and SystemTray counts every live service instance, so no test
// runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimeto.SSM.Tests
{
    public class SyncHostTests
    {
        [Fact]
        public void HostStaysOpenWhileASessionLivesThenClosesItselfAndTheHosts()
        {
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan sessionEnded = TimeSpan.Zero;
            // Written on the UI thread and read only after Join returns, which orders the write
            // before the reads.
            Exception failure = null;
            Thread ui = new Thread(() =>
            {
                try
                {
                    SystemTray tray = new SystemTray(new ConsoleOptions(new[] { "/tray", "/delay:1" }));
                    PublishEdits session = null;
                    System.Windows.Forms.Timer endSession = new System.Windows.Forms.Timer { Interval = 2500 };
                    // A client session starts once the host is up, and ends well past the 1 second delay.
                    tray.Shown += (sender, e) => { session = new PublishEdits(); endSession.Start(); };
                    endSession.Tick += (sender, e) => { endSession.Stop(); sessionEnded = clock.Elapsed; session.Dispose(); };
                    Application.Run(tray);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            // Windows Forms needs a single-threaded apartment for the form and its message loop.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            // Join returns false on timeout, so a host that never closes fails here instead of
            // hanging the run.
            Assert.True(ui.Join(TimeSpan.FromSeconds(30)), "the host did not close itself");
            Assert.Null(failure);
            // If the form closed before the timer fired, Tick never ran and sessionEnded stays
            // zero, so this fails.
            Assert.True(sessionEnded > TimeSpan.FromSeconds(2), "the host closed while a session was alive");
            Assert.True(ServiceHostsManager.HostsClosed);
        }

        [Fact]
        public void CommandLineSetsTrayAndDelayAndADelayThatIsNoNumberStaysZero()
        {
            ConsoleOptions given = new ConsoleOptions(new[] { "/tray", "/delay:30" });
            Assert.True(given.Tray);
            Assert.Equal(30u, given.Delay);

            ConsoleOptions garbled = new ConsoleOptions(new[] { "/delay:soon" });
            Assert.False(garbled.Tray);
            Assert.Equal(0u, garbled.Delay);
        }
    }
}
