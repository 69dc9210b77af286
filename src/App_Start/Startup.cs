/*
 * Wires the OWIN pipeline: a per-request database context, then user and role managers built from
 * it, cookie sign-in that sends anonymous users to /Account/Login, and SignalR.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Owin;
using ProyectoCalidad.WebUI.Models;

[assembly: OwinStartup(typeof(ProyectoCalidad.WebUI.Startup))]
namespace ProyectoCalidad.WebUI
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            // Must stay registered before the two managers, because their Create methods read this
            // context from the OWIN context.
            app.CreatePerOwinContext(ApplicationDbContext.Create);
            app.CreatePerOwinContext<ApplicationUserManager>(ApplicationUserManager.Create);
            app.CreatePerOwinContext<ApplicationRoleManager>(ApplicationRoleManager.Create);
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = "ApplicationCookie",
                LoginPath = new PathString("/Account/Login")
            });
            app.MapSignalR();
        }
    }
}
