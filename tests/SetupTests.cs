/*
 * Checks the resources embedded in the assembly that holds Installer: the bundle's file names and
 * the window layout, which is read as plain XML. The layout test finds every name from Elements by
 * x:Name, checks its element type, and then checks starting attributes and nesting. The assembly
 * attribute turns off parallel tests for the whole test assembly, since these tests share the
 * current user's registry keys and folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launchpad.Tests
{
    /// <summary>
    /// The built exe's resources: the window's layout and the bundle that Install unpacks.
    /// </summary>
    public class SetupTests
    {
        // Every name that SetupWindow looks up with Get or Show, with the element that its cast
        // needs; "Panel" stands for any layout panel.
        static readonly string[,] Elements =
        {
            {"AppArt", "Image"}, {"BrandLogo", "Image"},
            {"Heading", "TextBlock"}, {"Message", "TextBlock"}, {"StageBadge", "TextBlock"},
            {"BrandLine", "TextBlock"}, {"BrandUpdated", "TextBlock"},
            {"CancelButton", "Button"}, {"ActionButton", "Button"},
            {"MainBody", "Panel"}, {"SetupBody", "Panel"}, {"RemoveBody", "Panel"}, {"DoneBody", "Panel"},
            {"PythonDot", "Ellipse"}, {"PythonTitle", "TextBlock"}, {"PythonNote", "TextBlock"},
            {"PythonButtons", "Panel"}, {"PythonInstall", "Button"}, {"PythonRecheck", "Button"},
            {"DesktopIcon", "CheckBox"}, {"AutoStart", "CheckBox"}, {"RunNow", "CheckBox"},
            {"DataPath", "TextBlock"}, {"RemoveData", "CheckBox"},
            {"DoneLead", "TextBlock"}, {"DoneMark", "Run"}, {"DoneTail", "Run"}, {"DoneNote", "TextBlock"},
        };

        /// <summary>
        /// A "Panel" entry in Elements accepts any of these element names; every other entry must
        /// match the element name exactly.
        /// </summary>
        static readonly string[] Panels = {"StackPanel", "Grid", "DockPanel", "WrapPanel"};

        [Fact]
        public void BuiltExeHoldsTheLayoutAndTheBundle()
        {
            // The "app/" names are the bundle's paths.
            List<string> names = new List<string>(typeof(Installer).Assembly.GetManifestResourceNames());
            Assert.Contains("setup.xaml", names);
            Assert.Contains("app/앱아이콘.ico", names);
            Assert.Contains("app/화면/ci_logo_color.svg", names);
            // The exe's name comes from Choices.AppExe, so the bundle check keeps step with that
            // path.
            Assert.Contains("app/" + Path.GetFileName(Choices.AppExe), names);
        }

        [Fact]
        public void LayoutHoldsEveryNamedElementInItsStartingState()
        {
            XmlDocument xaml = new XmlDocument();
            // The resource is parsed with XmlDocument, so the test needs no WPF.
            using (Stream stream = typeof(Installer).Assembly.GetManifestResourceStream("setup.xaml")) {xaml.Load(stream);}
            XmlNamespaceManager space = new XmlNamespaceManager(xaml.NameTable);
            // The x prefix must be bound to the XAML namespace before the @x:Name queries can
            // match.
            space.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            Assert.Equal("Window", xaml.DocumentElement.LocalName);

            Dictionary<string, XmlElement> found = new Dictionary<string, XmlElement>();
            for (int i = 0; i < Elements.GetLength(0); i++)
            {
                XmlNodeList named = xaml.SelectNodes("//*[@x:Name='" + Elements[i, 0] + "']", space);
                // Count must be exactly 1, which rejects a missing name (0) and a duplicate (2 or
                // more), and the message shows which.
                Assert.True(named.Count == 1, Elements[i, 0] + " stands " + named.Count + " times");
                XmlElement element = (XmlElement)named[0];
                // For example, MainBody written as a Grid gives "Panel" and passes, and a Border
                // gives "Border" and fails.
                string type = Elements[i, 1] == "Panel" && Array.IndexOf(Panels, element.LocalName) >= 0 ? "Panel" : element.LocalName;
                Assert.Equal(Elements[i, 1], type);
                found[Elements[i, 0]] = element;
            }

            // Install waits for the Python check; the remove, done and cancel parts start hidden.
            Assert.Equal("False", found["ActionButton"].GetAttribute("IsEnabled"));
            // With IsDefault, pressing Enter clicks the action button.
            Assert.Equal("True", found["ActionButton"].GetAttribute("IsDefault"));
            Assert.Equal("True", found["RunNow"].GetAttribute("IsChecked"));
            // GetAttribute returns an empty string for an absent attribute, so each part must set
            // Visibility="Collapsed" on its own element.
            foreach (string hidden in new[] {"CancelButton", "RemoveBody", "DoneBody"})
                Assert.Equal("Collapsed", found[hidden].GetAttribute("Visibility"));
            // Finish hides MainBody and shows DoneBody, so DoneBody stands outside it.
            Assert.NotNull(found["MainBody"].SelectSingleNode(".//*[@x:Name='SetupBody']", space));
            Assert.NotNull(found["MainBody"].SelectSingleNode(".//*[@x:Name='RemoveBody']", space));
            // The ".//" search covers every depth below MainBody.
            Assert.Null(found["MainBody"].SelectSingleNode(".//*[@x:Name='DoneBody']", space));
        }
    }
}
