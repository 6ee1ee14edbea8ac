/*
 * Creates registry keys and folders for a test and records, for each, the outermost ancestor that
 * did not exist before. Deleting that one tree at Dispose removes everything the test created and
 * nothing that was already there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Launchpad.Tests
{
    /// <summary>
    /// Creates current-user registry keys and folders for a test, and at Dispose removes the
    /// outermost part of each that was missing before, so a test leaves no trace.
    /// </summary>
    sealed class Traces : IDisposable
    {
        readonly List<string> keys = new List<string>();
        readonly List<string> folders = new List<string>();

        public RegistryKey Key(string path)
        {
            string missing = null;
            // Walks upward by cutting the last backslash segment. For example, with Software
            // present and Python missing, "Software\Python\PythonCore" ends with missing =
            // "Software\Python". With no backslash left, Max turns -1 into 0, and the empty part
            // ends the loop.
            for (string part = path; part.Length > 0; part = part.Substring(0, Math.Max(0, part.LastIndexOf('\\'))))
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(part))
                {
                    if (key != null) {break;}
                }
                missing = part;
            }
            if (missing != null) {keys.Add(missing);}
            // CreateSubKey also makes every missing parent key; the caller disposes the returned
            // key.
            return Registry.CurrentUser.CreateSubKey(path);
        }

        public string Folder(string path)
        {
            string missing = null;
            // GetDirectoryName gives null past the root, which ends the walk.
            for (string part = path; part != null && !Directory.Exists(part); part = Path.GetDirectoryName(part)) {missing = part;}
            if (missing != null) {folders.Add(missing);}
            Directory.CreateDirectory(path);
            return path;
        }

        public void Dispose()
        {
            // With false, a key tree that is already gone raises no error.
            foreach (string key in keys) {Registry.CurrentUser.DeleteSubKeyTree(key, false);}
            foreach (string folder in folders)
            {
                if (Directory.Exists(folder)) {Directory.Delete(folder, true);}
            }
        }
    }
}
