/*
 * SignalR hub with no methods of its own. It only logs, at debug level, the connection id of each
 * client that connects or disconnects, then defers to the base Hub.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    public class CdrHub : Hub
    {
        private readonly ILogger _log;
        public CdrHub(ILogger<CdrHub> logger)
        {
            _log = logger;
        }

        public override Task OnConnectedAsync()
        {
            _log.LogDebug("Connected to CdrHub: {connectionId}", Context.ConnectionId);
            // Returns the base task so that Hub's own connect handling still runs.
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _log.LogDebug("Disconnected from CdrHub: {connectionId}", Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }
}
