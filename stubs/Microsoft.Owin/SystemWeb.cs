// Stand-in for Microsoft.Owin.Host.SystemWeb: the module that runs the OWIN Startup, the cookie sign-in and HttpContext.GetOwinContext().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Web.Security;
using Microsoft.Owin;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    internal static class OwinApp
    {
        public const string ClaveContexto = "owin.Context";
        public static readonly Dictionary<string, Func<IOwinContext, object>> Fabricas = new Dictionary<string, Func<IOwinContext, object>>();
        public static CookieAuthenticationOptions Cookies;

        public static string NombreCookie { get { return ".AspNet." + Cookies.AuthenticationType; } }
    }

    internal class AppBuilder : IAppBuilder
    {
    }

    internal class AuthenticationManager : IAuthenticationManager
    {
        private readonly HttpContextBase http;

        public AuthenticationManager(HttpContextBase http)
        {
            this.http = http;
        }

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            if (OwinApp.Cookies == null) throw new InvalidOperationException("Falta app.UseCookieAuthentication en Startup.");
            var identity = identities.FirstOrDefault(i => i.AuthenticationType == OwinApp.Cookies.AuthenticationType);
            if (identity == null) return;
            var datos = string.Join("&", identity.Claims.Select(c => Uri.EscapeDataString(c.Type) + "=" + Uri.EscapeDataString(c.Value)));
            var ahora = DateTime.Now;
            // The cookie holds a FormsAuthentication ticket with only each claim's type and value
            // and a fixed 14-day life, unlike the real cookie middleware, which protects the whole
            // serialized identity and renews it with sliding expiration.
            var ticket = new FormsAuthenticationTicket(1, identity.Name ?? "", ahora, ahora.AddDays(14), properties.IsPersistent, datos, "/");
            var cookie = new HttpCookie(OwinApp.NombreCookie, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true, Path = "/" };
            if (properties.IsPersistent) cookie.Expires = ticket.Expiration;
            http.Response.Cookies.Add(cookie);
        }

        public void SignOut(params string[] authenticationTypes)
        {
            if (OwinApp.Cookies == null) return;
            if (authenticationTypes.Length > 0 && !authenticationTypes.Contains(OwinApp.Cookies.AuthenticationType)) return;
            http.Response.Cookies.Add(new HttpCookie(OwinApp.NombreCookie, "") { Expires = DateTime.Now.AddYears(-1), HttpOnly = true, Path = "/" });
        }

        public static ClaimsPrincipal LeerCookie(HttpRequest request)
        {
            var cookie = request.Cookies[OwinApp.NombreCookie];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value)) return null;
            FormsAuthenticationTicket ticket;
            try { ticket = FormsAuthentication.Decrypt(cookie.Value); }
            catch (Exception) { return null; }
            if (ticket == null || ticket.Expired) return null;
            var claims = ticket.UserData.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(par => par.Split('='))
                .Select(par => new Claim(Uri.UnescapeDataString(par[0]), Uri.UnescapeDataString(par[1])));
            // The claims come back with ClaimTypes.Name and ClaimTypes.Role as the name and role
            // types, whatever types the signed-in identity used.
            return new ClaimsPrincipal(new ClaimsIdentity(claims, OwinApp.Cookies.AuthenticationType, ClaimTypes.Name, ClaimTypes.Role));
        }
    }

    public class OwinHttpModule : IHttpModule
    {
        private static readonly object cerrojo = new object();
        private static bool iniciado;

        public void Init(HttpApplication context)
        {
            lock (cerrojo)
            {
                if (!iniciado) EjecutarStartup();
                iniciado = true;
            }
            context.AuthenticateRequest += (s, e) => Autenticar(context.Context);
            context.EndRequest += (s, e) => Terminar(context.Context);
        }

        private static void EjecutarStartup()
        {
            // Only the assembly-level OwinStartup attribute is looked for; the real host also
            // falls back to a class named Startup.
            var atributo = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .SelectMany(a => a.GetCustomAttributes(typeof(OwinStartupAttribute), false))
                .Cast<OwinStartupAttribute>().FirstOrDefault();
            if (atributo == null) throw new EntryPointNotFoundException("Ningún ensamblado declara [assembly: OwinStartup(typeof(...))].");
            var metodo = atributo.StartupType.GetMethod("Configuration", new[] { typeof(IAppBuilder) });
            metodo.Invoke(metodo.IsStatic ? null : Activator.CreateInstance(atributo.StartupType), new object[] { new AppBuilder() });
        }

        private static void Autenticar(HttpContext http)
        {
            if (OwinApp.Cookies == null) return;
            var usuario = AuthenticationManager.LeerCookie(http.Request);
            if (usuario == null) return;
            http.User = usuario;
            Thread.CurrentPrincipal = usuario;
        }

        private static void Terminar(HttpContext http)
        {
            var opciones = OwinApp.Cookies;
            if (http.Response.StatusCode == 401 && opciones != null && opciones.LoginPath.HasValue)
            {
                var url = http.Request.ApplicationPath.TrimEnd('/') + opciones.LoginPath.Value
                    + "?ReturnUrl=" + Uri.EscapeDataString(http.Request.RawUrl);
                http.Response.ClearContent();
                http.Response.Redirect(url, false);
            }
            var owin = http.Items[OwinApp.ClaveContexto] as OwinContext;
            if (owin != null) owin.Liberar();
        }

        public void Dispose() { }
    }
}

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            var owin = context.Items[OwinApp.ClaveContexto] as IOwinContext;
            if (owin == null)
            {
                owin = new OwinContext(context);
                context.Items[OwinApp.ClaveContexto] = owin;
            }
            return owin;
        }
    }
}
