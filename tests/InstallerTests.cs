using System;
using System.IO;
using Xunit;

namespace Launchpad.Tests
{
    /// <summary>
    /// The choices that the window and the silent install start from.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        readonly Traces traces = new Traces();

        public InstallerTests()
        {
            traces.Key(@"Software\Microsoft\Windows\CurrentVersion\Run").Dispose();
        }

        public void Dispose()
        {
            Choices.SetAutoStart(false);
            traces.Dispose();
        }

        [Fact]
        public void SetAutoStartWritesTheRunValueThatAutoStartReads()
        {
            Choices.SetAutoStart(true);
            Assert.True(Choices.AutoStart);

            Choices.SetAutoStart(false);
            Assert.False(Choices.AutoStart);
            // Turning off a value that is already gone is no error.
            Choices.SetAutoStart(false);
        }

        [Fact]
        public void CurrentChoicesFollowTheOldEditionOnlyWhileItsListFileExists()
        {
            Choices.SetAutoStart(true);
            bool desktop, autoStart;

            // A fresh install starts with a desktop shortcut and no start-up, whatever Run holds.
            Installer.CurrentChoices(out desktop, out autoStart);
            Assert.False(Installer.HasOldInstall);
            Assert.True(desktop);
            Assert.False(autoStart);

            // With the old edition, no old desktop shortcut gives no desktop choice, and start-up
            // comes from the Run value.
            string list = Path.Combine(traces.Folder(Places.OldFolder), "설치목록.txt");
            File.WriteAllText(list, "");
            Installer.CurrentChoices(out desktop, out autoStart);
            Assert.True(Installer.HasOldInstall);
            Assert.False(desktop);
            Assert.True(autoStart);

            File.Delete(list);
            Assert.False(Installer.HasOldInstall);
        }
    }
}
