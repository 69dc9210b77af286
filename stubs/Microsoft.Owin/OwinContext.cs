// Stand-in for Microsoft.Owin and Microsoft.Owin.Security: the per-request context, PathString, OwinStartup and the authentication contracts.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Web;
using Microsoft.Owin.Host.SystemWeb;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
    }

    internal class OwinContext : IOwinContext
    {
        private readonly Dictionary<string, object> valores = new Dictionary<string, object>();
        private readonly List<IDisposable> creados = new List<IDisposable>();

        public OwinContext(HttpContextBase http)
        {
            Authentication = new AuthenticationManager(http);
        }

        public IAuthenticationManager Authentication { get; private set; }

        public T Get<T>(string key)
        {
            object valor;
            if (!valores.TryGetValue(key, out valor))
            {
                Func<IOwinContext, object> fabrica;
                // A key with no value yet is filled from the registered factory, which the real
                // context never does; with no factory it returns default(T).
                if (!OwinApp.Fabricas.TryGetValue(key, out fabrica)) return default(T);
                valor = fabrica(this);
                valores[key] = valor;
                creados.Add(valor as IDisposable);
            }
            return (T)valor;
        }

        public void Liberar()
        {
            for (int i = creados.Count - 1; i >= 0; i--)
                if (creados[i] != null) creados[i].Dispose();
            creados.Clear();
        }
    }

    public struct PathString
    {
        /// <summary>
        /// Any string is kept, unlike Microsoft.Owin, which throws when the value does not start
        /// with a slash.
        /// </summary>
        public PathString(string value) : this()
        {
            Value = value;
        }

        public string Value { get; private set; }
        public bool HasValue { get { return !string.IsNullOrEmpty(Value); } }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }
}

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
    }

    public class AuthenticationProperties
    {
        public bool IsPersistent { get; set; }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    public class CookieAuthenticationOptions
    {
        public CookieAuthenticationOptions()
        {
            AuthenticationType = "Cookies";
        }

        public string AuthenticationType { get; set; }
        public PathString LoginPath { get; set; }
    }
}
