using System.Diagnostics;
using System.Windows;
using Ui.Settings;

namespace ControlServiceUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly string _processName;
        private Process? _process;

        /// <summary>
        /// Controls the program named by the first command-line argument, else ControlService.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            string[]? parameters = ((App)Application.Current).Parameters;
            _processName = parameters?.Length > 0 ? parameters[0] : "ControlService";
            VersionsComboBox.ItemsSource = LaunchModule.GetInstalledVersions(_processName);
            SetProcess(null);
        }

        private void StartStop_Click(object sender, RoutedEventArgs e)
        {
            SetProcess(LaunchModule.StartStop(_process, _processName, false));
        }

        private async void Restart_Click(object sender, RoutedEventArgs e)
        {
            SetProcess(await LaunchModule.Restart(_process, _processName));
        }

        private void StartVersion_Click(object sender, RoutedEventArgs e)
        {
            if (VersionsComboBox.SelectedItem is not SoftwareInfo info)
                return;

            if (_process != null)
                LaunchModule.StopProcess(_process);

            SetProcess(LaunchModule.StartVersion(info.Version, _processName));
        }

        /// <summary>
        /// Makes process the current one; a started process is watched for failure and may open
        /// the browser window.
        /// </summary>
        private void SetProcess(Process? process)
        {
            _process = process;
            if (process != null)
            {
                process.EnableRaisingEvents = true;
                process.Exited += Process_Exited;

                Settings settings = SettingsService.GetSettings();
                if (settings.AutoOpenWeb && settings.OpenWebInLauncher)
                    new BrowserWindow().Show();
            }

            RunningVersionText.Text = LaunchModule.GetProcessVersion(process).ToString();
        }

        private void Process_Exited(object? sender, EventArgs e)
        {
            // Queued, so a process that a button stops or replaces is no longer the current one
            // when this runs; only one that ended by itself with an error starts the previous version.
            Dispatcher.BeginInvoke(() =>
            {
                if (sender is Process process && process == _process && process.ExitCode != 0)
                    SetProcess(LaunchModule.StartStop(process, _processName, true));
            });
        }
    }
}
