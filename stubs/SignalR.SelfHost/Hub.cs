// Stand-in for SignalR 2's hub API (Microsoft.AspNet.SignalR.Core is not served): a hub calls its
// clients through Clients.Client(connectionId).method(args), which queues the call for that
// connection's next poll.
using System;
using System.Dynamic;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>A hub: its public methods are called by clients, by name.</summary>
    public abstract class Hub
    {
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubCallerConnectionContext<T>
    {
        /// <summary>The client of one connection; calls on it are sent to that connection only.</summary>
        T Client(string connectionId);
    }

    internal class HubConnectionContext : IHubCallerConnectionContext<object>
    {
        private readonly SignalRServer _server;
        private readonly string _hubName;

        public HubConnectionContext(SignalRServer server, string hubName)
        {
            _server = server;
            _hubName = hubName;
        }

        public object Client(string connectionId)
        {
            return new ClientProxy(_server, _hubName, connectionId);
        }
    }

    internal class ClientProxy : DynamicObject
    {
        private readonly SignalRServer _server;
        private readonly string _hubName;
        private readonly string _connectionId;

        public ClientProxy(SignalRServer server, string hubName, string connectionId)
        {
            _server = server;
            _hubName = hubName;
            _connectionId = connectionId;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            _server.Send(_connectionId, _hubName, binder.Name, args);
            result = null;
            return true;
        }
    }
}
