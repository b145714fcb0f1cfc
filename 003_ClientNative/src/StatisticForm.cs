/*
 * Builds server settings from the DebugManager profile, an AuthManager on the local HTTP port's
 * /api/, and a SimpleServer that fills its container through ConfigureServices. When the form
 * loads, the server starts and then the user is shown. Logging out refreshes that label, and
 * closing the form disposes the server. WndProc brings the window back when WM_SHOWME arrives.
 */
using System;
using System.IO.Abstractions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Native;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.Service;
using Caltavio.VidSeg.Client.Native.SharedEntity;
using Caltavio.VidSeg.Client.Native.Storage;
using Caltavio.VidSeg.Client.Properties;
using Caltavio.VidSeg.VideoProcessor.Ffmpeg;

namespace Caltavio.VidSeg.Client
{
    /// <summary>
    /// The program's window: it runs the local servers of the selected profile and shows the signed-in user.
    /// </summary>
    public class StatisticForm : Form
    {
        private readonly ILogger logger;
        private readonly ServerSettings settings;
        private readonly AuthManager authManager;
        private readonly SimpleServer server;
        private readonly Label userLabel = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly Button logOutButton = new Button { Dock = DockStyle.Top, Text = Resources.Info_Ui_LogOutButton };

        public StatisticForm(ILogger logger)
        {
            this.logger = logger;
            settings = new DebugManager(logger).Profile.ToServerSettings();
            authManager = new AuthManager(logger, $"http://localhost:{settings.HttpServerPort}/api/");
            server = new SimpleServer(logger, ConfigureServices);

            Text = Resources.Tray_Ui_Caption_Normal;
            Icon = Resources.OpenRabbit;
            // With both docked to the top, the control added last is placed highest, so the label
            // sits above the button.
            Controls.Add(logOutButton);
            Controls.Add(userLabel);

            // The label is reloaded after logging out, so it empties once GetUserInfo returns
            // null.
            logOutButton.Click += async (s, e) =>
            {
                await authManager.LogOut();
                await ShowUser();
            };
            // The server is awaited before the user query, so the query runs only after
            // StartServerAsync has finished.
            Load += async (s, e) =>
            {
                await server.StartServerAsync();
                await ShowUser();
            };
            FormClosed += (s, e) => server.Dispose();
        }

        protected override void WndProc(ref Message m)
        {
            // The window is shown before it is restored and activated. Every message, this one
            // included, still goes to base.WndProc.
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                Show();
                WindowState = FormWindowState.Normal;
                Activate();
            }
            base.WndProc(ref m);
        }

        private void ConfigureServices(Container container)
        {
            // The generic overload registers under the static type, so the logger is registered as
            // ILogger. Type registrations are built lazily, so their order here does not matter.
            container.Register(logger);
            container.Register(settings);
            container.Register<IFileSystem, FileSystem>();
            container.Register<IHardwareService, HardwareService>();
            container.Register<IActivityStorage, ActivityStorage>();
            container.Register<ResponseService>();
            // This instance is registered as built, so the whole container shares the one
            // SessionService holding the OnProjectChanged callback.
            container.Register(new SessionService(OnProjectChanged));
            container.Register<IProcessExecutor, ProcessExecutor>();
            container.Register<IExtractService, ExtractService>();
            container.Register<VideoService>();
            container.Register<IHttpServiceServer, HttpServiceServer>();
            container.Register<IWebSocketServiceServer, WebSocketServiceServer>();
        }

        private void OnProjectChanged(object sender, Project project)
        {
            // BeginInvoke queues the caption change onto the UI thread without waiting, whichever
            // thread reports the change.
            BeginInvoke((Action)(() => Text = project.Status == ProcessStatus.Processing
                ? Resources.Tray_Ui_Caption_Processing
                : Resources.Tray_Ui_Caption_Normal));
        }

        private async Task ShowUser()
        {
            var user = await authManager.GetUserInfo();
            // ExpireDate is converted to local time and printed as a short date in the current
            // culture; a null user leaves the label empty.
            userLabel.Text = user == null ? string.Empty : $"{user.NickName} ({user.ExpireDate.ToLocalTime():d})";
        }
    }
}
