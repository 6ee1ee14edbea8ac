/*
 * Runs the setup and removal program for a desktop app. Main reads command-line switches and
 * either works silently or shows a WPF window built from an embedded XAML resource. The
 * constructor puts that window into install mode or remove mode. Install mode checks for Python on
 * a worker task and enables the action button only once Python is found. Both modes run the real
 * work on a separate STA thread through InBackground, then call Finish, which sets done so the
 * action button closes the window instead of running the work again. Removed tells Main whether
 * removal succeeded, and Main calls RemoveSelfLater only in that case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Launchpad
{
    // 창. 뼈대는 setup.xaml에 있어요.
    internal class SetupWindow
    {
        /// <summary>
        /// Loaded from XAML, and every control is looked up by name through Get.
        /// </summary>
        internal readonly Window window;
        /// <summary>
        /// Holds the last Python.Find result, or null when Python was not found.
        /// </summary>
        PythonFound python;
        /// <summary>
        /// True while a Python check is running, so a second check does not start on top of it.
        /// </summary>
        bool checking;
        /// <summary>
        /// Set only by Finish; after that the action button closes the window and Check does
        /// nothing.
        /// </summary>
        bool done;

        /// <summary>
        /// Set only after Uninstall returns without throwing; Main reads it once ShowDialog
        /// returns.
        /// </summary>
        public bool Removed { get; private set; }

        T Get<T>(string name) where T : class
        {
            // A name that is missing from the XAML gives null, while a control of a different type
            // throws InvalidCastException.
            return (T)window.FindName(name);
        }

        // 실행 파일 안에 함께 들어 있는 자원.
        static Stream Embedded(string name)
        {
            // GetManifestResourceStream returns null when no resource has this name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }

        static Brush Paint(byte r, byte g, byte b)
        {
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        public SetupWindow(bool remove)
        {
            using (Stream xaml = Embedded("setup.xaml"))
                window = (Window)XamlReader.Load(xaml);

            using (Stream icon = Embedded("app/앱아이콘.ico"))
            {
                ReadOnlyCollection<BitmapFrame> frames = BitmapDecoder.Create(icon,
                    BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames;
                // Keeps the widest frame for the large picture, with ties going to the earlier
                // frame because the test is strict. With frames 16, 48 and 256 pixels wide,
                // largest ends as the 256 frame, while the window icon still uses frames[0].
                BitmapFrame largest = frames[0];
                foreach (BitmapFrame frame in frames)
                    if (frame.PixelWidth > largest.PixelWidth) largest = frame;
                window.Icon = frames[0];                    // 창 모퉁이
                Get<Image>("AppArt").Source = largest;      // 큰 그림
            }

            using (Stream logo = Embedded("app/화면/ci_logo_color.svg"))
                Get<Image>("BrandLogo").Source = CompanyLogo.Load(logo);

            Get<TextBlock>("StageBadge").Text = "테스트 버전";
            Get<TextBlock>("BrandLine").Text = "버전 0.17.6  ·  제작일 2026-11-28  ·  제작자 soltato";
            Get<TextBlock>("BrandUpdated").Text = "업데이트 2026-12-10 01:07";

            // Each Prepare method attaches its own click handler to ActionButton, so only one of
            // the two handlers is ever attached.
            if (remove) PrepareRemove(); else PrepareInstall();
        }

        // ---------- 설치 차림 ----------

        void PrepareInstall()
        {
            bool desktop, autoStart;
            // The check boxes start from the choices Installer reports, which Main's silent path
            // also uses as defaults.
            Installer.CurrentChoices(out desktop, out autoStart);
            Get<CheckBox>("DesktopIcon").IsChecked = desktop;
            Get<CheckBox>("AutoStart").IsChecked = autoStart;

            if (Installer.HasOldInstall)
            {
                Get<TextBlock>("Message").Text =
                    "예전 '런치패드'를 '내컴의 비서'로 바꿔요.\n내 목록과 작업일지는 그대로 이어져요.";
            }

            Get<Button>("PythonInstall").Click += delegate
            {
                try { Python.StartInstall(); Get<TextBlock>("PythonNote").Text =
                    "새로 뜬 창이나 페이지에서 설치를 마친 뒤 '다시 검사'를 눌러 주세요.\n"
                    + "설치 창에서 동의를 물으면 읽고 답해 주세요."; }
                catch (Exception ex) { Fail("파이썬 설치를 시작하지 못했어요.\n"
                    + "https://www.python.org/downloads/windows/ 에서 직접 받아 주세요."
                    + "\n\n" + ex.Message); }
            };
            Get<Button>("PythonRecheck").Click += delegate { Check(); };
            // Until Finish runs this installs; afterwards the same button closes the window.
            Get<Button>("ActionButton").Click += delegate { if (done) window.Close(); else Install(); };

            // The check starts after the first render so the window appears before the possibly
            // slow Python search.
            window.ContentRendered += delegate { Check(); };
        }

        // ---------- 제거 차림 ----------

        void PrepareRemove()
        {
            window.Title = "내컴의 비서 제거";
            Get<TextBlock>("Heading").Text = "내컴의 비서 제거";
            Get<TextBlock>("Message").Text = "이 PC에서 프로그램과 바로가기를 지워요";
            Get<TextBlock>("DataPath").Text = Places.Data;

            Show("SetupBody", false);
            Show("RemoveBody", true);
            Show("CancelButton", true);

            Button act = Get<Button>("ActionButton");
            act.Content = "제거하기";
            // With IsDefault off, pressing Enter does not start removal.
            act.IsDefault = false;
            act.IsEnabled = true;
            act.Click += delegate { if (done) window.Close(); else Remove(); };
            Get<Button>("CancelButton").Click += delegate { window.Close(); };
        }

        // ---------- 공통 ----------

        void Fail(string text)
        {
            MessageBox.Show(window, text, "내컴의 비서", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        void Show(string name, bool on)
        {
            Get<UIElement>(name).Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        }

        // -------------------------------------------------- 파이썬
        async void Check()
        {
            // Returns early if a check is already running or the work has finished.
            if (checking || done) return;
            checking = true;
            Get<Button>("PythonRecheck").IsEnabled = false;
            Get<Button>("ActionButton").IsEnabled = false;
            Get<TextBlock>("PythonTitle").Text = "파이썬을 확인하고 있어요…";
            Get<Ellipse>("PythonDot").Fill = Paint(197, 202, 211);

            // Find runs on the thread pool, and the await resumes on the UI thread, so ShowPython
            // can touch controls.
            python = await Task.Run(() => Python.Find());
            checking = false;
            ShowPython(python);
        }

        internal void ShowPython(PythonFound found)
        {
            python = found;
            Get<Button>("PythonRecheck").IsEnabled = true;
            // The action button stays disabled without Python, so Install cannot start until a
            // check succeeds.
            Get<Button>("ActionButton").IsEnabled = python != null;
            Show("PythonButtons", python == null);
            Show("PythonNote", python == null);
            // Green means found and orange means missing; grey was set while checking.
            Get<Ellipse>("PythonDot").Fill = python != null ? Paint(22, 163, 74) : Paint(224, 138, 0);

            if (python != null)
                Get<TextBlock>("PythonTitle").Text = "파이썬 " + python.Version + " 확인됐어요";
            else
            {
                Get<TextBlock>("PythonTitle").Text = "먼저 파이썬이 필요해요";
                Get<TextBlock>("PythonNote").Text =
                    "무료 프로그램 파이썬(3.9 이상)이 있어야 해요.\n아래 단추를 누르면 설치 명령을 대신 실행해요.";
            }
        }

        // -------------------------------------------------- 설치

        // 작업은 STA 스레드에서 해요.
        static Task InBackground(Action work)
        {
            // Bridges a dedicated thread to await, so an exception thrown by work comes back out
            // at the caller's await.
            TaskCompletionSource<bool> finished = new TaskCompletionSource<bool>();
            Thread thread = new Thread(delegate ()
            {
                try { work(); finished.SetResult(true); }
                catch (Exception ex) { finished.SetException(ex); }
            });
            // Has to run before Start, because the apartment state cannot be changed once the
            // thread is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return finished.Task;
        }

        async void Install()
        {
            Button act = Get<Button>("ActionButton");
            // IsChecked is a nullable bool, so == true treats an unset box as false.
            bool desktop = Get<CheckBox>("DesktopIcon").IsChecked == true;
            bool autoStart = Get<CheckBox>("AutoStart").IsChecked == true;
            bool run = Get<CheckBox>("RunNow").IsChecked == true;

            act.IsEnabled = false;
            act.Content = "설치하는 중…";

            try
            {
                await InBackground(delegate { Installer.Install(desktop, autoStart); });
                // Reaches the done state before launching, so the window still finishes if the
                // launch fails.
                ShowDone(run, desktop);
                // The install is done by now, so a failed start is told apart from a failed install.
                if (run)
                    try { Process.Start(Choices.AppExe); }
                    catch (Exception ex) { Fail("설치는 마쳤지만 프로그램을 열지 못했어요.\n" + ex.Message); }
            }
            catch (Exception ex)
            {
                // Restores the button so the user can retry; done stays false.
                Fail("설치하지 못했어요.\n" + ex.Message);
                act.Content = "설치하기";
                act.IsEnabled = true;
            }
        }

        void Finish(string heading, string lead, string mark, string tail, string note)
        {
            done = true;
            Get<TextBlock>("Heading").Text = heading;
            Get<UIElement>("MainBody").Visibility = Visibility.Collapsed;
            Get<UIElement>("DoneBody").Visibility = Visibility.Visible;
            Get<TextBlock>("DoneLead").Text = lead;
            Get<Run>("DoneMark").Text = mark;
            Get<Run>("DoneTail").Text = tail;
            Get<TextBlock>("DoneNote").Text = note;

            Button cancel = Get<Button>("CancelButton");
            // Only remove mode shows the cancel button, and it is hidden once the work is
            // finished.
            if (cancel.Visibility == Visibility.Visible) cancel.Visibility = Visibility.Collapsed;

            Button act = Get<Button>("ActionButton");
            act.Content = "닫기";
            act.IsDefault = true;
            act.IsEnabled = true;
            act.Focus();
        }

        internal void ShowDone(bool run, bool desktop)
        {
            // With run false and desktop true, the lead drops its first line and names both the
            // desktop and the Start menu.
            Finish("설치를 마쳤어요",
                (run ? "곧 화면이 열려요.\n" : "")
                + "다음부터는 " + (desktop ? "바탕 화면이나 시작 메뉴의" : "시작 메뉴의"),
                "'내컴의 비서'", "로 열어요",
                "작업일지는 비밀번호처럼 보이는 글자를 가리지만\n완벽하지는 않아요.");
        }

        internal void ShowRemoved(bool removedData)
        {
            // When data was removed, the note is left empty.
            Finish("제거했어요",
                removedData ? "내 목록과 작업일지도 지웠어요." : "내 목록과 작업일지는 남겨 뒀어요.",
                "문서 파일", "은 그대로예요",
                removedData ? "" : "다시 설치하면 목록이 그대로 나와요.");
        }

        async void Remove()
        {
            Button act = Get<Button>("ActionButton");
            bool removeData = Get<CheckBox>("RemoveData").IsChecked == true;

            // Asks only when data will be deleted, with No as the default; any answer but Yes
            // returns before anything is disabled.
            if (removeData && MessageBox.Show(window,
                    "내 목록과 작업일지를 지우면 되돌릴 수 없어요.\n지우고 제거할까요?",
                    "내컴의 비서", MessageBoxButton.YesNo, MessageBoxImage.Warning,
                    MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            act.IsEnabled = false;
            act.Content = "제거하는 중…";
            // Disabled so the window cannot be closed mid-removal; it is turned back on if removal
            // fails.
            Get<Button>("CancelButton").IsEnabled = false;

            try
            {
                await InBackground(delegate { Installer.Uninstall(removeData); });
                Removed = true;
                ShowRemoved(removeData);
            }
            catch (Exception ex)
            {
                Fail("제거하지 못했어요.\n" + ex.Message);
                act.Content = "제거하기";
                act.IsEnabled = true;
                Get<Button>("CancelButton").IsEnabled = true;
            }
        }

        public void ShowDialog()
        {
            window.ShowDialog();
        }
    }

    internal static class Program
    {
        /// <summary>
        /// WPF windows need the main thread to be STA.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            List<string> argv = new List<string>(args);
            // Switches match only as whole arguments with exact, case-sensitive text.
            bool silent = argv.Contains("/silent");

            try
            {
                if (argv.Contains("/uninstall"))
                {
                    // Silent removal shows no window, and /removedata decides whether data is
                    // deleted.
                    if (silent)
                        Installer.Uninstall(argv.Contains("/removedata"));
                    else
                    {
                        SetupWindow window = new SetupWindow(true);
                        window.ShowDialog();
                        // If the user cancelled or removal failed, the program exits without
                        // calling RemoveSelfLater.
                        if (!window.Removed) return 0;
                    }
                    Installer.RemoveSelfLater();
                    return 0;
                }

                if (silent)
                {
                    // Exit code 2 means Python is missing, 1 means an exception was caught, and 0
                    // means success.
                    if (Python.Find() == null) return 2;
                    bool desktop, autoStart;
                    Installer.CurrentChoices(out desktop, out autoStart);
                    // If the current desktop choice is true and /nodesktop is given, no icon is
                    // made; /autostart turns autostart on, but /noautostart overrides both it and
                    // the current choice.
                    Installer.Install(desktop && !argv.Contains("/nodesktop"),
                        (autoStart || argv.Contains("/autostart")) && !argv.Contains("/noautostart"));
                    // The app is launched unless /norun is given.
                    if (!argv.Contains("/norun")) Process.Start(Choices.AppExe);
                    return 0;
                }

                new SetupWindow(false).ShowDialog();
                return 0;
            }
            catch (Exception ex)
            {
                // Silent runs write the full exception to standard error instead of showing a
                // dialog.
                if (!silent)
                    MessageBox.Show("작업하지 못했어요.\n" + ex.Message, "내컴의 비서",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    Console.Error.WriteLine(ex.ToString());
                return 1;
            }
        }
    }
}
