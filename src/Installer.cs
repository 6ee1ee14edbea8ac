/*
 * Installs, upgrades and uninstalls the program for the current user. Install stops matching
 * server processes and moves an older data folder into place when the new one is empty. It copies
 * every embedded resource under the app/ prefix into Places.Folder and records their relative
 * paths in a list file. Then it writes shortcuts, the run entry and an Uninstall registry entry
 * before removing the older install. DeleteInstalled reads that list to delete exactly those
 * files, both on upgrade and in Uninstall. RemoveSelfLater deletes the remover copy directly, or
 * through a delayed command shell when the remover is the running executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace Launchpad
{
    static class Installer
    {
        /// <summary>
        /// Stripping this prefix and turning '/' into '\' gives each file's path relative to the
        /// install folder.
        /// </summary>
        const string Resource = "app/";

        static string RemoveExe     { get { return Path.Combine(Places.Folder, "내컴의비서_제거.exe"); } }
        static string FileList      { get { return Path.Combine(Places.Folder, "설치목록.txt"); } }
        static string StartLink     { get { return Path.Combine(Places.StartMenu, "내컴의 비서.lnk"); } }
        static string OldStartLink  { get { return Path.Combine(Places.StartMenu, "런치패드.lnk"); } }
        static string OldDesktopLink { get { return Path.Combine(Places.Desktop, "런치패드.lnk"); } }

        public static bool HasOldInstall
        {
            get
            {
                // An older install counts as present only when its list file exists.
                return File.Exists(Path.Combine(Places.OldFolder, "설치목록.txt"));
            }
        }

        static void StopRunning()
        {
            StopServer(Path.Combine(Places.Folder, "내컴의비서_서버.py"));
            StopServer(Path.Combine(Places.OldFolder, "런치패드_서버.py"));
        }

        static void StopServer(string server)
        {
            using (ManagementObjectSearcher search = new ManagementObjectSearcher(
                "SELECT ProcessId, CommandLine FROM Win32_Process WHERE Name LIKE 'python%'"))
            using (ManagementObjectCollection found = search.Get())
            {
                foreach (ManagementObject item in found)
                {
                    using (item)
                    {
                        string commandLine = item["CommandLine"] as string;
                        if (commandLine == null || commandLine.IndexOf(server, StringComparison.OrdinalIgnoreCase) < 0) {continue;}
                        try
                        {
                            using (Process process = Process.GetProcessById(Convert.ToInt32(item["ProcessId"])))
                            {
                                process.Kill();
                                // Waits up to five seconds so the process has ended before its
                                // files are overwritten or deleted.
                                process.WaitForExit(5000);
                            }
                        }
                        catch (ArgumentException) {}
                        catch (InvalidOperationException) {}
                    }
                }
            }
        }

        public static void CurrentChoices(out bool desktop, out bool autoStart)
        {
            // These are the fresh-install defaults: desktop on, run at logon off. When only the
            // older install exists, the desktop choice comes from its old shortcut.
            desktop = true;
            autoStart = false;
            bool installed = File.Exists(Choices.AppExe);
            if (!installed && !HasOldInstall) {return;}
            desktop = installed ? Choices.Desktop : File.Exists(OldDesktopLink);
            autoStart = Choices.AutoStart;
        }

        static List<string> Installed(string folder)
        {
            string list = Path.Combine(folder, "설치목록.txt");
            if (!File.Exists(list)) {return new List<string>();}
            return new List<string>(File.ReadAllLines(list, Encoding.UTF8));
        }

        static void DeleteInstalled(string folder, ICollection<string> keep)
        {
            string root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            SortedSet<string> folders = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string item in Installed(folder))
            {
                // Empty lines and paths in keep are skipped; keep uses whatever comparer the
                // caller gave it.
                if (item.Length == 0 || keep.Contains(item)) {continue;}
                string path = Path.GetFullPath(Path.Combine(folder, item));
                // Entries that resolve outside the folder, such as "..\x", are ignored, so only
                // files under it are deleted.
                if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) {continue;}
                if (File.Exists(path)) {File.Delete(path);}
                // Records each parent up to but not including the folder itself, because root
                // carries a trailing separator. For example, "a\b\c.txt" adds ...\a\b and ...\a.
                for (string up = Path.GetDirectoryName(path); up.StartsWith(root, StringComparison.OrdinalIgnoreCase); up = Path.GetDirectoryName(up))
                {
                    folders.Add(up);
                }
            }

            List<string> empty = new List<string>(folders);
            // Longest paths come first, so a child folder is deleted before its parent is tested.
            // For example, a\b goes first, leaving a empty and removable.
            empty.Sort(delegate(string a, string b) {return b.Length.CompareTo(a.Length);});
            foreach (string item in empty)
            {
                if (Directory.Exists(item) && Directory.GetFileSystemEntries(item).Length == 0) {Directory.Delete(item);}
            }
        }

        static bool IsOurData(string folder)
        {
            return File.Exists(Path.Combine(folder, "열쇠.txt")) ||
                   File.Exists(Path.Combine(folder, "처음설정.json"));
        }

        static void MoveOldData()
        {
            // The move happens only when the old folder holds a marker file and the new data
            // folder is missing or empty.
            if (!Directory.Exists(Places.OldData) || !IsOurData(Places.OldData)) {return;}
            if (Directory.Exists(Places.Data) && Directory.GetFileSystemEntries(Places.Data).Length > 0) {return;}
            try
            {
                // Directory.Move needs the destination to be absent, so an empty new folder is
                // removed first.
                if (Directory.Exists(Places.Data)) {Directory.Delete(Places.Data);}
                Directory.Move(Places.OldData, Places.Data);
            }
            catch (Exception problem)
            {
                // Other exceptions pass through unchanged. IO and access errors are wrapped in a
                // message for the user that names the old folder.
                if (!(problem is IOException) && !(problem is UnauthorizedAccessException)) {throw;}
                throw new IOException("예전 자료 폴더를 옮기지 못했어요.\n그 폴더를 열어 둔 창이나 파일을 닫고 다시 설치해 주세요.\n\n" + Places.OldData, problem);
            }
        }

        static void RemoveOldInstall()
        {
            if (!HasOldInstall) {return;}
            try
            {
                if (File.Exists(OldStartLink)) {File.Delete(OldStartLink);}
                if (File.Exists(OldDesktopLink)) {File.Delete(OldDesktopLink);}
                // Errors in this cleanup are swallowed, so a locked old file does not fail an
                // install that has already finished.
                DeleteInstalled(Places.OldFolder, new HashSet<string>());
                string removeExe = Path.Combine(Places.OldFolder, "런치패드_제거.exe");
                if (File.Exists(removeExe)) {File.Delete(removeExe);}
                File.Delete(Path.Combine(Places.OldFolder, "설치목록.txt"));
                if (Directory.GetFileSystemEntries(Places.OldFolder).Length == 0) {Directory.Delete(Places.OldFolder);}
            }
            catch (IOException) {}
            catch (UnauthorizedAccessException) {}
        }

        public static void Install(bool desktop, bool autoStart)
        {
            StopRunning();
            MoveOldData();
            Directory.CreateDirectory(Places.Folder);

            Assembly self = Assembly.GetExecutingAssembly();
            List<string> files = new List<string>();
            foreach (string resource in self.GetManifestResourceNames())
            {
                if (resource.StartsWith(Resource)) {files.Add(resource.Substring(Resource.Length).Replace('/', '\\'));}
            }
            // Files from a previous install that are absent from the new set are deleted first,
            // matched case-insensitively.
            DeleteInstalled(Places.Folder, new HashSet<string>(files, StringComparer.OrdinalIgnoreCase));
            // The list is written before copying, so a copy that fails partway still leaves a list
            // naming every file.
            File.WriteAllLines(FileList, files.ToArray(), Encoding.UTF8);
            foreach (string file in files)
            {
                string target = Path.Combine(Places.Folder, file);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // The resource name is rebuilt by reversing the backslash replacement.
                using (Stream input = self.GetManifestResourceStream(Resource + file.Replace('\\', '/')))
                using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
                {
                    input.CopyTo(output);
                }
            }

            string ownExe = self.Location;
            // When this process already is the installed remover, the copy is skipped, since a
            // file cannot be copied over itself.
            if (!string.Equals(ownExe, RemoveExe, StringComparison.OrdinalIgnoreCase)) {File.Copy(ownExe, RemoveExe, true);}

            Icons.Copy(Path.Combine(Places.Data, "아이콘"));
            Directory.CreateDirectory(Places.StartMenu);
            Choices.CreateLink(StartLink, Choices.AppExe);
            Choices.SetDesktop(desktop);
            Choices.SetAutoStart(autoStart);

            long size = 0;
            foreach (string file in Directory.GetFiles(Places.Folder, "*", SearchOption.AllDirectories))
            {
                size += new FileInfo(file).Length;
            }
            // EstimatedSize is in kilobytes: 5,242,880 bytes gives 5120.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\RenlezaLaunchpadTest"))
            {
                key.SetValue("DisplayName", "내컴의 비서 테스트 버전");
                key.SetValue("DisplayVersion", "0.17.6");
                key.SetValue("Publisher", "soltato");
                key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                key.SetValue("DisplayIcon", File.Exists(Choices.IconFile) ? Choices.IconFile : Choices.AppExe);
                key.SetValue("InstallLocation", Places.Folder);
                key.SetValue("UninstallString", "\"" + RemoveExe + "\" /uninstall");
                key.SetValue("QuietUninstallString", "\"" + RemoveExe + "\" /uninstall /silent");
                key.SetValue("EstimatedSize", (int)(size / 1024), RegistryValueKind.DWord);
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            // The older install is removed only after the new one is fully in place.
            RemoveOldInstall();
            Places.RefreshIcons();
        }

        public static void Uninstall(bool removeData)
        {
            StopRunning();
            if (File.Exists(StartLink)) {File.Delete(StartLink);}
            Choices.SetDesktop(false);
            // The Run key is opened for writing only if it exists, so uninstall never creates it.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (run != null) {run.DeleteValue("RenlezaLaunchpadTest", false);}
            }

            DeleteInstalled(Places.Folder, new HashSet<string>());
            if (File.Exists(FileList)) {File.Delete(FileList);}
            // The whole data folder goes only when removeData is set and a marker file is present.
            // Otherwise only the icon subfolder is removed.
            if (removeData && Directory.Exists(Places.Data) && IsOurData(Places.Data))
            {
                Directory.Delete(Places.Data, true);
            }
            else if (Directory.Exists(Path.Combine(Places.Data, "아이콘")))
            {
                Directory.Delete(Path.Combine(Places.Data, "아이콘"), true);
            }
            if (Directory.Exists(Places.Data) && Directory.GetFileSystemEntries(Places.Data).Length == 0) {Directory.Delete(Places.Data);}

            // Passing false means a missing key does not throw.
            Registry.CurrentUser.DeleteSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\RenlezaLaunchpadTest", false);
            Places.RefreshIcons();
        }

        public static void RemoveSelfLater()
        {
            // When another executable is running, the remover can be deleted directly and the
            // folder removed if it is empty.
            if (!string.Equals(Assembly.GetExecutingAssembly().Location, RemoveExe, StringComparison.OrdinalIgnoreCase))
            {
                if (File.Exists(RemoveExe)) {File.Delete(RemoveExe);}
                if (Directory.Exists(Places.Folder) && Directory.GetFileSystemEntries(Places.Folder).Length == 0) {Directory.Delete(Places.Folder);}
                return;
            }
            // The running remover cannot delete itself. cmd waits about three seconds with four
            // pings so this process can exit, then deletes the file; rmdir without /s removes the
            // folder only if it is empty.
            ProcessStartInfo info = new ProcessStartInfo(
                "cmd.exe",
                "/c ping -n 4 127.0.0.1 >nul & del \"" + RemoveExe + "\" & rmdir \"" + Places.Folder + "\"");
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.WorkingDirectory = Path.GetTempPath();
            Process.Start(info);
        }
    }
}
