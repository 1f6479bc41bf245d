/*
 * Starts each child ServiceInstaller's service after the install transaction commits, if
 * StartOnInstall is set (it defaults to true). On uninstall it first stops those services and
 * waits for them before the base class removes them. Both passes look only at the direct children
 * in Installers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;

namespace Dalvatro.SYSADEX.Services
{
    /// <summary>
    /// With RunInstaller(false) the installer tool does not run this class by itself, so a derived
    /// class or a parent installer has to include it.
    /// </summary>
    [RunInstaller(false)]
    public class DefaultProjectInstaller : Installer
    {
        private bool ibStartOnInstall = true;

        public DefaultProjectInstaller()
        {
        }

        public bool StartOnInstall
        {
            get { return ibStartOnInstall; }
            set { ibStartOnInstall = value; }
        }

        public override void Commit(IDictionary savedState)
        {
            // The base commit runs first so the child installers have finished registering their
            // services before any Start is attempted.
            base.Commit(savedState);

            if (ibStartOnInstall)
            {
                foreach (Installer installer in Installers)
                {
                    if (installer is ServiceInstaller)
                    {
                        String serviceName = ((ServiceInstaller) installer).ServiceName;
                        using (ServiceController controller = new ServiceController(serviceName))
                            controller.Start();
                    }
                }
            }
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            int i = 0;
            List<ServiceController> oControls = new List<ServiceController>();
            bool bStopped=false;

            // Stop is requested for every service before any waiting, so they shut down in
            // parallel rather than one after another.
            foreach (Installer installer in Installers)
            {
                if (installer is ServiceInstaller)
                {
                    String serviceName = ((ServiceInstaller)installer).ServiceName;
                    ServiceController controller = new ServiceController(serviceName);
                    if (controller.Status != ServiceControllerStatus.Stopped)
                        controller.Stop();
                    oControls.Add(controller);
                }
            }

            // The loop polls every 400 ms. Because i is incremented before the check `i <= 20`, it
            // runs at most 21 times (about 8.4 s). base.Uninstall then runs whether or not every
            // service reached Stopped.
            do
            {
                bStopped = true;
                i++;
                Thread.Sleep(400);
                foreach (ServiceController controller in oControls)
                {
                    controller.Refresh();
                    if (controller.Status != ServiceControllerStatus.Stopped)
                        bStopped = false;
                }
            } while (i <= 20 && !bStopped);
            oControls.ForEach(c => c.Dispose());

            base.Uninstall(savedState);
        }
    }
}
