/*
 * Configures MVC at application start. Every action requires an authenticated user unless it
 * allows anonymous access, and only Razor views are searched. Two routes map incoming requests,
 * and controllers are created through the Ninject factory.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using ProyectoCalidad.WebUI.Infrastructure;

namespace ProyectoCalidad.WebUI
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // Global filter: anonymous requests to actions without AllowAnonymous are refused, and
            // the cookie middleware turns that into a redirect to its LoginPath.
            GlobalFilters.Filters.Add(new AuthorizeAttribute());
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new RazorViewEngine());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // fastcgi-mono-server4 hands the site root "/" over as "/index.html".
            RouteTable.Routes.MapRoute("Inicio", "{pagina}", new { controller = "Home", action = "Index" }, new { pagina = @"index\.html" });
            // Routes are tried in order, so "/index.html" matches the constrained Inicio route
            // before it reaches this general pattern.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            ControllerBuilder.Current.SetControllerFactory(new NinjectControllerFactory());
        }
    }
}
