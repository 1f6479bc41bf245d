/*
 * Starts and stops Windows services synchronously, and registers or deletes services through
 * Service Control Manager calls in advapi32. The name-based Start/Stop overloads all funnel into
 * the ServiceController versions. Those refresh the status, send the command only when needed,
 * poll until the target state is reached, and optionally sleep afterwards. InstallService creates
 * an auto-start service and starts it at once; UnInstallService deletes one. Every path that opens
 * a native handle closes it before returning.
 */
using System;
using System.Threading;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Properties;

namespace Dalvatro.SYSADEX.Services
{
    public static class ServiceUtils
    {
        #region Win32 api methods & constants

        /// <summary>
        /// Returns IntPtr.Zero when the manager cannot be opened with the requested access.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);

        [DllImport("Advapi32.dll")]
        private static extern IntPtr CreateService(IntPtr SC_HANDLE, string lpSvcName, string lpDisplayName,
            int dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName,
            string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

        [DllImport("advapi32.dll")]
        private static extern void CloseServiceHandle(IntPtr SCHANDLE);

        /// <summary>
        /// This native function shares its name with the managed StartService overloads below; the
        /// IntPtr first argument selects it. It returns nonzero on success.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern int StartService(IntPtr SVHANDLE, int dwNumServiceArgs, string lpServiceArgVectors);

        /// <summary>
        /// The third argument receives the access mask requested on the service; UnInstallService
        /// passes DELETE.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);

        [DllImport("advapi32.dll")]
        private static extern int DeleteService(IntPtr SVHANDLE);

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        #endregion

        #region Esperar Service

        public static void StartService(String asServiceName)
        {
            StartService(new ServiceController(asServiceName));
        }

        public static void StartService(String asServiceName, int aiWaitInterval)
        {
            StartService(new ServiceController(asServiceName), aiWaitInterval);
        }

        public static void StartService(ServiceController aoController)
        {
            StartService(aoController, 0);
        }

        /// <summary>
        /// A start is issued only from Stopped; any other status, including StartPending, skips
        /// straight to the optional wait. The loop throws on its 21st pass, after 20 polls of 400
        /// ms (about 8 s) without reaching Running.
        /// </summary>
        public static void StartService(ServiceController aoController, int aiWaitInterval)
        {
            int i = 0;

            aoController.Refresh();

            if (aoController.Status == ServiceControllerStatus.Stopped)
            {
                aoController.Start();
                do
                {
                    if (i >= 20)
                        throw new InvalidOperationException(String.Format(Messages.errCantStartService, aoController.ServiceName));

                    i++;
                    Thread.Sleep(400);
                    aoController.Refresh();
                } while (aoController.Status != ServiceControllerStatus.Running);
            }

            // This extra wait also applies when the service was already running and nothing was
            // started.
            if (aiWaitInterval > 0)
                Thread.Sleep(aiWaitInterval);
        }

        public static void StopService(String asServiceName)
        {
            StopService(new ServiceController(asServiceName));
        }

        public static void StopService(String asServiceName, int aiWaitInterval)
        {
            StopService(new ServiceController(asServiceName), aiWaitInterval);
        }

        public static void StopService(ServiceController aoController)
        {
            StopService(aoController, 0);
        }

        /// <summary>
        /// Every status other than Stopped, including StopPending, leads to a Stop request. The
        /// polling then has the same 20 × 400 ms limit as StartService.
        /// </summary>
        public static void StopService(ServiceController aoController, int aiWaitInterval)
        {
            int i = 0;

            aoController.Refresh();

            if (aoController.Status != ServiceControllerStatus.Stopped)
            {
                aoController.Stop();
                do
                {
                    if (i >= 20)
                        throw new InvalidOperationException(String.Format(Messages.errCantStopService, aoController.ServiceName));

                    i++;
                    Thread.Sleep(400);
                    aoController.Refresh();
                } while (aoController.Status != ServiceControllerStatus.Stopped);
            }

            if (aiWaitInterval > 0)
                Thread.Sleep(aiWaitInterval);
        }

        #endregion

        #region Installation Methods

        public static bool InstallService(String svcPath, String svcName)
        {
            return InstallService(svcPath, svcName, svcName);
        }

        public static bool InstallService(String svcPath, String svcName, String svcDispName)
        {

            #region Constants declaration.

            int SC_MANAGER_CREATE_SERVICE = 0x0002;
            int SERVICE_WIN32_OWN_PROCESS = 0x00000010;

            int SERVICE_ERROR_NORMAL = 0x00000001;

            int STANDARD_RIGHTS_REQUIRED = 0xF0000;
            int SERVICE_QUERY_CONFIG = 0x0001;
            int SERVICE_CHANGE_CONFIG = 0x0002;
            int SERVICE_QUERY_STATUS = 0x0004;
            int SERVICE_ENUMERATE_DEPENDENTS = 0x0008;
            int SERVICE_START = 0x0010;
            int SERVICE_STOP = 0x0020;
            int SERVICE_PAUSE_CONTINUE = 0x0040;
            int SERVICE_INTERROGATE = 0x0080;
            int SERVICE_USER_DEFINED_CONTROL = 0x0100;

            // ORing 0xF0000 with the nine rights 0x001 to 0x100 gives 0xF01FF.
            int SERVICE_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG |
                    SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START | SERVICE_STOP |
                    SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL);

            int SERVICE_AUTO_START = 0x00000002;

            #endregion

            try
            {
                // get a handle to the SC Manager database.
                IntPtr hSCM = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);
                if (hSCM != IntPtr.Zero)
                {
                    // create the service
                    IntPtr hSvc = CreateService(hSCM, svcName, svcDispName, SERVICE_ALL_ACCESS,
                        SERVICE_WIN32_OWN_PROCESS, SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, svcPath,
                        null, 0, null, null, null);
                    if (hSvc == IntPtr.Zero)
                    {
                        CloseServiceHandle(hSCM);
                        return false;
                    }


                    // start the service 
                    int i = StartService(hSvc, 0, null);
                    CloseServiceHandle(hSvc);
                    if (i == 0)
                    {
                        CloseServiceHandle(hSCM);
                        return false;
                    }

                    CloseServiceHandle(hSCM);
                    return true;
                }

                // False here means the manager could not be opened for creating services.
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static bool UnInstallService(String svcName)
        {

            #region Constants declaration.

            int GENERIC_WRITE = 0x40000000;
            int DELETE = 0x10000;

            #endregion

            // Write access is requested on the manager, and DELETE on the service handle.
            IntPtr hSCM = OpenSCManager(null, null, GENERIC_WRITE);
            if (hSCM != IntPtr.Zero)
            {
                IntPtr hSvc = OpenService(hSCM, svcName, DELETE);
                if (hSvc != IntPtr.Zero)
                {
                    int i = DeleteService(hSvc);
                    // The service is deleted once its last handle is closed.
                    CloseServiceHandle(hSvc);
                    // DeleteService returns nonzero on success. False is also returned when the
                    // service cannot be opened, for example because no service has that name.
                    if (i != 0)
                    {
                        CloseServiceHandle(hSCM);
                        return true;
                    }
                    CloseServiceHandle(hSCM);
                    return false;
                }
                CloseServiceHandle(hSCM);
                return false;
            }

            return false;
        }

        #endregion
    }
}
