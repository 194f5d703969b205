/*
 * Each test drives an ExternalApplication the way the instrument does and checks two traces: the
 * lines printed to Console, and the log beside each launched script that gains one process id per
 * launch. xUnit builds a new ModeTests for each test, so the constructor and Dispose run once per
 * test and each test gets its own temporary folder. A test selects an application by setting
 * _container's CurrentApplicationInfo before Initialize or Start. It then compares the captured
 * lines with the exact calls expected. Dispose kills any script still running and waits for the
 * mode to report each exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.ExternalApp;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Web;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace ExternalAppTests
{
    /// <summary>
    /// The mode's jobs, each started as the instrument starts it, with real programs launched:
    /// small shell scripts that log their process id at each launch and keep running.
    /// </summary>
    public class ModeTests : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        /// <summary>
        /// A random folder per test keeps one test's scripts and logs apart from another's.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly ApplicationContainer _container = new ApplicationContainer();
        private readonly ExternalApplication _mode = new ExternalApplication();

        public ModeTests()
        {
            Directory.CreateDirectory(_dir);
            // Console.SetOut makes Console.Out a synchronized wrapper around _output, so lines
            // written from other threads are captured too.
            Console.SetOut(_output);
            InstrumentServiceProvider.AddService<IApplicationContainer>(_container);
        }

        /// <summary>
        /// Ends the programs still running and waits for their exits to be reported, so that no
        /// report reaches another test.
        /// </summary>
        public void Dispose()
        {
            // Counting reports before the kills lets the wait expect just the new ones: with 1
            // report already printed and 2 programs running, it waits for 3.
            int reported = Count("MessageModePrevious");
            // Every log line is the id of one launch, and only ids that still belong to a live
            // process are killed; programs killed during the test have already exited.
            int[] running = Directory.GetFiles(_dir, "*.log").SelectMany(File.ReadAllLines).Select(int.Parse)
                .Where(pid => Process.GetProcesses().Any(p => p.Id == pid)).ToArray();
            foreach (int pid in running)
            {
                Process.GetProcessById(pid).Kill();
            }
            // WaitFor gives up after about ten seconds, so a report that never comes does not hang
            // the test run.
            WaitFor(() => Count("MessageModePrevious") == reported + running.Length);
            Directory.Delete(_dir, true);
        }

        private ApplicationInfo App(string title)
        {
            string path = Path.Combine(_dir, title);
            // The script appends its own id ($$) to "<path>.log". exec then replaces the shell
            // with sleep under the same id, so the logged id is the process that keeps running and
            // can be killed.
            File.WriteAllText(path, "#!/bin/sh\necho $$ >> \"$0.log\"\nexec sleep 60\n");
            // The script must be marked executable before it can be launched; this needs chmod on
            // the host.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return new ApplicationInfo { Title = title, ExternalModule = path };
        }

        private int[] Launches(ApplicationInfo app, int expected)
        {
            string log = app.ExternalModule + ".log";
            // Lines are awaited until at least the expected count is reached, because the script
            // starts asynchronously.
            WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length >= expected);
            // The pause gives an extra, unexpected launch time to log, so the exact-count
            // assertion below can catch it.
            Thread.Sleep(200);
            int[] pids = File.ReadAllLines(log).Select(int.Parse).ToArray();
            Assert.Equal(expected, pids.Length);
            return pids;
        }

        /// <summary>
        /// The lines printed so far; Console.Out, which wraps _output, is locked while it writes.
        /// </summary>
        private string[] Lines()
        {
            lock (Console.Out)
            {
                return _output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private int Count(string line)
        {
            return Lines().Count(l => l == line);
        }

        private static void WaitFor(Func<bool> done)
        {
            // The condition is polled up to 100 times at 100 ms. On timeout the method returns
            // quietly and leaves the failure to the caller's assertion.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Waiting for the first launch means later steps act on a running program; the tests then
        /// expect Initialize itself to have printed nothing.
        /// </summary>
        private ApplicationInfo Initialize(string title)
        {
            ApplicationInfo app = App(title);
            _container.CurrentApplicationInfo = app;
            _mode.Initialize(app, "");
            Launches(app, 1);
            return app;
        }

        [Fact]
        public void StartUpLaunchesTheProgramOnce()
        {
            ApplicationInfo a = App("A");
            _mode.Initialize(a, "");
            Launches(a, 1);
        }

        [Fact]
        public void SameModeSelectedAgainRestoresTheWindow()
        {
            ApplicationInfo a = Initialize("A");
            _mode.Start();

            Launches(a, 1);
            Assert.Equal(new[] { "ShowWindowAsync(0, 3)" }, Lines());
        }

        [Fact]
        public void AnotherApplicationIsLaunchedAndALaunchedOneBroughtForward()
        {
            ApplicationInfo a = Initialize("A");
            ApplicationInfo b = App("B");
            _container.CurrentApplicationInfo = b;
            _mode.Start();
            // Killing B makes the mode print MessageModePrevious; waiting for it fixes its place
            // as the first expected line.
            Process.GetProcessById(Launches(b, 1)[0]).Kill();
            WaitFor(() => Count("MessageModePrevious") == 1);

            _container.CurrentApplicationInfo = a;
            _mode.Start();
            // Selecting A again is expected to bring its window forward without a relaunch;
            // leaving then hides it.
            _mode.Stop();

            Launches(a, 1);
            Assert.Equal(new[] { "MessageModePrevious", "SetForegroundWindow(0)", "ShowWindowAsync(0, 0)", "MessageModeSwitched" }, Lines());
        }

        [Fact]
        public void LeavingTheModeHidesTheWindowAndKeepsTheProgram()
        {
            ApplicationInfo a = Initialize("A");
            _mode.Stop();

            Assert.Equal(new[] { "ShowWindowAsync(0, 0)", "MessageModeSwitched" }, Lines());
            Assert.False(Process.GetProcessById(Launches(a, 1)[0]).HasExited);
        }

        [Fact]
        public void ProgramThatEndsIsReportedAndLaunchedAgain()
        {
            ApplicationInfo a = Initialize("A");
            Process.GetProcessById(Launches(a, 1)[0]).Kill();
            WaitFor(() => Count("MessageModePrevious") == 1);
            // After the exit has been reported, selecting the mode again is expected to launch a
            // second process, so the log holds 2 ids.
            _mode.Start();

            Launches(a, 2);
            Assert.Equal(new[] { "MessageModePrevious" }, Lines());
        }

        [Fact]
        public void ProgramThatCannotBeLaunchedIsShownThenThrown()
        {
            string path = Path.Combine(_dir, "missing");
            string shown = null;
            // A Forms Timer ticks only while a message loop runs on this thread, such as the loop
            // of a box opened during Initialize; the tick closes that box so Initialize can go on
            // and throw.
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Every non-public string field of each open form is collected and joined with
                    // '|', so the assertion can search the box's text.
                    shown = string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                        .Select(f => f.GetValue(box)).OfType<string>());
                    box.Close();
                }
            };
            closer.Start();

            Assert.ThrowsAny<Exception>(() => _mode.Initialize(new ApplicationInfo { Title = "A", ExternalModule = path }, ""));
            closer.Dispose();
            Assert.Contains(": " + path, shown);
        }

        [Fact]
        public void PresetEntersCenterOnlyWhenAFrontPanelIsRegistered()
        {
            // Registering null makes GetService return null, since "as" on a null object yields
            // null.
            InstrumentServiceProvider.AddService<IFrontPanel>(null);
            _mode.Preset(false);
            Assert.Empty(Lines());

            InstrumentServiceProvider.AddService<IFrontPanel>(new FrontPanel());
            _mode.Preset(true);
            Assert.Equal(new[] { "KeyEntry(CENTER)" }, Lines());
        }

        [Fact]
        public void ScreenShowsTheNotesWithTheTitle()
        {
            Initialize("Foo");
            ExternalApplicationView view = new ExternalApplicationView(new InstrumentStyle(), _mode);

            string notes = view.Controls[0].Text;
            Assert.StartsWith("- Foo application is a Windows application.", notes);
            Assert.Contains("see the Foo application help.", notes);
        }

        [Fact]
        public void OnlyThreeKeysReachTheInstrument()
        {
            ExternalApplicationView view = new ExternalApplicationView(new InstrumentStyle(), null);
            // Only L, M and Y with both Control and Shift are expected through. An added Alt,
            // another letter, or a key without the modifiers is dropped.
            foreach (Keys key in new[] { Keys.L, Keys.M, Keys.Y, Keys.L | Keys.Alt, Keys.A })
            {
                view.ProcessKeys(key | Keys.Control | Keys.Shift);
            }
            view.ProcessKeys(Keys.L);

            // The base InternalProcessKeys prints a Keys value as its flag names, so
            // L|Control|Shift appears as "L, Shift, Control".
            Assert.Equal(new[] { "L, Shift, Control", "M, Shift, Control", "Y, Shift, Control" }, Lines());
        }

        [Fact]
        public void ScpiTreeOfTheInstrumentIsKept()
        {
            Initialize("A");
            // The private base-class field is read by reflection; the test expects Initialize to
            // leave it set.
            Assert.NotNull(typeof(ApplicationBase).GetField("_scpiTree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_mode));
        }
    }
}
