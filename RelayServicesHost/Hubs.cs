/*
 * Declares nineteen SignalR hub types: voicemail, recording, presence and queue login status hubs,
 * plus insert, update and delete hubs for five groups of records. They all derive from RelayHub,
 * which logs each connection and disconnection at Debug level with the concrete hub's name and the
 * connection id. None of them adds a method that a client could call.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    /// <summary>
    /// A hub that clients only listen to: the relay sends to all of them and logs who connects.
    /// </summary>
    public abstract class RelayHub<THub> : Hub where THub : Hub
    {
        /// <summary>
        /// Set from ILogger&lt;THub&gt;, so each hub's log lines fall under that concrete hub
        /// type's category, not RelayHub's.
        /// </summary>
        private readonly ILogger _log;
        /// <summary>
        /// Protected, so only subclasses construct it; each passes in its own typed logger, which
        /// dependency injection supplies.
        /// </summary>
        protected RelayHub(ILogger<THub> logger)
        {
            _log = logger;
        }
        /// <summary>
        /// Logs first and then calls the base, so SignalR's own connect handling still runs.
        /// Context.ConnectionId is the id SignalR gave this client's connection.
        /// </summary>
        public override Task OnConnectedAsync()
        {
            _log.LogDebug("Connected to {hub}: {connectionId}", typeof(THub).Name, Context.ConnectionId);
            return base.OnConnectedAsync();
        }

        /// <summary>
        /// exception is null when the client closed the connection cleanly and holds the error when
        /// the connection dropped. It is not logged here, only passed on to the base.
        /// </summary>
        public override Task OnDisconnectedAsync(Exception exception)
        {
            _log.LogDebug("Disconnected from {hub}: {connectionId}", typeof(THub).Name, Context.ConnectionId);
            return base.OnDisconnectedAsync(exception);
        }
    }

    /// <summary>
    /// Each subclass adds only a constructor. Being a distinct type gives each hub its own set of
    /// connections and its own log category.
    /// </summary>
    public class VoicemailHub : RelayHub<VoicemailHub>
    {
        public VoicemailHub(ILogger<VoicemailHub> logger) : base(logger) { }
    }

    public class RecordingHub : RelayHub<RecordingHub>
    {
        public RecordingHub(ILogger<RecordingHub> logger) : base(logger) { }
    }

    public class TcxInsertHub : RelayHub<TcxInsertHub>
    {
        public TcxInsertHub(ILogger<TcxInsertHub> logger) : base(logger) { }
    }

    public class TcxUpdateHub : RelayHub<TcxUpdateHub>
    {
        public TcxUpdateHub(ILogger<TcxUpdateHub> logger) : base(logger) { }
    }

    public class TcxDeleteHub : RelayHub<TcxDeleteHub>
    {
        public TcxDeleteHub(ILogger<TcxDeleteHub> logger) : base(logger) { }
    }

    public class ParameterInsertHub : RelayHub<ParameterInsertHub>
    {
        public ParameterInsertHub(ILogger<ParameterInsertHub> logger) : base(logger) { }
    }

    public class ParameterUpdateHub : RelayHub<ParameterUpdateHub>
    {
        public ParameterUpdateHub(ILogger<ParameterUpdateHub> logger) : base(logger) { }
    }

    public class ParameterDeleteHub : RelayHub<ParameterDeleteHub>
    {
        public ParameterDeleteHub(ILogger<ParameterDeleteHub> logger) : base(logger) { }
    }

    public class RegistrationInsertHub : RelayHub<RegistrationInsertHub>
    {
        public RegistrationInsertHub(ILogger<RegistrationInsertHub> logger) : base(logger) { }
    }

    public class RegistrationUpdateHub : RelayHub<RegistrationUpdateHub>
    {
        public RegistrationUpdateHub(ILogger<RegistrationUpdateHub> logger) : base(logger) { }
    }

    public class RegistrationDeleteHub : RelayHub<RegistrationDeleteHub>
    {
        public RegistrationDeleteHub(ILogger<RegistrationDeleteHub> logger) : base(logger) { }
    }

    public class OutboundRuleInsertHub : RelayHub<OutboundRuleInsertHub>
    {
        public OutboundRuleInsertHub(ILogger<OutboundRuleInsertHub> logger) : base(logger) { }
    }

    public class OutboundRuleUpdateHub : RelayHub<OutboundRuleUpdateHub>
    {
        public OutboundRuleUpdateHub(ILogger<OutboundRuleUpdateHub> logger) : base(logger) { }
    }

    public class OutboundRuleDeleteHub : RelayHub<OutboundRuleDeleteHub>
    {
        public OutboundRuleDeleteHub(ILogger<OutboundRuleDeleteHub> logger) : base(logger) { }
    }

    public class TransactionInsertHub : RelayHub<TransactionInsertHub>
    {
        public TransactionInsertHub(ILogger<TransactionInsertHub> logger) : base(logger) { }
    }

    public class TransactionUpdateHub : RelayHub<TransactionUpdateHub>
    {
        public TransactionUpdateHub(ILogger<TransactionUpdateHub> logger) : base(logger) { }
    }

    public class TransactionDeleteHub : RelayHub<TransactionDeleteHub>
    {
        public TransactionDeleteHub(ILogger<TransactionDeleteHub> logger) : base(logger) { }
    }

    public class PresenceUpdateHub : RelayHub<PresenceUpdateHub>
    {
        public PresenceUpdateHub(ILogger<PresenceUpdateHub> logger) : base(logger) { }
    }

    public class QueueLoginStatusUpdateHub : RelayHub<QueueLoginStatusUpdateHub>
    {
        public QueueLoginStatusUpdateHub(ILogger<QueueLoginStatusUpdateHub> logger) : base(logger) { }
    }
}
