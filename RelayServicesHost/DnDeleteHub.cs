/*
 * SignalR hub that declares no methods for clients to call. It logs each connection id at debug
 * level on connect and disconnect, and leaves the rest to Hub.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    public class DnDeleteHub : Hub
    {
        private readonly ILogger _log;
        public DnDeleteHub(ILogger<DnDeleteHub> logger)
        {
            _log = logger;
        }
        public override Task OnConnectedAsync()
        {
            _log.LogDebug("Connected to DnDeleteHub: {connectionId}", Context.ConnectionId);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _log.LogDebug("Disconnected from DnDeleteHub: {connectionId}", Context.ConnectionId);
            // The exception is passed on unchanged; it is null when the client closed the
            // connection normally.
            return base.OnDisconnectedAsync(exception);
        }
    }
}
