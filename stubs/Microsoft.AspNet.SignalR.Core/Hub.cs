// Stand-in for Microsoft.AspNet.SignalR.Core: the hub surface ChatHub uses.
using System;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public class HubCallerContext
    {
        public HubCallerContext(string connectionId) { ConnectionId = connectionId; }
        public string ConnectionId { get; private set; }
    }

    public interface IHubCallerConnectionContext<T>
    {
        T All { get; }
        T Caller { get; }
        T AllExcept(params string[] excludeConnectionIds);
        T Group(string groupName, params string[] excludeConnectionIds);
    }

    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);
    }

    public abstract class Hub : IDisposable
    {
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }
        public HubCallerContext Context { get; set; }
        public IGroupManager Groups { get; set; }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }

        public void Dispose() { }
    }
}
