using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Cors;
using Owin;

namespace Certificado.SelfHostedToken
{
    public class Startup
    {

        public void Configuration(IAppBuilder app)
        {
            // Turn cross domain on 
            app.UseCors(CorsOptions.AllowAll);

            // Map SignalR hubs 
            app.MapSignalR();


        }
    }
}
