// Stand-in for Microsoft.AspNet.SignalR.SystemWeb: the /signalr endpoint (negotiate, long polling, send, abort) that the
// JavaScript client jquery.signalR 2.4 speaks to, and app.MapSignalR() that maps it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Owin
{
    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            // A System.Web route, placed ahead of all others, serves the endpoint and the app
            // builder is returned untouched; the library adds OWIN middleware instead.
            RouteTable.Routes.Insert(0, new Route("signalr/{operacion}", new Microsoft.AspNet.SignalR.PuntoSignalR()));
            return app;
        }
    }
}

namespace Microsoft.AspNet.SignalR
{
    static class Conexiones
    {
        static readonly object cerrojo = new object();
        static readonly Dictionary<string, List<object>> pendientes = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, HashSet<string>> grupos = new Dictionary<string, HashSet<string>>();

        public static void Abrir(string id) { lock (cerrojo) pendientes[id] = new List<object>(); }

        public static bool Cerrar(string id)
        {
            lock (cerrojo)
            {
                foreach (var g in grupos.Values) g.Remove(id);
                var habia = pendientes.Remove(id);
                Monitor.PulseAll(cerrojo);
                return habia;
            }
        }

        public static IEnumerable<string> Todas() { lock (cerrojo) return pendientes.Keys.ToList(); }

        public static IEnumerable<string> DelGrupo(string grupo)
        {
            lock (cerrojo) return grupos.ContainsKey(grupo) ? grupos[grupo].ToList() : new List<string>();
        }

        public static void AgregarAGrupo(string id, string grupo)
        {
            lock (cerrojo)
            {
                if (!grupos.ContainsKey(grupo)) grupos[grupo] = new HashSet<string>();
                grupos[grupo].Add(id);
            }
        }

        public static void Encolar(string id, object mensaje)
        {
            lock (cerrojo)
            {
                if (!pendientes.ContainsKey(id)) return;
                pendientes[id].Add(mensaje);
                Monitor.PulseAll(cerrojo);
            }
        }

        // Waits up to the given time for messages of the connection and takes them all.
        public static List<object> Tomar(string id, TimeSpan espera)
        {
            var limite = DateTime.UtcNow + espera;
            lock (cerrojo)
            {
                while (pendientes.ContainsKey(id) && pendientes[id].Count == 0 && DateTime.UtcNow < limite)
                    Monitor.Wait(cerrojo, limite - DateTime.UtcNow);
                if (!pendientes.ContainsKey(id)) return null;
                var mensajes = pendientes[id];
                pendientes[id] = new List<object>();
                return mensajes;
            }
        }
    }

    public class PuntoSignalR : IRouteHandler, IHttpHandler
    {
        static Type[] hubs;
        static long cursor;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) { return this; }
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext http)
        {
            var peticion = http.Request;
            var id = peticion["connectionToken"];
            object respuesta;
            switch ((string)http.Request.RequestContext.RouteData.Values["operacion"])
            {
                case "negotiate":
                    // Token and connection id are the same bare GUID; the library hands out a
                    // protected token. Keep-alive and WebSockets are not offered.
                    id = Guid.NewGuid().ToString();
                    Conexiones.Abrir(id);
                    respuesta = new
                    {
                        Url = peticion.ApplicationPath.TrimEnd('/') + "/signalr", ConnectionToken = id, ConnectionId = id,
                        KeepAliveTimeout = (object)null, DisconnectTimeout = 30.0, ConnectionTimeout = 110.0, TryWebSockets = false,
                        ProtocolVersion = "2.1", TransportConnectTimeout = 5.0, LongPollDelay = 0.0
                    };
                    break;
                case "connect":
                    respuesta = new { C = Interlocked.Increment(ref cursor).ToString(), S = 1, M = new object[0] };
                    break;
                case "start":
                    respuesta = new { Response = "started" };
                    break;
                case "ping":
                    respuesta = new { Response = "pong" };
                    break;
                case "poll":
                case "reconnect":
                    // A poll is held for up to 20 seconds, though negotiate advertises a
                    // ConnectionTimeout of 110.
                    var mensajes = Conexiones.Tomar(id, TimeSpan.FromSeconds(20));
                    respuesta = mensajes == null ? (object)new { D = 1 } : new { C = Interlocked.Increment(ref cursor).ToString(), M = mensajes };
                    break;
                case "send":
                    var cuerpo = HttpUtility.ParseQueryString(new System.IO.StreamReader(peticion.InputStream).ReadToEnd());
                    respuesta = Invocar(JObject.Parse(cuerpo["data"]), id);
                    break;
                case "abort":
                    // Connections leave Conexiones only through abort, with no disconnect timeout,
                    // and OnDisconnected runs on the first hub type found only; the library times
                    // out silent connections and calls OnDisconnected on each hub.
                    if (Conexiones.Cerrar(id))
                        Ejecutar(BuscarHub(null), id, hub => hub.OnDisconnected(true));
                    respuesta = new { };
                    break;
                default:
                    http.Response.StatusCode = 404;
                    return;
            }
            http.Response.ContentType = "application/json; charset=utf-8";
            http.Response.Write(JsonConvert.SerializeObject(respuesta));
        }

        static Type BuscarHub(string nombre)
        {
            if (hubs == null)
                hubs = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                    .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Hub).Assembly.GetName().Name))
                    .SelectMany(a => a.GetTypes())
                    .Where(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
            return hubs.First(t => nombre == null || string.Equals(t.Name, nombre, StringComparison.OrdinalIgnoreCase));
        }

        static object Ejecutar(Type tipo, string id, Func<Hub, object> llamada)
        {
            var clientes = new Clientes(tipo.Name, id);
            var hub = (Hub)Activator.CreateInstance(tipo);
            hub.Context = new HubCallerContext(id, HttpContext.Current.User);
            hub.Clients = clientes;
            hub.Groups = clientes;
            var resultado = llamada(hub);
            var tarea = resultado as Task;
            if (tarea == null) return resultado;
            tarea.Wait();
            var propiedad = tarea.GetType().GetProperty("Result");
            return propiedad == null || propiedad.PropertyType.Name == "VoidTaskResult" ? null : propiedad.GetValue(tarea);
        }

        static object Invocar(JObject datos, string id)
        {
            var tipo = BuscarHub((string)datos["H"]);
            var argumentos = (JArray)datos["A"];
            var metodo = tipo.GetMethods().First(m => string.Equals(m.Name, (string)datos["M"], StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Length == argumentos.Count);
            var valores = metodo.GetParameters().Select((p, i) => argumentos[i].ToObject(p.ParameterType)).ToArray();
            try
            {
                return new { I = (string)datos["I"], R = Ejecutar(tipo, id, hub => metodo.Invoke(hub, valores)) };
            }
            catch (Exception e)
            {
                // Any exception message goes back to the client; the library sends a generic
                // message unless detailed errors are enabled.
                var causa = e is TargetInvocationException || e is AggregateException ? e.GetBaseException() : e;
                return new { I = (string)datos["I"], E = causa.Message };
            }
        }
    }
}
