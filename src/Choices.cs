/*
 * Keeps a per-user desktop shortcut and a run-at-logon registry value in step with two on/off
 * choices. Each choice is read back from whether the shortcut file or the registry value exists
 * right now. CreateLink builds shortcuts through the COM shell-link interfaces.
 */
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace Launchpad
{
    static class Choices
    {
        public static string AppExe
        {
            get { return Path.Combine(Places.Folder, "내컴의비서.exe"); }
        }

        public static string DesktopLink
        {
            get { return Path.Combine(Places.Desktop, "내컴의 비서.lnk"); }
        }

        public static string IconFile
        {
            get { return Path.Combine(Places.Folder, "앱아이콘.ico"); }
        }

        public static bool Desktop
        {
            get { return File.Exists(DesktopLink); }
        }

        public static bool AutoStart
        {
            get
            {
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                {
                    // A missing Run key makes OpenSubKey return null, which counts as off here.
                    return run != null && run.GetValue("RenlezaLaunchpadTest") != null;
                }
            }
        }

        public static void CreateLink(string linkPath, string target)
        {
            // The link is written through IPersistFile, with the working directory set to the
            // target's own folder. The icon file is used when present, otherwise the executable's
            // first icon.
            IShellLinkW link = (IShellLinkW)new ShellLink();
            link.SetPath(target);
            link.SetWorkingDirectory(Path.GetDirectoryName(target));
            link.SetDescription("내 최근 문서와 작업 기록을 한곳에서");
            link.SetIconLocation(File.Exists(IconFile) ? IconFile : target, 0);
            ((IPersistFile)link).Save(linkPath, true);
        }

        public static void SetDesktop(bool on)
        {
            // Turning on always rewrites the link. Turning off deletes it only if it exists, so
            // repeating off does nothing.
            if (on) {CreateLink(DesktopLink, AppExe);}
            else if (File.Exists(DesktopLink)) {File.Delete(DesktopLink);}
        }

        public static void SetAutoStart(bool on)
        {
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                // The executable path is quoted so spaces survive, followed by /startup.
                // DeleteValue with false does not throw when the value is already absent.
                if (on) {run.SetValue("RenlezaLaunchpadTest", "\"" + AppExe + "\" /startup");}
                else {run.DeleteValue("RenlezaLaunchpadTest", false);}
            }
        }
    }

    class PythonFound
    {
        public string Windowless;
        public string Version;
    }
}
