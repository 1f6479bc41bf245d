/*
 * Base class for Windows services. Its sealed ServiceBase overrides call virtual hooks inside
 * try/catch and send any exception to HandleException, which logs it, so a failing hook does not
 * propagate to the service host. OnStart creates the settings and derives the assembly path and
 * config file, sets up a log4net repository named after the service from that config, runs
 * OnConfigure and OnStartService, and optionally creates a timer whose ticks call OnElapsed. Stop
 * and shutdown run their hook and then FinalizeService. FinalizeService disposes the timer, calls
 * OnFinalizeService, and shuts the repository down. The paused flag and the timer are shared
 * between the lifecycle callbacks and the timer's thread.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Timers;
using Dalvatro.SYSADEX.Common;
using log4net;
using log4net.Config;
using log4net.Repository;

namespace Dalvatro.SYSADEX.Services
{
    public class WindowsServiceBase : ServiceBase, IServiceContext, IContext
    {
        private Timer ioTimer;
        private bool ibPaused;
        private ILoggerRepository ioRepository;
        private ServiceSettings ioSettings;

        public WindowsServiceBase()
        {
        }

        /// <summary>
        /// This is null until the first OnStart, and each start replaces it with a fresh object
        /// from CreateSettings.
        /// </summary>
        public ServiceSettings Settings
        {
            get { return ioSettings; }
        }

        [System.ComponentModel.Browsable(false)]
        public ILog Logger
        {
            get { return Common.Logger.Log(ServiceName, this); }
        }

        protected ILoggerRepository Repository
        {
            get { return ioRepository; }
            set { ioRepository = value; }
        }

        /// <summary>
        /// Setting true creates the timer without starting it and reads TimerInterval only at
        /// creation, so later interval changes do not affect an existing timer. Setting false
        /// disposes it.
        /// </summary>
        protected bool TimerEnabled
        {
            get { return ioTimer != null; }
            set
            {
                if (value)
                {
                    if (ioTimer == null)
                    {
                        ioTimer = new Timer(Settings.TimerInterval);
                        ioTimer.Elapsed += ioTimer_Elapsed;
                    }
                }
                else if (ioTimer != null)
                {
                    ioTimer.Dispose();
                    ioTimer = null;
                }
            }
        }

        protected virtual void HandleException (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        /// <summary>
        /// GetRepository throws LogException when no repository has this name, in which case a new
        /// one is created. An existing repository is reset so it is reconfigured from scratch.
        /// </summary>
        protected virtual void ConfigureRepository()
        {
            try
            {
                ioRepository = LogManager.GetRepository(ServiceName);
                ioRepository.ResetConfiguration();
            }
            catch (log4net.Core.LogException)
            {
                ioRepository = LogManager.CreateRepository(ServiceName);
            }
        }
        
        /// <summary>
        /// This reads Settings.AssemblyConfigFile, so ConfigureService must set that value before
        /// calling it.
        /// </summary>
        protected virtual void ConfigureLogger()
        {
            XmlConfigurator.Configure(Repository, new FileInfo(Settings.AssemblyConfigFile));
        }

        protected void StartTimer()
        {
            if (ioTimer != null)
                ioTimer.Start();
        }

        protected void StopTimer()
        {
            if (ioTimer != null)
                ioTimer.Stop();
        }

        protected virtual void OnConfigure()
        {
        }

        protected virtual void OnStartService(string[] asArgs)
        {
        }

        protected virtual void OnPauseService()
        {
        }

        protected virtual void OnContinueService()
        {
        }

        protected virtual void OnStopService()
        {
        }

        protected virtual void OnShutdownService()
        {
        }

        protected virtual void OnElapsed()
        {
        }

        protected virtual void OnFinalizeService()
        {
        }

        /// <summary>
        /// TimerEnabled is set after OnStartService so the hook can still change UseTimer or
        /// TimerInterval. If anything throws, the error is only logged, the service still counts as
        /// started, and a timer created before the failure is started anyway.
        /// </summary>
        protected sealed override void OnStart(string[] args)
        {
            try
            {
                ConfigureService();
                Logger.Debug("[OnStart] AssemblyPath: " + Settings.AssemblyPath + ", AssemblyConfigFile: " + Settings.AssemblyConfigFile);
                OnStartService(args);
                TimerEnabled = Settings.UseTimer;
                Logger.Debug(Settings.Items.ToString("\r\n"));
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            ibPaused = false;
            StartTimer();
        }

        protected sealed override void OnPause()
        {
            // The flag is set before stopping the timer, so a tick already running in
            // ioTimer_Elapsed sees it and does not restart the timer.
            ibPaused = true;
            StopTimer();

            try
            {
                OnPauseService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected sealed override void OnContinue()
        {
            try
            {
                OnContinueService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            // The timer restarts only after OnContinueService has run, and even if it threw.
            ibPaused = false;
            StartTimer();
        }

        protected sealed override void OnStop()
        {
            try
            {
                OnStopService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            try
            {
                // FinalizeService runs in its own try even when OnStopService threw, so the timer
                // and the log repository are always released.
                FinalizeService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected sealed override void OnShutdown()
        {
            try
            {
                OnShutdownService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            try
            {
                FinalizeService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Called on every start; override it to supply a derived ServiceSettings.
        /// </summary>
        protected virtual ServiceSettings CreateSettings()
        {
            return new ServiceSettings();
        }

        #region Private Methods

        private void FinalizeService()
        {
            // The timer is disposed first so no OnElapsed call starts during finalization.
            if (ioTimer != null)
            {
                ioTimer.Dispose();
                ioTimer = null;
            }

            try
            {
                OnFinalizeService();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            // The repository is shut down last so OnFinalizeService and HandleException can still
            // log. Nulling it makes the next ConfigureService build a new one.
            if (ioRepository != null)
            {
                ioRepository.Shutdown();
                ioRepository = null;
            }
        }

        private void ConfigureService()
        {
            ioSettings = CreateSettings();

            // CodeBase is a file URI; LocalPath turns it into a file path. For an assembly at
            // C:\Svc\My.exe this gives AssemblyPath C:\Svc and AssemblyConfigFile
            // C:\Svc\My.exe.config.
            Uri loUri = new Uri(this.GetType().Assembly.CodeBase);

            Settings.AssemblyPath = Path.GetDirectoryName(loUri.LocalPath);
            Settings.AssemblyConfigFile = Path.GetFullPath(loUri.LocalPath) + ".config";

            // A repository assigned through the Repository property before start is kept, and the
            // default log4net setup is skipped.
            if (ioRepository == null)
            {
                ConfigureRepository();
                ConfigureLogger();
            }

            OnConfigure();
        }

        #endregion

        #region Event Handling Methods

        /// <summary>
        /// Stops the timer while OnElapsed runs, so runs never overlap; the next interval counts
        /// from the end of the run. A pause during the run leaves the timer stopped.
        /// </summary>
        private void ioTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopTimer();

            try
            {
                OnElapsed();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            if (!ibPaused)
                StartTimer();
        }

        #endregion

        #region Interface ServiceContext Implementation

        /// <summary>
        /// Explicit interface members expose the typed settings and the service itself to code that
        /// only knows IContext or IServiceContext.
        /// </summary>
        AbstractSettings IContext.Settings
        {
            get { return Settings; }
        }

        System.ServiceProcess.ServiceBase IServiceContext.Service
        {
            get { return this; }
        }

        #endregion
    }
}
