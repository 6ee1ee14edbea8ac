using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Launchpad
{
    /// <summary>
    /// The folders that the setup works in, all per user. The install folders sit under
    /// LocalApplicationData's Programs folder, the data folders directly under LocalApplicationData.
    /// </summary>
    static class Places
    {
        [DllImport("shell32.dll")]
        static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);

        public static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "내컴의비서"); }
        }

        public static string OldFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "런치패드"); }
        }

        public static string Data
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "내컴의비서"); }
        }

        public static string OldData
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "런치패드"); }
        }

        public static string Desktop
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        public static string StartMenu
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Programs); }
        }

        /// <summary>
        /// Tells the shell that shortcuts and icons changed (SHCNE_ASSOCCHANGED, with no items), so
        /// the desktop and the Start menu show the new state at once.
        /// </summary>
        public static void RefreshIcons()
        {
            const int AssociationChanged = 0x08000000;
            SHChangeNotify(AssociationChanged, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
