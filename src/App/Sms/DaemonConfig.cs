using System.IO;
using ZALRELIN.Configuration;

namespace App.Sms
{
    /// <summary>
    /// The settings of the agent app on the phone. The package file, its version page and download address
    /// come from BaseConfig's Drivers section; the agent's port is the setting Port of the section
    /// [AndroidDaemon] (default 5000), and its setting Update (default true) lets the agent be updated. CreateDefault describes the connector agent, Create(UpdateStage.Start)
    /// the full app that PackageUpdateTask keeps up to date.
    /// </summary>
    internal class DaemonConfig
    {
        public const int DefaultPort = 5000;

        public static DaemonConfig CreateDefault()
        {
            return Create(UpdateStage.Check);
        }

        public static DaemonConfig Create(UpdateStage variant)
        {
            BaseConfig config = BaseConfig.Instance;
            DaemonConfig settings = new DaemonConfig();
            settings.Variant = variant;
            settings.Port = config.GetSection("AndroidDaemon").ReadInt("Port", DefaultPort);
            settings.IsEnabled = config.GetSection("AndroidDaemon").ReadBool("Update", true);
            settings.DaemonName = variant == UpdateStage.Start ? ConnectorConfig.AppPackageName : ConnectorConfig.ConnectorPackageName;
            settings.ExecutableName = settings.DaemonName;
            settings.LocalDaemonPath = config.Drivers.LocalDaemonPath;
            settings.CommonDaemonPath = config.Drivers.AppDaemonPath;
            settings.DaemonFileName = Path.GetFileName(settings.LocalDaemonPath);
            settings.LogFileName = config.Drivers.DaemonVersionNameURL;
            settings.ServiceName = config.Drivers.DaemonDownloadURL;
            // "am start" with the launcher intent limited to the package starts its main activity.
            settings.StartArguments = "-a android.intent.action.MAIN -c android.intent.category.LAUNCHER " + settings.DaemonName;
            settings.Version = settings.StartArguments;
            return settings;
        }

        /// <summary>The agent's TCP port on the phone.</summary>
        public int Port;

        /// <summary>The agent's package name.</summary>
        public string DaemonName;

        /// <summary>The name of the package file the program ships.</summary>
        public string DaemonFileName;

        /// <summary>The package file beside the program.</summary>
        public string LocalDaemonPath;

        /// <summary>The package file in the shared drivers folder, kept at the newest version.</summary>
        public string CommonDaemonPath;

        /// <summary>The address of the page that names the newest package version.</summary>
        public string LogFileName;

        /// <summary>The address the newest package is downloaded from.</summary>
        public string ServiceName;

        /// <summary>The "am start" arguments that start the agent.</summary>
        public string StartArguments;

        /// <summary>The start arguments under the name DaemonManager starts the agent with.</summary>
        public string Version;

        /// <summary>The name "am force-stop" stops the agent by.</summary>
        public string ExecutableName;

        public UpdateStage Variant;

        /// <summary>Whether a newer agent package is looked for and installed (the setting Update).</summary>
        public bool IsEnabled;
    }
}
