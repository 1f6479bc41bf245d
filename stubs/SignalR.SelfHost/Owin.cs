// Stand-in for the OWIN pieces that start the SignalR host (Owin, Microsoft.Owin.Hosting,
// Microsoft.Owin.Cors are not served): WebApp.Start finds the Startup class, whose Configuration
// turns CORS on and maps the hubs, then listens on the address given.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.Owin.Cors;

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            ((SignalRServer)app).AllowAnyOrigin = options.AllowAnyOrigin;
            return app;
        }
    }

    public static class OwinExtensions
    {
        /// <summary>Serves every hub of the loaded assemblies at /signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            ((SignalRServer)app).MapHubs();
            return app;
        }
    }
}

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static CorsOptions AllowAll
        {
            get { return new CorsOptions { AllowAnyOrigin = true }; }
        }

        internal bool AllowAnyOrigin { get; set; }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Runs Configuration(IAppBuilder) of the caller's class named Startup and starts listening
        /// on the url; disposing the result stops the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable Start(string url)
        {
            Type startup = Assembly.GetCallingAssembly().GetTypes()
                .First(t => t.Name == "Startup" && t.GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) }) != null);
            var server = new SignalRServer(url);
            startup.GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) }).Invoke(Activator.CreateInstance(startup), new object[] { server });
            server.Start();
            return server;
        }
    }
}
