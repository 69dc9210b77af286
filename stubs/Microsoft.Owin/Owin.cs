// Stand-in for Owin, Microsoft.AspNet.Identity.Owin and Microsoft.Owin.Security.Cookies: what an app Startup and the controllers call.
using System;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security.Cookies;

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class, IDisposable
        {
            var options = new IdentityFactoryOptions<T>();
            // Unlike the real package, whose middleware builds the object on every request, this
            // only records the factory; the object is built on its first Get within a request.
            OwinApp.Fabricas[OwinContextExtensions.Clave<T>()] = context => createCallback(options, context);
            return app;
        }
    }

    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            OwinApp.Cookies = options;
            return app;
        }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
    }

    public static class OwinContextExtensions
    {
        internal static string Clave<T>()
        {
            return "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName;
        }

        public static T Get<T>(this IOwinContext context)
        {
            return context.Get<T>(Clave<T>());
        }

        public static TManager GetUserManager<TManager>(this IOwinContext context)
        {
            return context.Get<TManager>();
        }
    }
}
