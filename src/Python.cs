using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Launchpad
{
    static class Python
    {
        /// <summary>
        /// Reads the installs registered under Software\Python\PythonCore, the current user's
        /// first, then the machine's. Of the versions 3.9 and newer whose windowless interpreter
        /// exists, the newest wins, and on a tie the current user's. Null when there is none.
        /// </summary>
        public static PythonFound Find()
        {
            PythonFound best = null;
            Version bestVersion = new Version(3, 8);
            RegistryKey[] roots = {Registry.CurrentUser, Registry.LocalMachine};
            foreach (RegistryKey root in roots)
            {
                using (RegistryKey core = root.OpenSubKey(@"Software\Python\PythonCore"))
                {
                    if (core == null) {continue;}
                    foreach (string name in core.GetSubKeyNames())
                    {
                        // Key names are "3.12", or with a suffix such as "3.12-32".
                        Match match = Regex.Match(name, @"^(\d+)\.(\d+)");
                        if (!match.Success) {continue;}
                        Version version = new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
                        if (version <= bestVersion) {continue;}
                        string exe = Windowless(core, name);
                        if (exe == null || !File.Exists(exe)) {continue;}
                        best = new PythonFound();
                        best.Windowless = exe;
                        best.Version = match.Value;
                        bestVersion = version;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// The InstallPath key's WindowedExecutablePath, else pythonw.exe in the folder of its
        /// default value.
        /// </summary>
        static string Windowless(RegistryKey core, string version)
        {
            using (RegistryKey install = core.OpenSubKey(version + @"\InstallPath"))
            {
                if (install == null) {return null;}
                string path = install.GetValue("WindowedExecutablePath") as string;
                if (path != null) {return path;}
                string folder = install.GetValue("") as string;
                return folder == null ? null : Path.Combine(folder, "pythonw.exe");
            }
        }

        /// <summary>
        /// Starts winget in its own console window to install Python 3 for the current user. The
        /// user answers its agreement prompt there. A failure to start throws.
        /// </summary>
        public static void StartInstall()
        {
            // Through the shell, as Process.Start does by default here, winget gets a console of its own.
            Process.Start("winget.exe", "install -e --id Python.Python.3.12 --scope user");
        }
    }
}
