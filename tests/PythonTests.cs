/*
 * Tests Python.Find against Python installs that each test registers under the current user's
 * PythonCore key, with interpreter files in a temp folder. Traces creates those keys and folders
 * and removes at Dispose whatever was missing before, so every test starts from the same registry
 * state.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Launchpad.Tests
{
    public class PythonTests : IDisposable
    {
        readonly Traces traces = new Traces();
        readonly string folder = Path.Combine(Path.GetTempPath(), "launchpad-python-tests");

        public void Dispose()
        {
            traces.Dispose();
        }

        /// <summary>
        /// Registers a version for the current user, its interpreter in a folder of its own:
        /// named by WindowedExecutablePath when windowed, else found as pythonw.exe in the
        /// folder. The file is made only when exists is true.
        /// </summary>
        string Register(string version, bool windowed, bool exists)
        {
            // Each version gets its own folder under the temp folder, for example
            // launchpad-python-tests\3.10.
            string home = traces.Folder(Path.Combine(folder, version));
            // The windowed name pythonw3.exe is one that the pythonw.exe fallback could never
            // produce, so finding it proves WindowedExecutablePath was read.
            string exe = Path.Combine(home, windowed ? "pythonw3.exe" : "pythonw.exe");
            // An empty file is enough, since Find only checks that the file exists.
            if (exists) {File.WriteAllText(exe, "");}
            using (RegistryKey install = traces.Key(@"Software\Python\PythonCore\" + version + @"\InstallPath"))
            {
                install.SetValue("", home);
                if (windowed) {install.SetValue("WindowedExecutablePath", exe);}
            }
            return exe;
        }

        [Fact]
        public void FindTakesTheNewestVersionFromThreeNine()
        {
            // 3.8 loses even with its file present, because Find starts from 3.8 and takes only
            // strictly newer versions; 3.10 beats 3.9 because they compare as Version, though
            // "3.10" sorts before "3.9" as text.
            Register("3.8", false, true);
            Register("3.9", false, true);
            string newest = Register("3.10", true, true);

            PythonFound found = Python.Find();

            Assert.Equal("3.10", found.Version);
            Assert.Equal(newest, found.Windowless);
        }

        [Fact]
        public void FindPassesOverAVersionWhoseInterpreterIsMissing()
        {
            // The key name keeps its suffix, but Find reports only the matched "3.9"; 3.12 is
            // skipped because its file was never made.
            string present = Register("3.9-32", false, true);
            Register("3.12", false, false);

            PythonFound found = Python.Find();

            Assert.Equal("3.9", found.Version);
            Assert.Equal(present, found.Windowless);
        }

        [Fact]
        public void FindGivesNullWhenOnlyOlderOrMissingPythonsAreRegistered()
        {
            Register("3.8", false, true);
            Register("3.13", true, false);

            Assert.Null(Python.Find());
        }
    }
}
