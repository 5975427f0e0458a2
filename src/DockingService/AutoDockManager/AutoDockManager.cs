using System;
using System.Linq;
using System.Threading;

namespace DockingService.AutoDockManager
{
    #region class AutoDockManager

    /// <summary>
    ///     Scans for docks and docks a dock in range whose profile allows auto-dock, every AutoScanInterval,
    ///     on a thread that runs while AutoDockEnabled or AutoScanEnabled is true.
    /// </summary>
    public class AutoDockManager
    {
        #region Private Fields

        /// <summary>
        /// Its own DockingManager: pairing sessions are separate, but profiles are shared through
        /// the file.
        /// </summary>
        private readonly DockingManager.DockingManager _dockingManager = new DockingManager.DockingManager();
        private readonly Tracer _tracer = new Tracer("AUTO_DOCK_MANAGER");
        /// <summary>
        /// Set while the thread is not waiting, it makes the next wait return at once.
        /// </summary>
        private readonly AutoResetEvent _wakeEvent = new AutoResetEvent(false);
        private readonly object _threadLocker = new object();
        private Thread _thread;
        /// <summary>
        /// Volatile so the thread's loop sees changes made by setters on other threads.
        /// </summary>
        private volatile bool _autoDockEnabled;
        private volatile bool _autoScanEnabled;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Time between two scans, in milliseconds.
        /// </summary>
        public Int32 AutoScanInterval { get; set; } = 5000;

        public bool AutoDockEnabled
        {
            get { return _autoDockEnabled; }
            set
            {
                _autoDockEnabled = value;
                UpdateThread();
            }
        }

        public bool AutoScanEnabled
        {
            get { return _autoScanEnabled; }
            set
            {
                _autoScanEnabled = value;
                UpdateThread();
            }
        }

        public UInt32 MaxStorageBufferSize { get; set; }

        public bool MaxStorageVidPidUpdateEnabled { get; set; }

        /// <summary>
        ///     True while a dock of the auto-dock manager's own is under way.
        /// </summary>
        public bool IsDocking { get; private set; }

        /// <summary>
        ///     True while an undock of the auto-dock manager's own is under way.
        /// </summary>
        public bool IsUnDocking { get; private set; }

        #endregion

        #region Public Methods

        public void ResetIsDocking()
        {
            IsDocking = false;
        }

        public void ResetIsUnDocking()
        {
            IsUnDocking = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Starts the thread when a flag is on and it is not running; wakes it so that it ends when both are off.
        /// </summary>
        private void UpdateThread()
        {
            lock (_threadLocker)
            {
                // Starts a thread only when none is alive, so at most one runs.
                if ((_autoDockEnabled || _autoScanEnabled) && (_thread == null || !_thread.IsAlive))
                {
                    _thread = new Thread(Run) { IsBackground = true, Name = "AutoDock" };
                    _thread.Start();
                }
                else if (!_autoDockEnabled && !_autoScanEnabled)
                {
                    // Waking the thread lets it recheck the flags and leave without waiting out
                    // the interval.
                    _wakeEvent.Set();
                }
            }
        }

        private void Run()
        {
            _tracer.WriteDebugLog("Auto dock thread started");
            while (_autoDockEnabled || _autoScanEnabled)
            {
                try
                {
                    ScanAndDock();
                }
                catch (Exception exception)
                {
                    _tracer.WriteErrorLog("Auto dock failed: " + exception);
                }

                // AutoScanInterval is read at each wait, so a change applies from the next wait.
                _wakeEvent.WaitOne(AutoScanInterval);
            }

            _tracer.WriteDebugLog("Auto dock thread ended");
            lock (_threadLocker)
            {
                _thread = null;
            }

            // Between the loop's exit and clearing _thread, UpdateThread still sees a live thread
            // and starts none.
            if (_autoDockEnabled || _autoScanEnabled)
            {
                UpdateThread(); // a flag was switched on again while this thread was leaving its loop
            }
        }

        private void ScanAndDock()
        {
            // Both calls make a fresh scan. Result blocks this thread until it ends, and a failure
            // surfaces as an AggregateException logged by Run.
            var docks = (_autoScanEnabled ? _dockingManager.DiscoverDocksAsync() : _dockingManager.GetDockStatus()).Result;
            // Never docks while any dock is docked. With auto-dock off, this only scans.
            if (!_autoDockEnabled || docks.Any(d => d.IsDocked))
            {
                return;
            }

            // The first dock in scan order whose profile allows auto-dock; the profile file is
            // read once a dock.
            var dock = docks.FirstOrDefault(d => _dockingManager.GetDockProfile(d)?.IsEnabledAutoDock == true);
            if (dock == null)
            {
                return;
            }

            IsDocking = true;
            try
            {
                _tracer.WriteInfoLog("Auto docking " + dock);
                var result = _dockingManager.DockAllAsync(dock).Result;
                _tracer.WriteInfoLog(string.Format("Auto docking {0}: {1}", dock, result.Result));
            }
            finally
            {
                // Cleared even when docking throws.
                IsDocking = false;
            }
        }

        #endregion
    }

    #endregion
}
