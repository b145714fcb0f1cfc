/*
 * Keeps a set of client profiles, tracks which one is selected, and turns a profile into the
 * ServerSettings used by the server side. The constructor falls back to ClientProfileData.Defaults
 * when no array is given, then selects the profile flagged IsDefault. Select looks a profile up by
 * name and keeps the current selection when nothing matches.
 */
using Caltavio.VidSeg.Client.Data;
using System.Linq;

namespace Caltavio.VidSeg.Client.Native.Profile
{
    public class ClientProfileCollection
    {
        public ClientProfileCollection(ClientProfile[] profiles = null)
        {
            Profiles = profiles ?? ClientProfileData.Defaults;

            // Default uses Single, so construction throws unless exactly one profile has IsDefault
            // set; when it succeeds, Selected is never null afterwards.
            Select(Default.Name);
        }

        /// <summary>
        /// Recomputed on every access. Single throws InvalidOperationException when no profile, or
        /// more than one, is flagged default.
        /// </summary>
        public ClientProfile Default => Profiles.Single(a => a.IsDefault);
        public ClientProfile Selected { get; private set; }
        public ClientProfile[] Profiles { get; }

        public void Select(string name)
        {
            // SingleOrDefault gives null for an unknown name but throws if two profiles share the
            // name.
            var selected = Profiles.SingleOrDefault(a => a.Name == name);
            // An unknown name leaves the selection unchanged; for example, Select("x") with no
            // profile named x keeps the previous profile selected.
            Selected = selected ?? Selected;
        }
    }

    public class ClientProfile
    {
        public string Name { get; set; }
        public string AuthServer { get; set; }
        public string AlgoServer { get; set; }
        public string ExportDaemon { get; set; }
        public string HomePage { get; set; }
        public string AllowOrigin { get; set; }
        public ushort HttpServerPort { get; set; }
        public ushort WebSocketPort { get; set; }

        public bool IsDefault { get; set; }
    }

    public static class ServerSettingsExtention
    {
        /// <summary>
        /// Name, HomePage and IsDefault are not carried over. BaseDirectory comes only from the
        /// argument, so it is null unless the caller passes one.
        /// </summary>
        public static ServerSettings ToServerSettings(this ClientProfile profile, string baseDirectory = null)
        {
            return new ServerSettings
            {
                AuthServer = profile.AuthServer,
                AlgoServer = profile.AlgoServer,
                ExportDaemon = profile.ExportDaemon,
                AllowOrigin = profile.AllowOrigin,
                HttpServerPort = profile.HttpServerPort,
                WebSocketPort = profile.WebSocketPort,
                BaseDirectory = baseDirectory,
            };
        }
    }
    public class ServerSettings
    {
        public string AuthServer { get; set; }
        public string AlgoServer { get; set; }
        public string ExportDaemon { get; set; }
        public string AllowOrigin { get; set; }
        public ushort HttpServerPort { get; set; }
        public ushort WebSocketPort { get; set; }
        // resources path.
        public string BaseDirectory { get; set; }
    }
}
