/*
 * Hosts the docking logic either as a Windows service or, with /D or /DEBUG, as a console process
 * attached to the parent's console. Main starts the log cleaner first, then either hands a service
 * instance to the service control manager or blocks in RunAsConsole. Both paths build the same
 * shared static state: a trace listener, an AutoDockManager configured from GlobalParameters, a
 * registry entry and a RoutingManager that is started only when routing is enabled. Shutdown
 * clears the auto-dock and auto-scan flags before disposing the routing manager, and in console
 * mode the process-exit handler releases the wait event that keeps the process alive.
 */
using DockingService.AutoDockManager;
using DockingService.Properties;
using DockingService.RoutingManager;
using DockingService.Utils;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace DockingService
{
	public class DockingWindowsService : ServiceBase
	{
		private const string ConstServiceName = "DockingService";
		/// <summary>
		/// Win32 value that makes AttachConsole use the console of the parent process, so debug
		/// output can appear in the shell that launched it.
		/// </summary>
		private const int ATTACH_PARENT_PROCESS = -1;
		public static CommonTraceListener _listener { get; set; }
		/// <summary>
		/// Blocks the console-mode thread until OnProcessExit sets it; it stays null until
		/// RunAsConsole has created the managers.
		/// </summary>
		private static AutoResetEvent _appWaitEvent;
		private static Tracer _tracer;
		private static AutoDockManager.AutoDockManager _autoDockManager;
		private static RoutingManager.RoutingManager _routingManager;

		public DockingWindowsService()
		{
			ServiceName = ConstServiceName;
		}

		// The main entry point for the process
		public static void Main(string[] args)
		{
			_tracer = new Tracer("DOCKING_SERVICE");
			// Only a first argument of /D or /DEBUG, in any letter case, switches to console mode;
			// any other arguments are ignored.
			var mustRunAsService = true;
			if (args.Length > 0)
			{
				if (args[0].Equals("/D", StringComparison.OrdinalIgnoreCase) ||
					args[0].Equals("/DEBUG", StringComparison.OrdinalIgnoreCase))
				{
					mustRunAsService = false;
				}
			}

			try
			{
				// init LogsCleaner
				LogsCleaner.TracerInstance = _tracer;
				// LogsCleaner reads these before Start builds its timer from them: Interval is in
				// minutes and MaxLogsSize in megabytes, and a zero or negative Interval makes the
				// timer's interval setter throw, which ends Main here.
				LogsCleaner.Interval = Properties.Settings.Default.LogsCleanerIntervalMinutes;
				LogsCleaner.MaxLogsSize = Properties.Settings.Default.LogsCleanerMaxSizeMB;
				LogsCleaner.Start();
			}
			catch (Exception)
			{
			    throw;
			}
			
			
			if (mustRunAsService)
			{
				// Service Main (Production)
				Run(new DockingWindowsService());
			}
			else
			{
				// console application Main (Debug) 
				RunAsConsole();
			}
		}

		[DllImport("kernel32.dll")]
		static extern bool AttachConsole(Int32 dwProcessId);

		/// <summary>
		/// Console application Main (Debug) 
		/// </summary>
		private static void RunAsConsole()
		{
			try
			{
				// The return value is ignored, so the process runs whether or not a parent console
				// could be attached.
				AttachConsole(ATTACH_PARENT_PROCESS);
				// Hook the ProcessExit Event to start an orderly shutdown
				AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

				_listener = new CommonTraceListener();
				Trace.AutoFlush = true;
				Trace.Listeners.Add(_listener);

				_autoDockManager =
					new AutoDockManager.AutoDockManager
					{
						AutoScanInterval = GlobalParameters.AutoScanInterval,
						AutoDockEnabled = GlobalParameters.AutoDockEnabled,
						AutoScanEnabled = GlobalParameters.AutoScanEnabled,
						MaxStorageBufferSize = GlobalParameters.MaxStorageBufferSize,
						MaxStorageVidPidUpdateEnabled = GlobalParameters.IsMaxStorageVidPidUpdateEnabled
					};
				// Same sequence as in TimeSafeStart; a change to one startup path usually needs
				// the same change in the other.
				_autoDockManager.ResetIsDocking();
				_autoDockManager.ResetIsUnDocking();
				AddMsApiDockingProviderEntry();
				_routingManager = new RoutingManager.RoutingManager(GlobalParameters.BadRoutingMetricValue,
					GlobalParameters.IsCheckRoutingTableEnabled, GlobalParameters.IsDisconnect11acEnabled);
				if (GlobalParameters.IsRoutingServiceEnabled)
				{
					_routingManager.Start();
				}
				// Created last, so a ProcessExit that arrives before this point finds it null,
				// which OnProcessExit checks for.
				_appWaitEvent = new AutoResetEvent(false);
				// Wait for the Event
				_appWaitEvent.WaitOne();
			}
			catch (Exception exception)
			{
				ConsoleHandleError(exception);
			}
		}

		private static void OnProcessExit(object sender, EventArgs e)
		{
			try
			{
				//must set these flags to false or auto dock thread will not exit
				_autoDockManager.AutoDockEnabled = false;
				_autoDockManager.AutoScanEnabled = false;
				_routingManager.Dispose();
			}
			catch (Exception exception)
			{
				ConsoleHandleError(exception);
			}
			finally
			{
				if (_appWaitEvent != null)
				{
					_appWaitEvent.Set();
				}
			}
		}

		private static void ConsoleHandleError(Exception exception)
		{
			var message = string.Format("{0} {1}", exception.Message, exception.StackTrace);
			_tracer.WriteErrorLog(message);
		}

		private static void RestartService(object serviceName)
		{
			var brabeVikService = serviceName.ToString();

			// Pauses one second, letting TimeSafeStart's finally block release OnStart before the
			// stop request is sent.
			Thread.Sleep(1000);

			using (var sc = new ServiceController(brabeVikService))
			{
				sc.Stop();

				// Polls every 100 ms; after more than 2000 polls, about 200 seconds plus refresh
				// time, it gives up with a TimeoutException instead of starting the service again.
				var count = 0;
				// wait service will be stopped
				while (sc.Status != ServiceControllerStatus.Stopped)
				{
					Thread.Sleep(100);
					sc.Refresh();
					count++;
					if (count > 2000)
					{
						throw new System.TimeoutException(string.Format("Could not stop service: {0}", brabeVikService));
					}
				}

				// start the service again
				sc.Start();
			}
		}

		protected override void OnStart(string[] args)
		{
			// OnStart blocks until TimeSafeStart signals this event from its finally block, so the
			// start request is answered only after initialization has either succeeded or failed.
			var startEvent = new AutoResetEvent(false);

			ThreadPool.QueueUserWorkItem(TimeSafeStart, startEvent);
			startEvent.WaitOne();
			// Main has already started the cleaner, so it is restarted here only when a previous
			// OnStop has stopped it.
			if (!LogsCleaner.IsRunning)
			{
				LogsCleaner.Start();
			}
		}

		protected override void OnStop()
		{
			var startEvent = new AutoResetEvent(false);

			ThreadPool.QueueUserWorkItem(TimeSafeStop, startEvent);
			startEvent.WaitOne();
			// The cleaner is stopped only after TimeSafeStop has finished, including when it
			// failed.
			LogsCleaner.Stop();
		}

		private void TimeSafeStart(object state)
		{
			var startEvent = state as AutoResetEvent;
			try
			{
				_listener = new CommonTraceListener();
				Trace.AutoFlush = true;
				Trace.Listeners.Add(_listener);

				_autoDockManager =
					new AutoDockManager.AutoDockManager
					{
						AutoScanInterval = GlobalParameters.AutoScanInterval,
						AutoDockEnabled = GlobalParameters.AutoDockEnabled,
						AutoScanEnabled = GlobalParameters.AutoScanEnabled,
						MaxStorageBufferSize = GlobalParameters.MaxStorageBufferSize,
						MaxStorageVidPidUpdateEnabled = GlobalParameters.IsMaxStorageVidPidUpdateEnabled
					};
				_autoDockManager.ResetIsDocking();
				_autoDockManager.ResetIsUnDocking();
				AddMsApiDockingProviderEntry();
				_routingManager = new RoutingManager.RoutingManager(GlobalParameters.BadRoutingMetricValue, 
					GlobalParameters.IsCheckRoutingTableEnabled, GlobalParameters.IsDisconnect11acEnabled);
				if (GlobalParameters.IsRoutingServiceEnabled)
				{
					_routingManager.Start();
				}
			}
			catch (ConfigurationErrorsException exception)
			{
				// Only the inner exception's file name is used; if it is null or the file is
				// already gone, nothing is deleted but the restart still happens.
				var configFile = (exception.InnerException as ConfigurationErrorsException)?.Filename;
				if (configFile != null && File.Exists(configFile))
				{
					Trace.WriteLine("Try to delete " + configFile);
					// Clears the read-only attribute first because File.Delete fails on a
					// read-only file.
					File.SetAttributes(configFile, FileAttributes.Normal);
					File.Delete(configFile);
				}

				// restart service
				var restartThread = new Thread(RestartService);
				// A dedicated thread carries out the stop-and-start cycle, so this method can
				// return and set startEvent without waiting for it.
				restartThread.Start(ConstServiceName);
			}
			catch (Exception exception)
			{
				HandleError(exception);
			}
			finally
			{
				// The event is signalled even after an exception, otherwise OnStart would block
				// forever.
				if (startEvent != null)
				{
					startEvent.Set();
				}
			}
		}

		private void TimeSafeStop(object state)
		{
			var startEvent = state as AutoResetEvent;
			try
			{
				//must set these flags to false or auto dock thread will not exit
				_autoDockManager.AutoDockEnabled = false;
				_autoDockManager.AutoScanEnabled = false;
				// The routing manager is disposed even when routing was never started.
				_routingManager.Dispose();
			}
			catch (Exception exception)
			{
				HandleError(exception);
			}
			finally
			{
				if (startEvent != null)
				{
					startEvent.Set();
				}
			}
		}

		private void HandleError(Exception exception)
		{
			// Includes the inner exception and also writes to the Windows event log, unlike
			// ConsoleHandleError, which only uses the tracer.
			var message = string.Format("{0} {1} {2}", exception.Message, exception.StackTrace,
				exception.InnerException);
			_tracer.WriteErrorLog(message);
			// Write an entry to the event log.
			EventLog.WriteEntry(message, EventLogEntryType.Error);
		}

        private static void AddMsApiDockingProviderEntry()
        {
            try
            {
                // A failure to write this registry value is only logged as a warning, so startup
                // continues without it.
                Registry.SetValue(GlobalParameters.RegistryPathToMsDockingProvider, "Talvavan", GlobalParameters.PathToMsDockingProvider);
            }
            catch (Exception exception)
            {
                _tracer.WriteWarningLog("Cannot update MsApi provider location in the registry: " + exception);
            }
        }
    }
}
