/*
 * SignalR hub that declares no methods for clients to call. Its only behaviour is logging each
 * connection id at debug level when a client connects or disconnects; everything else comes from
 * Hub.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    public class ConnectionDeleteHub : Hub
    {
        private readonly ILogger _log;
        public ConnectionDeleteHub(ILogger<ConnectionDeleteHub> logger)
        {
            _log = logger;
        }
        public override Task OnConnectedAsync()
        {
            _log.LogDebug("Connected to ConnectionDeleteHub: {connectionId}", Context.ConnectionId);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _log.LogDebug("Disconnected from ConnectionDeleteHub: {connectionId}", Context.ConnectionId);
            // The exception is passed on unchanged; it is null when the client closed the
            // connection normally.
            return base.OnDisconnectedAsync(exception);
        }
    }
}
