/*
 * Declares the assembly version and visibility attributes, and exposes one shared application
 * settings object through Default.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Configuration;
using Brimeto.Survey.Project.SyncService;

#region Assembly Attributes

[assembly: AssemblyVersion("1.0.3.0")]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]

#endregion

namespace Brimeto.SSM.SyncHost.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads and writes of its properties are serialized
        /// across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
