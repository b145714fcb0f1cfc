/*
 * Holds the debug-mode flag and the selected client profile, and raises an event when either
 * changes. The constructor calls LoadSettings, which reloads the stored application settings and
 * selects the profile whose name was saved. SaveSettings writes the selected profile's name back
 * and saves.
 */
using Caltavio.VidSeg.Client.Native.Profile;
using System;
using System.Diagnostics;
using System.Reflection;
using Serilog;

namespace Caltavio.VidSeg.Client
{
    public class DebugManager
    {
        private readonly ILogger logger;

        public DebugManager(ILogger logger)
        {
            this.logger = logger;
            // This runs before any handler can subscribe, so the OnProfileChange raised here
            // reaches no handler.
            LoadSettings();
        }

        public event EventHandler<bool> OnDebugModeChange;
        public event EventHandler<ClientProfile> OnProfileChange;
        public bool IsDebugMode { get; set; }
        public ClientProfileCollection Profiles { get; } = new ClientProfileCollection(null);
        public ClientProfile Profile => Profiles.Selected;
        public static FileVersionInfo GetFileVersionInfo()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Null toggles the flag, while true or false sets it directly. The event fires only on a
        /// real change, e.g. setting true while already on logs the message but raises nothing.
        /// </summary>
        public void SetDebugMode(bool? enableDebugMode = default)
        {
            var oldIsDebugMode = IsDebugMode;

            IsDebugMode = enableDebugMode ?? (!IsDebugMode);

            if (IsDebugMode)
            {
                logger.Information("Switched to debug mode.");
            }


            if (IsDebugMode != oldIsDebugMode)
            {
                OnDebugModeChange?.Invoke(this, IsDebugMode);
            }
        }

        public void LoadSettings()
        {
            Properties.Settings.Default.Reload();

            Profiles.Select(Properties.Settings.Default.Profile);
            OnProfileChange?.Invoke(this, Profile);
        }

        public void SaveSettings()
        {
            Properties.Settings.Default.Profile = Profiles.Selected.Name;

            Properties.Settings.Default.Save();
        }
    }
}
