/*
 * Writes PNG copies of the icons of three named executables, and of the program opening .hwp
 * files, into a folder. Executables are looked up in the per-user and then machine App Paths keys,
 * or for .hwp through the shell's file association. Save deletes any earlier PNG first, so a
 * program that is no longer found leaves no old icon behind. Copy swallows every exception, so
 * icon trouble never reaches the caller.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Launchpad
{
    static class Icons
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern uint PrivateExtractIcons(string file, int index, int width, int height, IntPtr[] icons, uint[] ids, uint count, uint flags);
        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr icon);
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern int AssocQueryString(int flags, int str, string assoc, string extra, System.Text.StringBuilder result, ref uint length);

        public static void Copy(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                Save(AppPath("EXCEL.EXE"), Path.Combine(folder, "sheet.png"));
                Save(AppPath("POWERPNT.EXE"), Path.Combine(folder, "slide.png"));
                Save(AppPath("WINWORD.EXE"), Path.Combine(folder, "doc.png"));
                string hwpExe = Associated(".hwp");
                // The associated program is accepted only if its file name contains "hwp" in any
                // case. Otherwise Save gets null and just removes hwp.png.
                Save(hwpExe != null && Path.GetFileName(hwpExe).IndexOf("hwp", StringComparison.OrdinalIgnoreCase) >= 0 ? hwpExe : null, Path.Combine(folder, "hwp.png"));
            }
            catch (Exception) {}
        }

        static string AppPath(string exe)
        {
            // The current user is checked before the machine, so a per-user registration wins. The
            // key's default value may be quoted, so quotes are trimmed, and it is returned only if
            // that file exists.
            RegistryKey[] roots = {Registry.CurrentUser, Registry.LocalMachine};
            foreach (RegistryKey root in roots)
            {
                using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe))
                {
                    string path = key == null ? null : key.GetValue("") as string;
                    if (path != null && File.Exists(path.Trim('"'))) {return path.Trim('"');}
                }
            }
            return null;
        }

        static string Associated(string extension)
        {
            const int Command = 2;
            uint length = 600;
            System.Text.StringBuilder result = new System.Text.StringBuilder((int)length);
            // length is passed in as the buffer size of 600 characters.
            int code = AssocQueryString(0, Command, extension, null, result, ref length);
            // A result is kept only when the call returns 0 and the returned text names an
            // existing file, so anything that is not a bare path gives null.
            return code == 0 && File.Exists(result.ToString()) ? result.ToString() : null;
        }

        static void Save(string exe, string png)
        {
            if (File.Exists(png)) {File.Delete(png);}
            if (exe == null) {return;}
            IntPtr[] icon = new IntPtr[1];
            // Asks for the first icon at 256×256. If no icon is returned or the handle is zero, no
            // PNG is written.
            if (PrivateExtractIcons(exe, 0, 256, 256, icon, new uint[1], 1, 0) < 1 || icon[0] == IntPtr.Zero) {return;}
            try
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Imaging.CreateBitmapSourceFromHIcon(
                    icon[0], Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions())));
                using (FileStream file = File.Create(png)) {encoder.Save(file);}
            }
            finally
            {
                // The handle is released in finally, so it is freed even when encoding or the file
                // write throws.
                DestroyIcon(icon[0]);
            }
        }
    }
}
