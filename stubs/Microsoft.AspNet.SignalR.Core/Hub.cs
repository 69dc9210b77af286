// Stand-in for Microsoft.AspNet.SignalR.Core: the hub surface ChatHub uses, dispatched by the /signalr endpoint (Endpoint.cs).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public class HubCallerContext
    {
        public HubCallerContext(string connectionId, IPrincipal user) { ConnectionId = connectionId; User = user; }
        public string ConnectionId { get; private set; }
        public IPrincipal User { get; private set; }
    }

    public interface IHubCallerConnectionContext<T>
    {
        T All { get; }
        T Caller { get; }
        T AllExcept(params string[] excludeConnectionIds);
        T Group(string groupName, params string[] excludeConnectionIds);
    }

    /// <summary>
    /// The library's IGroupManager also has Remove.
    /// </summary>
    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);
    }

    public abstract class Hub : IDisposable
    {
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }
        public HubCallerContext Context { get; set; }
        public IGroupManager Groups { get; set; }

        /// <summary>
        /// OnConnected and OnReconnected, which the library's Hub also offers, are absent and never
        /// called.
        /// </summary>
        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }

        public void Dispose() { }
    }

    // The connections a hub call can reach, and a dynamic proxy that queues each call for them.
    class Clientes : IHubCallerConnectionContext<object>, IGroupManager
    {
        readonly string hub, llamante;

        public Clientes(string hub, string llamante)
        {
            this.hub = hub;
            this.llamante = llamante;
        }

        public object All { get { return new Proxy(hub, () => Conexiones.Todas()); } }
        public object Caller { get { return new Proxy(hub, () => new[] { llamante }); } }

        public object AllExcept(params string[] excluidas)
        {
            return new Proxy(hub, () => Conexiones.Todas().Except(excluidas));
        }

        public object Group(string grupo, params string[] excluidas)
        {
            return new Proxy(hub, () => Conexiones.DelGrupo(grupo).Except(excluidas));
        }

        /// <summary>
        /// Groups are shared by all hubs here; the library scopes group names to the hub.
        /// </summary>
        public Task Add(string connectionId, string groupName)
        {
            Conexiones.AgregarAGrupo(connectionId, groupName);
            return Task.FromResult(0);
        }
    }

    class Proxy : DynamicObject
    {
        readonly string hub;
        readonly Func<IEnumerable<string>> destinos;

        public Proxy(string hub, Func<IEnumerable<string>> destinos)
        {
            this.hub = hub;
            this.destinos = destinos;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var mensaje = new { H = hub, M = binder.Name, A = args };
            foreach (var id in destinos().ToList())
                Conexiones.Encolar(id, mensaje);
            result = Task.FromResult(0);
            return true;
        }
    }
}
