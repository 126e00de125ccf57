using System;
using System.Globalization;

namespace Brimeto.Survey.Project
{
    /// <summary>
    /// The program's command line options: /tray shows the tray icon, /delay:N sets the shutdown
    /// delay in seconds.
    /// </summary>
    public class ConsoleOptions
    {
        public ConsoleOptions(string[] args)
        {
            foreach (string arg in args)
            {
                if (String.Equals(arg, "/tray", StringComparison.OrdinalIgnoreCase))
                {
                    Tray = true;
                }
                else if (arg.StartsWith("/delay:", StringComparison.OrdinalIgnoreCase))
                {
                    // A delay that is not a number leaves Delay at 0.
                    uint delay;
                    UInt32.TryParse(arg.Substring("/delay:".Length), NumberStyles.None, CultureInfo.InvariantCulture, out delay);
                    Delay = delay;
                }
            }
        }

        public bool Tray { get; private set; }

        public uint Delay { get; private set; }
    }
}
