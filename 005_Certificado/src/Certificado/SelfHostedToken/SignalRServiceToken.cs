/*
 * Hosts the OWIN web server that serves the SignalR hubs on a fixed local port. OnStart starts it,
 * and OnStop disposes it, which stops listening.
 */
using System;

using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin.Hosting;
using Owin;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Cors;

namespace Certificado.SelfHostedToken
{
    public class SignalRServiceToken : IDisposable
    {
        private IDisposable webApp;

        public void OnStart(string[] args)
        {
            // Start OWIN host 
            webApp = WebApp.Start("http://localhost:8090");

        }



        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only records disposal; the host is released by OnStop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        public void OnStop()
        {
            // Skips disposal when OnStart never ran.
            if (webApp != null)
                webApp.Dispose();
        }
    }
}
