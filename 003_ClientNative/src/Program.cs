using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Caltavio.VidSeg.Client.Data;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Native;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Properties;

namespace Caltavio.VidSeg.Client
{
    static class Program
    {
        /// <summary>
        /// A second process opening this name does not get ownership, so its zero-timeout WaitOne
        /// in Main fails.
        /// </summary>
        private static readonly Mutex AppMutex = new Mutex(true, "{89D98B4A-3D9C-4C3C-9D08-590ED1C667F0}");

        private const string Scheme = @"editool://";

        private const string ProfilePrefix = Scheme + @"profile/";

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static int Main(string[] args) {
            Log.Logger = new LoggerConfiguration().ReadFrom.AppSettings().CreateLogger();
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            if (args.Length == 1 && args[0].Trim() == "/depchk") {
                DependenceChecker checker = new DependenceChecker(Log.Logger);
                Settings.Default.Reload();
                ClientProfileCollection profileCollection = new ClientProfileCollection(null);
                profileCollection.Select(Settings.Default.Profile);
                // Blocks on the async check; a failed check gives exit code 2.
                if (!checker.QuickCheckAsync(profileCollection.Selected, false).Result) {
                    return 2;
                }

                return 0;
            }

            if (args.Length == 1 && args[0].ToLower().StartsWith(ProfilePrefix)) { // 使用自定义协议指定的预设
                string name = args[0].Substring(ProfilePrefix.Length).ToLower().Trim('/');
                var found = Data.ClientProfileData.Defaults.FirstOrDefault(a => a.Name.ToLower() == name);
                if (found != null) {
                    Log.Logger.Information($"Applied Profile [{found.Name}].");
                    Settings.Default.Profile = found.Name;
                    // Saved before the mutex check, so even a second instance that exits with 1
                    // stores the choice.
                    Settings.Default.Save();
                } else {
                    Log.Logger.Warning($"Profile [{name}] not found, original args: [{args[0]}]");
                }
            }

            if (AppMutex.WaitOne(TimeSpan.Zero, true)) {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new StatisticForm(Log.Logger));
                AppMutex.ReleaseMutex();
                return 0;
            } else {
                // Lets the running instance react to the launch; exit code 1 marks this duplicate.
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                return 1;
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Log.Logger.Fatal(e.ExceptionObject as Exception, $"Domain fatal error, terminating={e.IsTerminating}");
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
            Log.Logger.Fatal(e.Exception, "Application fatal error");
        }
    }
}
