/*
 * Shows a system tray icon whose tooltip is the view model's ToString and is refreshed on every
 * PropertyChanged. A double-click launches the console. Uninitialize before Initialize does
 * nothing.
 */
using System.Drawing;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Utility;
using VOneAgentConsoleTray.ViewModels;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace VOneAgentConsoleTray.Views
{
    public class TrayIcon
    {
        private readonly ObservableObject _viewModel;
        private NotifyIcon _notifyIcon;

        public TrayIcon(ObservableObject viewModel)
        {
            _viewModel = viewModel;
        }

        public void Initialize()
        {
            // The icon is created here rather than in the constructor, so nothing shows until
            // Initialize runs.
            _notifyIcon = new NotifyIcon { Icon = SystemIcons.Shield, Text = _viewModel.ToString(), Visible = true };
            _notifyIcon.DoubleClick += (sender, e) => ConsoleUtility.LaunchConsole();
            // Any property change rewrites the whole tooltip from ToString.
            _viewModel.PropertyChanged += (sender, e) => _notifyIcon.Text = _viewModel.ToString();
        }

        public void Uninitialize()
        {
            _notifyIcon?.Dispose();
        }
    }

    public class TrayIconOptIn : TrayIcon
    {
        public TrayIconOptIn(TrayIconOptInViewModel viewModel) : base(viewModel)
        {
        }

        public void Initialize(Application app)
        {
            Initialize();
        }
    }
}
