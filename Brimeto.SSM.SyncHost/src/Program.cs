/*
 * Runs a Windows Forms message loop for a SystemTray built from the command line options.
 */
using System;
using System.Windows.Forms;
using Brimeto.Survey.Project;

namespace Brimeto.SSM.SyncHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new SystemTray(new ConsoleOptions(args)));
        }
    }
}
