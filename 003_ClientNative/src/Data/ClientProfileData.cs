/*
 * Holds the built-in list of four client profiles: Local, Debug, Pre-Release and Production. Each
 * profile sets the auth, algorithm and export-daemon endpoints, the origin allowed to call the
 * client, the home page, and the two local ports. All four use HttpServerPort 16661 and
 * WebSocketPort 16699, so the profiles differ only in where they point. Production is the only
 * entry with IsDefault set. Local and Debug allow any origin with "*", while Pre-Release and
 * Production each allow one origin: their own home page without the trailing slash.
 */
using Caltavio.VidSeg.Client.Native.Profile;

namespace Caltavio.VidSeg.Client.Data
{
    /// <summary>
    /// Has only static data and no logic, so any choosing between profiles happens in the code that
    /// reads Defaults.
    /// </summary>
    public static class ClientProfileData
    {
        /// <summary>
        /// Entries that leave IsDefault unset keep the ClientProfile default for that property, so
        /// adding a second entry with IsDefault = true would give two defaults.
        /// </summary>
        public static readonly ClientProfile[] Defaults = new[] {
            new ClientProfile {
                // Unlike the other profiles, it uses plain http for its home page and connects to
                // local port numbers for every service.
                Name = "Local",
                AuthServer = "https://localhost:44356",
                AlgoServer = "wss://localhost:44316/imgmanalgo",
                ExportDaemon = "https://localhost:44364/",
                AllowOrigin = "*",
                HomePage = "http://localhost:5000/",
                HttpServerPort = 16661,
                WebSocketPort = 16699
            },

            new ClientProfile
            {
                Name = "Debug",
                AuthServer = "https://dev-auth.vendor.example",
                AlgoServer = "wss://dev-algo.vendor.example/imgmanalgo",
                ExportDaemon = "https://test-upload.vendor.example/",
                AllowOrigin = "*",
                HomePage = "https://test-debug.vendor.example/",
                HttpServerPort = 16661,
                WebSocketPort = 16699
            },
            new ClientProfile
            {
                Name = "Pre-Release",
                AuthServer = "https://qa-auth.vendor.example",
                AlgoServer = "wss://qa-algo.vendor.example/imgmanalgo",
                ExportDaemon = "https://qa-upload.vendor.example/",
                AllowOrigin = "https://test-1.vendor.example",
                HomePage = "https://test-1.vendor.example/",
                HttpServerPort = 16661,
                WebSocketPort = 16699
            },
            new ClientProfile
            {
                Name = "Production",
                AuthServer = "https://api.vendor.example",
                AlgoServer = "wss://algorithm.vendor.example/imgmanalgo",
                ExportDaemon = "https://static.vendor.example/",
                AllowOrigin = "https://desk.vendor.example",
                HomePage = "https://desk.vendor.example/",
                HttpServerPort = 16661,
                WebSocketPort = 16699,
                IsDefault = true,
            },
        };
    }
}
