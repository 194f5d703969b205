using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using Agilent.SA.WindowsAPI;
using Timer = System.Windows.Forms.Timer;

namespace Agilent.SA.ExternalApp
{
	/// <summary>
	/// Summary description for ExternalApplication.
	/// </summary>
	public class ExternalApplication : ApplicationBase    
	{	
		/// <summary>
		/// Holds the application this mode is bound to; it is reset to null when that program
		/// exits, so a later start must use the container's current application.
		/// </summary>
		private IApplicationInfo _associatedExtApp;
        private Process _associatedProcess;
		/// <summary>
		/// One process per application info: StartProcess launches only when no entry exists, and
		/// OnProcessExit removes the entry so the next start relaunches.
		/// </summary>
		private Dictionary<IApplicationInfo, Process> _processes;
		private Timer _processTracker;

        #region Framework Methods
        public override void Initialize(IApplicationInfo appInfo, string measName)
        {
            base.Initialize(appInfo, measName);
            base.PostInitialize();

            // maintain list of associated application processes
            // compare to Application Container list and auto start looking for additional instances
            _processes = new Dictionary<IApplicationInfo, Process>();

            // save external app information to look for changes to or differences between current application
            // as this application is singular - we already know what we are looking for
            _associatedExtApp = appInfo;

            // use timer to check for lost processes
            _processTracker = new Timer();
            // The tick handler is empty, so starting this timer runs no checks; Interval is never
            // set, so it keeps the Windows Forms default.
            _processTracker.Tick += new EventHandler(OnProcessTrackerTick);

            // Need to start process here so that if some other external application starts up within container
            // this application will continue to exists
            StartProcess(_associatedExtApp);
        }

        private void OnProcessTrackerTick(object sender, EventArgs e)
        {
        }

        protected override void DoStart()
        {
            lock (_processes)
            {
                IApplicationContainer container = InstrumentServiceProvider.GetService<IApplicationContainer>();
                if (container != null)
                {
                    IApplicationInfo cai = container.CurrentApplicationInfo;

                    // Reference comparison: the same mode selected again only restores the window, and
                    // base.DoStart is not called on this path.
                    if (_associatedExtApp == cai)
                    {
                        if ((_associatedProcess != null) && (!_associatedProcess.HasExited))
                        {
                            IntPtr p = _associatedProcess.MainWindowHandle;
                            // A show command of 3 is passed as a bare number, unlike the named SW_HIDE
                            // used in DoStop.
                            WinUser32.ShowWindowAsync(p, 3);

                            // check for shutdown during this time
                            _processTracker.Start();
                        }

                        // no need to do anything else...
                        return;
                    }

                    // changing apps - we need to save these
                    _associatedExtApp = cai;
                }

                // if _associatedExtApp does not exist - then there is nothing to do
                if ( _associatedExtApp == null)
                {
                    return;
                }

                StartProcess(_associatedExtApp);
            }

            // Give a bit of time for the process to init before we continue.
            Thread.Sleep(200);

            base.DoStart();
        }

        protected override void DoStop()
        {
            // hide window
            if ((_associatedProcess != null) && (!_associatedProcess.HasExited))
            {
                IntPtr p = _associatedProcess.MainWindowHandle;
                // The window is only hidden, not closed, so the process keeps running while
                // another mode is active.
                WinUser32.ShowWindowAsync(p, WinUser32.SW_HIDE);
                SAWindowsMessages.MessageModeSwitched();
            }

            base.DoStop();
        }

        protected override void AddScpi(Keysight.Ccl.Api.UI.Scpi.ScpiTree theTree)
        {
            _scpiTree = theTree;
        }

        public override void Preset(bool ieee)
        {
            Agilent.SA.Web.IFrontPanel fpanel = InstrumentServiceProvider.GetService<Agilent.SA.Web.IFrontPanel>();
            if (fpanel != null)
            {
                // Preset sends a single CENTER key entry to the front panel, and only when that
                // service is registered.
                fpanel.KeyEntry(Agilent.SA.Web.KeyType.CENTER);
            }
        }

        public override void PresetDataObjects(IDataDictionary dictionary, Serialize.SaveRecallType type)
        {
        }

        #endregion

        #region Private methods - start on app info
        
        /// <summary>
        /// start process
        /// </summary>
        /// <param name="ai"></param>
        private void StartProcess(IApplicationInfo ai)
        {
            if (!_processes.ContainsKey(ai))
            {
                try
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo(ai.ExternalModule);
                    processStartInfo.Arguments = "";
                    Process p = new Process();
                    p.StartInfo = processStartInfo;
                    p.Exited += new EventHandler(OnProcessExit);
                    p.EnableRaisingEvents = true;
                    p.Start();

                    _associatedProcess = p;

                    // Add follows a successful Start, so a failed launch leaves no entry and the
                    // next call tries again.
                    _processes.Add(ai, p);
                }
                catch (Exception e)
                {
                    // The message box is shown before rethrowing, so Initialize or DoStart is cut
                    // short after the user sees the error.
                    MessageBox.Show(e.Message + ": " + ai.ExternalModule);
                    _processTracker.Stop();
                    throw;
                }
            }
            else
            {
                _associatedProcess = _processes[ai];
                if ((_associatedProcess != null) && (!_associatedProcess.HasExited))
                {
                    IntPtr p = _associatedProcess.MainWindowHandle;
                    WinUser32.SetForegroundWindow(p);
                    _processTracker.Start();
                }
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread because EnableRaisingEvents is set and no
        /// SynchronizingObject is assigned, so it locks _processes, as DoStart does.
        /// </summary>
        private void OnProcessExit(Object sender, EventArgs e)
        {
            Process p = sender as Process;
            if (p != null)
            {
                lock (_processes)
                {
                    Dictionary<IApplicationInfo, Process>.Enumerator epl = _processes.GetEnumerator();
                    while (epl.MoveNext())
                    {
                        if (epl.Current.Value == p)
                        {
                            // remove entry
                            IApplicationInfo ai = epl.Current.Key;
                            // Break right after Remove, so the enumerator is never advanced after the
                            // dictionary changes.
                            _processes.Remove(ai);
                            if (ai == _associatedExtApp)
                            {
                                _associatedExtApp = null;
                            }
                            break;
                        }
                    }
                }

                p.EnableRaisingEvents = false;
                p = null;
                // Sent for any tracked process that exits, returning the instrument to the
                // previous mode.
                SAWindowsMessages.MessageModePrevious();
            }
        }
        #endregion

    }

}
