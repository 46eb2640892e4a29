/*
 * Runs a WPF tray application. On startup it changes to the console executable's directory. If the
 * instance blocker refuses to start, it only forwards a /startconsole request and shuts down.
 * Otherwise it checks the launch setting, starts the host, and shows one of two tray icons, chosen
 * by the console mode. Pipe notifications then go to the notification handler, and teardown in
 * OnExit depends on the blocker's Stop result.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using VOneAgentConsoleTray.Views;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using UiBridge;
using Utility;
using Wpf.Ui;
using log4net;
using Utility.Models;

namespace VOneAgentConsoleTray
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static MultiInstanceBlocker _miBlocker = new MultiInstanceBlocker("{966B11BA-A89C-43F2-9211-6B1F22694608}");

        /// <summary>
        /// ConfigureServices callbacks run inside Build, so the pid and version are logged when
        /// App's static fields initialize, before OnStartup.
        /// </summary>
        private static readonly IHost _host = Host
            .CreateDefaultBuilder()
            .ConfigureAppConfiguration(c =>
            {
                // Configuration resolves against the entry assembly's folder, unaffected by the
                // working-directory change in OnStartup.
                c.SetBasePath(Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!);
            })
            .ConfigureServices((context, services) =>
            {
                // Storing the pid in log4net's global context lets log layouts include it.
                GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;
                _logger.Info($"Application Version: {Assembly.GetExecutingAssembly().GetName().Version}");

                _logger.Debug("[Enter] Configure Services");

                services.AddSingleton<IThemeService, ThemeService>();
                services.AddSingleton<IConsoleMode, ConsoleMode>();
                
                _logger.Debug("[Leave] Configure Services");
            })
            .Build();
        private TrayIconOptIn _trayIconOptIn;
        private TrayIcon _trayIcon;

        public static T GetService<T>()
            where T : class
        {
            // Yields null for unregistered types; only IThemeService and IConsoleMode are
            // registered.
            return _host.Services.GetService(typeof(T)) as T;
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            string consoleExeDirectory = PathUtility.GetConsoleExeDirectory();
            if (!string.IsNullOrEmpty(consoleExeDirectory))
            {
                // Done first so relative paths used later resolve against the console directory;
                // an empty result leaves the working directory as it was.
                Directory.SetCurrentDirectory(consoleExeDirectory);
            }

            if (!_miBlocker.Start())
            {
                // Shutdown does not end this method, so the console request is still forwarded
                // before returning.
                Shutdown();
                StartConsole(ParseCommandLine(e.Args));
                return;
            }

            if (!ConsoleSettingUtility.IsAllowToLaunch())
            {
                DonotLaunchWindow donotLaunchWindow = new DonotLaunchWindow();
                donotLaunchWindow.ShowDialog();
                Shutdown();
                return;
            }

            // The host starts only after both early-exit checks pass.
            _host.Start();

            IConsoleMode consoleMode = GetService<IConsoleMode>();
            if (consoleMode.Mode == ConsoleModeType.Self)
            {
                // Self mode gets the opt-in icon in its waiting state; any other mode gets the
                // regular icon with a Waiting status.
                _trayIconOptIn = new TrayIconOptIn(new ViewModels.TrayIconOptInViewModel(OverallProtectionStatus.Status.WaitingOptIn));
                _trayIconOptIn.Initialize(Current);
            }
            else
            {
                _trayIcon = new TrayIcon(new ViewModels.TrayIconViewModel(AgentStatus.Waiting));
                _trayIcon.Initialize();
            }

            // Subscribing before Start ensures notifications arriving right after Start reach the
            // handler.
            _notifyRecvClient.OnNotify += OnPipeNotify;
            _notifyRecvClient.Start();

            StartConsole(ParseCommandLine(e.Args));
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // A false result skips stopping the host, the icons and the pipe client.
            if (!_miBlocker.Stop())
            {
                return;
            }

            _host.StopAsync().GetAwaiter().GetResult();
            _trayIconOptIn?.Uninitialize();
            _trayIcon?.Uninitialize();
            _notifyRecvClient.Stop();

            _host.Dispose();
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The exception is only logged; Handled is left unset, so WPF still treats it as
            // unhandled.
            _logger.Error(e.Exception);
        }

        /// <summary>
        /// Built as an instance field initializer, so it exists even on the early-exit startup
        /// paths that never start it.
        /// </summary>
        private readonly UiBridgeNotifyRecvClient _notifyRecvClient = new UiBridgeNotifyRecvClient(UiBridgeUtility.GetNotificationPipeName, UiBridgeUtility.VerifyPipeServer);

        private static void OnPipeNotify(Notification notification)
        {
            ViewModels.NotificationHandler.HandleNotification(Current, notification);
        }

        private Dictionary<string, string> ParseCommandLine(string[] args)
        {
            Dictionary<string, string> argMap = new Dictionary<string, string>();

            // Matching is exact and case-sensitive; for {"/startconsole","/x"} the map holds one
            // entry and "/x" is ignored.
            foreach (string arg in args)
            {
                if (arg == "/startconsole")
                {
                    argMap["/startconsole"] = "true";
                }
            }
            return argMap;
        }

        private void StartConsole(Dictionary<string, string> argMap)
        {
            // The console launches only when the key maps to "true"; otherwise the call is just
            // logged.
            if (argMap.TryGetValue("/startconsole", out string value) && value == "true")
            {
                ConsoleUtility.LaunchConsole();
                return;
            }

            _logger.Debug("StartConsole: Arguments doesn't have /startconsole or its value is false");
        }
    }
}
