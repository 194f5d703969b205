// Plays the instrument's part, so that the mode can be started and used here: arguments are
// TITLE=PROGRAM pairs, and commands on standard input select, leave and preset the mode.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.ExternalApp;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Web;

namespace ExternalAppExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Each argument is split at its first '=' only, so "Foo=C:\a=b.exe" gives title "Foo"
            // and program "C:\a=b.exe". Every argument must contain '=', and at least one argument
            // is needed, because apps[0] is used below.
            ApplicationInfo[] apps = args.Select(a => a.Split(new[] { '=' }, 2))
                .Select(p => new ApplicationInfo { Title = p[0], ExternalModule = p[1] }).ToArray();
            ApplicationContainer container = new ApplicationContainer { CurrentApplicationInfo = apps[0] };
            // The services are registered before the mode is created or initialised, so any lookup
            // through InstrumentServiceProvider already finds them.
            InstrumentServiceProvider.AddService<IApplicationContainer>(container);
            InstrumentServiceProvider.AddService<IFrontPanel>(new FrontPanel());
            ExternalApplication mode = new ExternalApplication();
            // Run catches any failure, so a program that cannot be launched prints one error line
            // and the window still opens.
            Run(() => mode.Initialize(apps[0], ""));
            ExternalApplicationView view = new ExternalApplicationView(new InstrumentStyle(), mode) { Dock = DockStyle.Fill };
            Form window = new Form { Text = apps[0].Title, Width = 800, Height = 500 };
            window.Controls.Add(view);
            // The reader starts on Load, when the window handle exists, because Invoke needs that
            // handle. As a background thread it does not keep the process alive once the window
            // has closed.
            window.Load += (s, e) => new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line != "quit")
                {
                    // Only the first space splits, so "key L, Control" leaves "L, Control" for
                    // Enum.Parse, which gives Keys.L|Keys.Control.
                    string[] words = line.Split(new[] { ' ' }, 2);
                    // Invoke runs the command on the window's thread and blocks the reader until
                    // it is done. Run inside it prints a bad command's exception instead of
                    // letting it pass back through Invoke.
                    window.Invoke((Action)(() => Run(() =>
                    {
                        switch (words[0])
                        {
                            case "mode":
                                // Numbers count the arguments from 1, so "mode 2" selects the
                                // second one. The container is set before Start so the mode starts
                                // the chosen application.
                                container.CurrentApplicationInfo = apps[int.Parse(words[1]) - 1];
                                mode.Start();
                                break;
                            case "leave":
                                mode.Stop();
                                break;
                            case "preset":
                                mode.Preset(false);
                                break;
                            case "key":
                                view.ProcessKeys((Keys)Enum.Parse(typeof(Keys), words[1]));
                                break;
                            default:
                                throw new ArgumentException("unknown command: " + line);
                        }
                    })));
                }
                // Closing the window ends Application.Run, and with it Main.
                window.Invoke((Action)window.Close);
            }) { IsBackground = true }.Start();
            Application.Run(window);
        }

        /// <summary>
        /// Runs one call of the instrument's, writing its error as one line.
        /// </summary>
        private static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }
}
