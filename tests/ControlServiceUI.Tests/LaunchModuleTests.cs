using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ui.Settings;
using Xunit;

namespace ControlServiceUI.Tests
{
    /// <summary>
    /// Runs LaunchModule and SettingsService on three installed versions of the stand-in program
    /// (stubs/ControlService), configured through the settings file as a user does.
    /// </summary>
    public class LaunchModuleTests : IDisposable
    {
        private const string Name = "ControlService";
        /// <summary>
        /// A random name under the temp folder keeps separate test runs from sharing or overwriting
        /// each other's installs.
        /// </summary>
        private static readonly string _installPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private static readonly string _settingsFile;
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so this list only
        /// holds that test's processes.
        /// </summary>
        private readonly List<Process> _started = new();

        static LaunchModuleTests()
        {
            // This is set before SettingsService is first touched below, while its static field is
            // still to be read.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_installPath, "data"));
            foreach (string version in new[] { "1.0.0.0", "1.2.0.0", "2.0.0.0" })
            {
                // This builds the layout <install>/<Name>/<version>/ControlService.exe, which the
                // test at GetInstalledVersions checks path by path.
                string folder = Directory.CreateDirectory(Path.Combine(_installPath, Name, version)).FullName;
                string build = Path.Combine(AppContext.BaseDirectory, version);
                File.Copy(Path.Combine(build, "ControlService.dll"), Path.Combine(folder, "ControlService.exe"));
                File.Copy(Path.Combine(build, "ControlService.runtimeconfig.json"), Path.Combine(folder, "ControlService.runtimeconfig.json"));
                // File.SetUnixFileMode is not supported on Windows, so this setup only runs on
                // Unix.
                File.SetUnixFileMode(Path.Combine(folder, "ControlService.exe"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }

            // The settings file path is read from the private static field by reflection; if the
            // field were renamed, GetValue would fail on a null FieldInfo and break setup.
            _settingsFile = (string)typeof(SettingsService).GetField("_fileName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
            // Only the install path is written, so the GetSettings test can check that the two
            // missing flags are added as true and saved in this order.
            File.WriteAllText(_settingsFile, JsonConvert.SerializeObject(new { LCSInstallationPath = _installPath }));
        }

        private Process Track(Process process)
        {
            // Nulls pass straight through, so calls that are expected to return null can still be
            // wrapped in Track.
            if (process != null)
                _started.Add(process);
            return process;
        }

        public void Dispose()
        {
            // Processes that the code under test already stopped are skipped. WaitForExit makes
            // sure each kill has finished before the next test starts.
            foreach (Process process in _started.Where(p => !p.HasExited))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        [Fact]
        public void GetSettings_ReadsInstallPathAndWritesDefaults()
        {
            Settings settings = SettingsService.GetSettings();

            Assert.Equal(_installPath, settings.LCSInstallationPath);
            Assert.True(settings.AutoOpenWeb);
            Assert.True(settings.OpenWebInLauncher);
            JObject file = JObject.Parse(File.ReadAllText(_settingsFile));
            Assert.Equal(new[] { "LCSInstallationPath", "AutoOpenWeb", "OpenWebInLauncher" }, file.Properties().Select(p => p.Name));
        }

        [Fact]
        public void GetInstalledVersions_ListsEachVersionFolder()
        {
            // Sorting by version keeps the assertion independent of directory enumeration order.
            List<SoftwareInfo> versions = LaunchModule.GetInstalledVersions(Name).OrderBy(i => i.Version).ToList();

            Assert.Equal(new[] { "1.0.0.0", "1.2.0.0", "2.0.0.0" }, versions.Select(i => i.Version.ToString()));
            Assert.All(versions, i => Assert.Equal(Path.Combine(_installPath, Name, i.Version.ToString(), "ControlService.exe"), i.Path));

            // A version folder that has no ControlService.exe in it must not be listed.
            Directory.CreateDirectory(Path.Combine(_installPath, "NoExe", "1.0"));
            Assert.Empty(LaunchModule.GetInstalledVersions("NoExe"));
        }

        [Fact]
        public void StartStop_StartsLatestThenStops()
        {
            Process process = Track(LaunchModule.StartStop(null, Name, false));

            Assert.Equal(new Version(2, 0, 0, 0), LaunchModule.GetProcessVersion(process));
            Assert.False(process.HasExited);

            // Passing a running process stops it, and the result is null.
            Assert.Null(LaunchModule.StartStop(process, Name, false));
            Assert.True(process.HasExited);
            Assert.Null(Track(LaunchModule.StartStop(null, "Missing", false)));
        }

        [Fact]
        public void StartVersion_StartsChosenVersionOnly()
        {
            Process process = Track(LaunchModule.StartVersion(new Version(1, 2, 0, 0), Name));

            Assert.Equal(new Version(1, 2, 0, 0), LaunchModule.GetProcessVersion(process));
            Assert.False(process.HasExited);
            Assert.Null(Track(LaunchModule.StartVersion(new Version(3, 0, 0, 0), Name)));
        }

        [Fact]
        public async Task Restart_StartsSameVersionAgain()
        {
            Process old = Track(LaunchModule.StartVersion(new Version(1, 2, 0, 0), Name));

            Process process = Track(await LaunchModule.Restart(old, Name));

            Assert.True(old.HasExited);
            Assert.False(process.HasExited);
            Assert.Equal(new Version(1, 2, 0, 0), LaunchModule.GetProcessVersion(process));
            Assert.Null(await LaunchModule.Restart(null, Name));
            // For an unknown name, Restart leaves the running process alone and returns that same
            // instance.
            Assert.Same(process, await LaunchModule.Restart(process, "Missing"));
            Assert.False(process.HasExited);
        }

        [Fact]
        public void StartStop_WithError_StartsPreviousVersion()
        {
            Process failed = Track(LaunchModule.StartVersion(new Version(2, 0, 0, 0), Name));

            Process process = Track(LaunchModule.StartStop(failed, Name, true));

            Assert.Equal(new Version(1, 2, 0, 0), LaunchModule.GetProcessVersion(process));
            Assert.False(process.HasExited);
        }

        [Fact]
        public void GetCurrentVersion_FindsInstalledEntryOfProcess()
        {
            Process process = Track(LaunchModule.StartVersion(new Version(1, 2, 0, 0), Name));

            SoftwareInfo current = LaunchModule.GetCurrentVersion(process, Name);

            Assert.Equal(new Version(1, 2, 0, 0), current.Version);
            Assert.Equal(Path.Combine(_installPath, Name, "1.2.0.0", "ControlService.exe"), current.Path);
            Assert.Null(LaunchModule.GetCurrentVersion(null, Name));
        }
    }
}
