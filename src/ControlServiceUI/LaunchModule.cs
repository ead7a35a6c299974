using System.Diagnostics;
using System.IO;
using System.Windows;
using Ui.Settings;


namespace ControlServiceUI
{
    public class LaunchModule
    {

        /// <summary>
        /// Runs the executable from its own folder with "-startup" and no console window; null
        /// when no installed version is given.
        /// </summary>
        public static Process StartProcess(string processName, SoftwareInfo info)
        {
            if (info == null)
                return null;

            Process process = new()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = info.Path,
                    WorkingDirectory = Path.GetDirectoryName(info.Path),
                    RedirectStandardOutput = false,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = "-startup"
                }
            };

            process.Start();

            return process;
        }
        private static SoftwareInfo GetLatestVersion(string processName)
        {
            // Highest version wins; null when nothing is installed.
            return GetInstalledVersions(processName).OrderBy(x => x.Version).LastOrDefault();
        }

        /// <summary>
        /// Returns 0.0 when the process is null or neither file path gives a parseable file
        /// version.
        /// </summary>
        public static Version GetProcessVersion(Process process)
        {
            if (process == null)
                return new Version();
            try
            {
                return new Version(FileVersionInfo.GetVersionInfo(process.StartInfo.FileName).FileVersion);
            }
            catch { }

            try
            {
                return new Version(FileVersionInfo.GetVersionInfo(process.MainModule.FileName).FileVersion);
            }
            catch { }

            return new Version();
        }

        public static SoftwareInfo GetCurrentVersion(Process process, string processName)
        {
            Version currentVersion = GetProcessVersion(process);

            // Null when no installed folder has this version, including the 0.0 fallback.
            return GetInstalledVersions(processName).Where(i => i.Version == currentVersion).FirstOrDefault();
        }

        private static SoftwareInfo GetPreviousVersion(List<SoftwareInfo> list, Version latestLaunched)
        {
            // Example: installed 1.0, 1.2 and 2.0 with 2.0 launched gives 1.2. With nothing lower,
            // the last entry in folder order is returned.
            foreach (var item in list.OrderByDescending(i => i.Version))
            {
                if (item.Version < latestLaunched)
                    return item;
            }

            return list.LastOrDefault();
        }

        public static Process StartVersion(Version version, string processName)
        {
            var requestedVersion = GetInstalledVersions(processName).Where(i => i.Version == version).FirstOrDefault();

            if (requestedVersion == null)
                return null;

            return StartProcess(processName, requestedVersion);
        }

        public static Process StopProcess(Process process)
        {
            process.Kill();
            process.WaitForExit();

            return null;
        }

        /// <summary>
        /// With no error, a running process is stopped and null returned, and with no process the
        /// latest version is started (null when none is installed). With an error, the previous
        /// version is started, and process must be non-null.
        /// </summary>
        public static Process StartStop(Process process, string processName, bool error)
        {
            if (process != null && !error)
            {
                return StopProcess(process);
            }
            else if (error)
            {
                Version currentLaunchedVersion = new Version(FileVersionInfo.GetVersionInfo(process.StartInfo.FileName).FileVersion);
                return StartProcess(processName, GetPreviousVersion(GetInstalledVersions(processName), currentLaunchedVersion));
            }
            else
            {
                return StartProcess(processName, GetLatestVersion(processName));
            }
        }

        public static async Task<Process> Restart(Process process, string processName)
        {
            // Looked up before stopping, so the same version is started again; when it isn't
            // installed, the process is left running.
            SoftwareInfo currentVersion = GetCurrentVersion(process, processName);
            if (process == null)
                return null;
            if (currentVersion == null)
                return process;

            StopProcess(process);
            return StartProcess(processName, currentVersion);
        }

        public static List<SoftwareInfo> GetInstalledVersions(string processName)
        {
            // Each version is a subfolder of <install path>\<processName>. The first .exe in that
            // subfolder supplies the path and version.
            var installationPath = SettingsService.GetSettings().LCSInstallationPath;
            string processPath = Path.Combine(installationPath, processName);
            List<SoftwareInfo> versions = new();

            try
            {
                if (!Directory.Exists(installationPath))
                {
                    Directory.CreateDirectory(installationPath);
                }

                string[] dirList = Directory.GetDirectories(processPath);

                foreach (string d in dirList)
                {
                    string path = Directory.GetFiles(d).Where(f => Path.GetExtension(f).Equals(".exe", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    Version version = new Version(FileVersionInfo.GetVersionInfo(path).FileVersion);
                    versions.Add(new SoftwareInfo { Version = version, Path = path });
                }

            }
            catch
            {
                // Any failure, such as an install folder that can't be created, a missing folder, a
                // subfolder without an .exe, or an unreadable version, empties the whole list.
                return new List<SoftwareInfo>();
            }


            return versions;
        }
    }

}
