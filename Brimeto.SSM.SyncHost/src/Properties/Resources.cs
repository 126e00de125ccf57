using System.Drawing;
using System.IO;

namespace Brimeto.SSM.SyncHost.Properties
{
    /// <summary>
    /// The program's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon. brimeto.ico is a blank placeholder: the art is missing.
        /// </summary>
        internal static Icon brimeto
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("Brimeto.SSM.SyncHost.Resources.brimeto.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
