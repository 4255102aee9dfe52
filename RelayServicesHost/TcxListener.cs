/*
 * Relays configuration change notifications to SignalR clients. Start attaches three handlers to
 * the Inserted, Updated and Deleted events of _tcxUtilities.ps, and Dispose detaches them. Each
 * handler hands the notification to RaiseEvent on a thread-pool task. RaiseEvent drops everything
 * while the license key is flagged bad. Otherwise it can broadcast a clone of the raw
 * notification, then picks a hub by entity name and action and sends a payload built by one of the
 * ConvertTo methods through _tcxObjectCloner. DN updates also feed two static caches of each
 * extension's presence and queue logins, so that only changes go out, and all failures are caught
 * and logged.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RelayServices.Clone;
using RelayServices.Data;
using RelayServices.Data.TcxClones;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TCX.Configuration;
using NotificationEventArgs = TCX.Configuration.NotificationEventArgs;
using Extension = TCX.Configuration.Extension;
using DN = TCX.Configuration.DN;
using ActiveConnection = TCX.Configuration.ActiveConnection;
using FwdProfile = TCX.Configuration.FwdProfile;
using Group = TCX.Configuration.Group;
using Parameter = TCX.Configuration.Parameter;
using OutboundRule = TCX.Configuration.OutboundRule;
using Queue = TCX.Configuration.Queue;

namespace RelayServicesHost
{
    /// <summary>
    /// Nothing is relayed until Start is called. Each entity has an insert, an update and a delete
    /// hub, and a client gets only the messages of the hubs it is connected to.
    /// </summary>
    public class TcxListener : IDisposable, ITcxListener
    {
        /// <summary>
        /// Receives debug messages for unknown entity names and error messages from the catch
        /// blocks.
        /// </summary>
        private readonly ILogger _log;
        private readonly ITcxUtilities _tcxUtilities;
        /// <summary>
        /// Used only to ask, queue by queue, whether an extension is logged into it while queue
        /// login changes are worked out.
        /// </summary>
        private readonly IApiMethods _apiMethods;
        /// <summary>
        /// Checked at the start of RaiseEvent and of both DN side-channel methods, so a bad key
        /// stops all outgoing traffic.
        /// </summary>
        private readonly ILicensing _licensing;
        /// <summary>
        /// Together with the next two fields, this carries the raw notification clone for every
        /// entity type, and only when TcxEventsEnable is set.
        /// </summary>
        private readonly IHubContext<TcxInsertHub> _TcxInsertHub;
        private readonly IHubContext<TcxUpdateHub> _TcxUpdateHub;
        private readonly IHubContext<TcxDeleteHub> _TcxDeleteHub;
        private readonly IHubContext<ConnectionInsertHub> _ConnectionInsertHub;
        private readonly IHubContext<ConnectionUpdateHub> _ConnectionUpdateHub;
        private readonly IHubContext<ConnectionDeleteHub> _ConnectionDeleteHub;
        private readonly IHubContext<DnInsertHub> _DnInsertHub;
        private readonly IHubContext<DnUpdateHub> _DnUpdateHub;
        private readonly IHubContext<DnDeleteHub> _DnDeleteHub;
        private readonly IHubContext<FwdProfileInsertHub> _FwdProfileInsertHub;
        private readonly IHubContext<FwdProfileUpdateHub> _FwdProfileUpdateHub;
        private readonly IHubContext<FwdProfileDeleteHub> _FwdProfileDeleteHub;
        private readonly IHubContext<GroupInsertHub> _GroupInsertHub;
        private readonly IHubContext<GroupUpdateHub> _GroupUpdateHub;
        private readonly IHubContext<GroupDeleteHub> _GroupDeleteHub;
        private readonly IHubContext<ParameterInsertHub> _ParameterInsertHub;
        private readonly IHubContext<ParameterUpdateHub> _ParameterUpdateHub;
        private readonly IHubContext<ParameterDeleteHub> _ParameterDeleteHub;
        private readonly IHubContext<RegistrationInsertHub> _RegistrationInsertHub;
        private readonly IHubContext<RegistrationUpdateHub> _RegistrationUpdateHub;
        private readonly IHubContext<RegistrationDeleteHub> _RegistrationDeleteHub;
        private readonly IHubContext<OutboundRuleInsertHub> _OutboundRuleInsertHub;
        private readonly IHubContext<OutboundRuleUpdateHub> _OutboundRuleUpdateHub;
        private readonly IHubContext<OutboundRuleDeleteHub> _OutboundRuleDeleteHub;
        private readonly IHubContext<TransactionInsertHub> _TransactionInsertHub;
        private readonly IHubContext<TransactionUpdateHub> _TransactionUpdateHub;
        private readonly IHubContext<TransactionDeleteHub> _TransactionDeleteHub;
        /// <summary>
        /// This hub and the queue login hub below are fed only by DN updates, never by DN inserts
        /// or deletes.
        /// </summary>
        private readonly IHubContext<PresenceUpdateHub> _PresenceUpdateHub;
        private readonly IHubContext<QueueLoginStatusUpdateHub> _QueueLoginStatusUpdateHub;
        /// <summary>
        /// Builds every broadcast payload except the transaction one, which is assembled by hand in
        /// ConvertToTransactionArgs.
        /// </summary>
        private readonly ITcxObjectCloner _tcxObjectCloner;
        /// <summary>
        /// Read once from IOptions.Value in the constructor, so TcxEventsEnable keeps the value it
        /// had when this instance was built.
        /// </summary>
        private readonly MySettings _mySettings;

        /// <summary>
        /// Only stores the injected dependencies. No event subscription happens here, so a
        /// constructed but unstarted listener sends nothing.
        /// </summary>
        public TcxListener(
            ILogger<TcxListener> logger,
            ITcxUtilities tcxUtilities,
            IApiMethods apiMethods,
            ILicensing licensing,
            IOptions<MySettings> MySettings,
            IHubContext<TcxInsertHub> TcxInsertHub,
            IHubContext<TcxUpdateHub> TcxUpdateHub,
            IHubContext<TcxDeleteHub> TcxDeleteHub,
            IHubContext<ConnectionInsertHub> ConnectionInsertHub,
            IHubContext<ConnectionUpdateHub> ConnectionUpdateHub,
            IHubContext<ConnectionDeleteHub> ConnectionDeleteHub,
            IHubContext<DnInsertHub> DnInsertHub,
            IHubContext<DnUpdateHub> DnUpdateHub,
            IHubContext<DnDeleteHub> DnDeleteHub,
            IHubContext<FwdProfileInsertHub> FwdProfileInsertHub,
            IHubContext<FwdProfileUpdateHub> FwdProfileUpdateHub,
            IHubContext<FwdProfileDeleteHub> FwdProfileDeleteHub,
            IHubContext<GroupInsertHub> GroupInsertHub,
            IHubContext<GroupUpdateHub> GroupUpdateHub,
            IHubContext<GroupDeleteHub> GroupDeleteHub,
            IHubContext<ParameterInsertHub> ParameterInsertHub,
            IHubContext<ParameterUpdateHub> ParameterUpdateHub,
            IHubContext<ParameterDeleteHub> ParameterDeleteHub,
            IHubContext<RegistrationInsertHub> RegistrationInsertHub,
            IHubContext<RegistrationUpdateHub> RegistrationUpdateHub,
            IHubContext<RegistrationDeleteHub> RegistrationDeleteHub,
            IHubContext<OutboundRuleInsertHub> OutboundRuleInsertHub,
            IHubContext<OutboundRuleUpdateHub> OutboundRuleUpdateHub,
            IHubContext<OutboundRuleDeleteHub> OutboundRuleDeleteHub,
            IHubContext<TransactionInsertHub> TransactionInsertHub,
            IHubContext<TransactionUpdateHub> TransactionUpdateHub,
            IHubContext<TransactionDeleteHub> TransactionDeleteHub,
            IHubContext<PresenceUpdateHub> PresenceUpdateHub,
            IHubContext<QueueLoginStatusUpdateHub> QueueLoginStatusUpdateHub,
            ITcxObjectCloner tcxObjectCloner
           )
        {
            _log = logger;
            _tcxUtilities = tcxUtilities;
            _apiMethods = apiMethods;
            _licensing = licensing;
            _mySettings = MySettings.Value;

            _TcxInsertHub = TcxInsertHub;
            _TcxUpdateHub = TcxUpdateHub;
            _TcxDeleteHub = TcxDeleteHub;
            _ConnectionInsertHub = ConnectionInsertHub;
            _ConnectionUpdateHub = ConnectionUpdateHub;
            _ConnectionDeleteHub = ConnectionDeleteHub;
            _DnInsertHub = DnInsertHub;
            _DnUpdateHub = DnUpdateHub;
            _DnDeleteHub = DnDeleteHub;
            _FwdProfileInsertHub = FwdProfileInsertHub;
            _FwdProfileUpdateHub = FwdProfileUpdateHub;
            _FwdProfileDeleteHub = FwdProfileDeleteHub;
            _GroupInsertHub = GroupInsertHub;
            _GroupUpdateHub = GroupUpdateHub;
            _GroupDeleteHub = GroupDeleteHub;
            _ParameterInsertHub = ParameterInsertHub;
            _ParameterUpdateHub = ParameterUpdateHub;
            _ParameterDeleteHub = ParameterDeleteHub;
            _RegistrationInsertHub = RegistrationInsertHub;
            _RegistrationUpdateHub = RegistrationUpdateHub;
            _RegistrationDeleteHub = RegistrationDeleteHub;
            _OutboundRuleInsertHub = OutboundRuleInsertHub;
            _OutboundRuleUpdateHub = OutboundRuleUpdateHub;
            _OutboundRuleDeleteHub = OutboundRuleDeleteHub;
            _TransactionInsertHub = TransactionInsertHub;
            _TransactionUpdateHub = TransactionUpdateHub;
            _TransactionDeleteHub = TransactionDeleteHub;
            _PresenceUpdateHub = PresenceUpdateHub;
            _QueueLoginStatusUpdateHub = QueueLoginStatusUpdateHub;
            _tcxObjectCloner = tcxObjectCloner;
        }

        /// <summary>
        /// Locks on the instance, the same lock Dispose takes, so a subscribe and an unsubscribe
        /// never interleave. Calling Start twice attaches every handler twice, and each
        /// notification would then be broadcast twice.
        /// </summary>
        public void Start()
        {
            lock (this)
            {
                _tcxUtilities.ps.Inserted += OnInserted;
                _tcxUtilities.ps.Updated += OnUpdated;
                _tcxUtilities.ps.Deleted += OnDeleted;
            }
        }

        /// <summary>
        /// Detaching stops new notifications only. Tasks already queued by the handlers keep
        /// running and may still send to clients after Dispose returns.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                _tcxUtilities.ps.Inserted -= OnInserted;
                _tcxUtilities.ps.Updated -= OnUpdated;
                _tcxUtilities.ps.Deleted -= OnDeleted;
            }
        }

        /// <summary>
        /// The started task is not awaited. Notifications that arrive close together run
        /// concurrently, so clients can receive messages for the same record in a different order
        /// from the one in which they were raised.
        /// </summary>
        private void OnInserted(object sender, NotificationEventArgs e)
        {
            // Run async so we don't hold up the 3CX event subscription while we call SignalR.
            Task.Run(() => RaiseEvent(TcxEventAction.Inserted, e));
        }

        private void OnUpdated(object sender, NotificationEventArgs e)
        {
            // Run async so we don't hold up the 3CX event subscription while we call SignalR.
            Task.Run(() => RaiseEvent(TcxEventAction.Updated, e));
        }

        private void OnDeleted(object sender, NotificationEventArgs e)
        {
            // Run async so we don't hold up the 3CX event subscription while we call SignalR.
            Task.Run(() => RaiseEvent(TcxEventAction.Deleted, e));
        }

        /// <summary>
        /// Runs every send for one notification in sequence inside a single try block. If any send
        /// throws, the remaining sends for that notification are skipped. For example, if the DN
        /// update broadcast fails, neither the presence update nor the queue login update is
        /// attempted.
        /// </summary>
        private async Task RaiseEvent(TcxEventAction action, NotificationEventArgs e)
        {
            try
            {
                // Tested before anything else, so with a bad key even the raw notification
                // broadcast is suppressed.
                if (_licensing.BadLicenseKey)
                {
                    return;
                }

                // This raw broadcast does not depend on the entity switch below. With the setting
                // on, clients of the Tcx hubs get every notification, including the entity names
                // that the switch below ignores.
                if (_mySettings.TcxEventsEnable)
                {
                    switch (action)
                    {
                        case TcxEventAction.Inserted:
                            // The hub client method name is the enum member's ToString text, so
                            // renaming an enum member changes the name clients must listen for.
                            await _TcxInsertHub.Clients.All.SendAsync(HubClientMethodName.NotificationEventArgsInserted.ToString(), _tcxObjectCloner.CloneNotificationEventArgs(e));
                            break;
                        case TcxEventAction.Updated:
                            await _TcxUpdateHub.Clients.All.SendAsync(HubClientMethodName.NotificationEventArgsUpdated.ToString(), _tcxObjectCloner.CloneNotificationEventArgs(e));
                            break;
                        case TcxEventAction.Deleted:
                            await _TcxDeleteHub.Clients.All.SendAsync(HubClientMethodName.NotificationEventArgsDeleted.ToString(), _tcxObjectCloner.CloneNotificationEventArgs(e));
                            break;
                    }
                }

                // A C# string switch matches exactly and case-sensitively. An entity name such as
                // "Connection" falls through to the default branch and is only logged.
                switch (e.EntityName)
                {
                    case "CONNECTION": // High frequency call table - convert to lightweight object
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                // The converters cast ConfObject with `as`, so an object of
                                // another type reaches the cloner as null instead of throwing
                                // here.
                                await _ConnectionInsertHub.Clients.All.SendAsync(HubClientMethodName.ConnectionEventArgsInserted.ToString(), ConvertToConnectionEventArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _ConnectionUpdateHub.Clients.All.SendAsync(HubClientMethodName.ConnectionEventArgsUpdated.ToString(), ConvertToConnectionEventArgs(e.ConfObject, TcxEventAction.Updated));
                                break;
                            case TcxEventAction.Deleted:
                                await _ConnectionDeleteHub.Clients.All.SendAsync(HubClientMethodName.ConnectionEventArgsDeleted.ToString(), ConvertToConnectionEventArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    // Only the Updated branch of this entity also feeds the presence and queue
                    // login caches.
                    case "DN": // Low frequency call table - fully cloned DN
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                await _DnInsertHub.Clients.All.SendAsync(HubClientMethodName.DnEventArgsInserted.ToString(), ConvertToDnEventArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _DnUpdateHub.Clients.All.SendAsync(HubClientMethodName.DnEventArgsUpdated.ToString(), ConvertToDnEventArgs(e.ConfObject, TcxEventAction.Updated));
                                // Awaited one after the other, so a slow presence send delays the
                                // queue check. Each of the two methods catches its own exceptions,
                                // so a presence failure does not prevent the queue update.
                                await SendPresenceUpdateAsync(e);
                                await SendQueueLoginStatusUpdateAsync(e);
                                break;
                            case TcxEventAction.Deleted:
                                await _DnDeleteHub.Clients.All.SendAsync(HubClientMethodName.DnEventArgsDeleted.ToString(), ConvertToDnEventArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    case "FWDPROFILE": // Low frequency call table - fully cloned
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                await _FwdProfileInsertHub.Clients.All.SendAsync(HubClientMethodName.FwdProfileEventArgsInserted.ToString(), ConvertToFwdProfileEventArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _FwdProfileUpdateHub.Clients.All.SendAsync(HubClientMethodName.FwdProfileEventArgsUpdated.ToString(), ConvertToFwdProfileEventArgs(e.ConfObject, TcxEventAction.Updated));
                                break;
                            case TcxEventAction.Deleted:
                                await _FwdProfileDeleteHub.Clients.All.SendAsync(HubClientMethodName.FwdProfileEventArgsDeleted.ToString(), ConvertToFwdProfileEventArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    case "GRP": // Low frequency call table - fully cloned
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                await _GroupInsertHub.Clients.All.SendAsync(HubClientMethodName.GroupEventArgsInserted.ToString(), ConvertToGroupEventArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _GroupUpdateHub.Clients.All.SendAsync(HubClientMethodName.GroupEventArgsUpdated.ToString(), ConvertToGroupEventArgs(e.ConfObject, TcxEventAction.Updated));
                                break;
                            case TcxEventAction.Deleted:
                                await _GroupDeleteHub.Clients.All.SendAsync(HubClientMethodName.GroupEventArgsDeleted.ToString(), ConvertToGroupEventArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    case "OUTBOUNDRULE": // Low frequency call table - fully cloned
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                await _OutboundRuleInsertHub.Clients.All.SendAsync(HubClientMethodName.OutboundRuleEventArgsInserted.ToString(), ConvertToOutboundRuleArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _OutboundRuleUpdateHub.Clients.All.SendAsync(HubClientMethodName.OutboundRuleEventArgsUpdated.ToString(), ConvertToOutboundRuleArgs(e.ConfObject, TcxEventAction.Updated));
                                break;
                            case TcxEventAction.Deleted:
                                await _OutboundRuleDeleteHub.Clients.All.SendAsync(HubClientMethodName.OutboundRuleEventArgsDeleted.ToString(), ConvertToOutboundRuleArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    case "PARAMETER":
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                // Parameter events use the HubClientMethodName_-prefixed method
                                // names rather than the EventArgs pattern the other entities
                                // follow, and clients must subscribe to these exact names.
                                await _ParameterInsertHub.Clients.All.SendAsync(HubClientMethodName.HubClientMethodName_ParameterInsertedAll.ToString(), ConvertToParameterEventArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _ParameterUpdateHub.Clients.All.SendAsync(HubClientMethodName.HubClientMethodName_ParameterUpdatedAll.ToString(), ConvertToParameterEventArgs(e.ConfObject, TcxEventAction.Updated));
                                break;
                            case TcxEventAction.Deleted:
                                await _ParameterDeleteHub.Clients.All.SendAsync(HubClientMethodName.HubClientMethodName_ParameterDeletedAll.ToString(), ConvertToParameterEventArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    case "REGISTRATION":
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                // The registration payload is the ConfObject cloned as an
                                // Extension. See ConvertToRegistrationArgs.
                                await _RegistrationInsertHub.Clients.All.SendAsync(HubClientMethodName.RegistrationEventArgsInserted.ToString(), ConvertToRegistrationArgs(e.ConfObject, TcxEventAction.Inserted));
                                break;

                            case TcxEventAction.Updated:
                                await _RegistrationUpdateHub.Clients.All.SendAsync(HubClientMethodName.RegistrationEventArgsUpdated.ToString(), ConvertToRegistrationArgs(e.ConfObject, TcxEventAction.Updated));
                                break;

                            case TcxEventAction.Deleted:
                                await _RegistrationDeleteHub.Clients.All.SendAsync(HubClientMethodName.RegistrationEventArgsDeleted.ToString(), ConvertToRegistrationArgs(e.ConfObject, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    case "TRANSACTION": // High frequency call table - convert to lightweight object
                        switch (action)
                        {
                            case TcxEventAction.Inserted:
                                // Unlike the other entities, the whole notification is passed here
                                // rather than just its ConfObject.
                                await _TransactionInsertHub.Clients.All.SendAsync(HubClientMethodName.TransactionEventArgInserted.ToString(), ConvertToTransactionArgs(e, TcxEventAction.Inserted));
                                break;
                            case TcxEventAction.Updated:
                                await _TransactionUpdateHub.Clients.All.SendAsync(HubClientMethodName.TransactionEventArgsUpdated.ToString(), ConvertToTransactionArgs(e, TcxEventAction.Updated));
                                break;
                            case TcxEventAction.Deleted:
                                await _TransactionDeleteHub.Clients.All.SendAsync(HubClientMethodName.TransactionEventArgsDeleted.ToString(), ConvertToTransactionArgs(e, TcxEventAction.Deleted));
                                break;
                        }
                        break;
                    // These events are currently unused.
                    case "BLACKLIST":
                    case "CFGSERVER":
                    case "DEVINFO":
                    case "GATEWAY":
                    case "PHONEBOOK":
                    case "STATISTICS":
                    case "TENANT":
                    case "VMBOXINFO":
                    case "DNGRP":
                    case "REGISTRAR":
                    case "SBCRUNTIMEDATA":
                    case "SIPSERVER":
                    case "TRUNKREGTIMES":
                        break;
                    // Logged at debug level only, so an unknown entity name shows up only when
                    // debug logging is enabled, and nothing is sent beyond the raw broadcast
                    // above.
                    default:
                        _log.LogDebug("Unrecognized 3CX event type {entityName}", e.EntityName);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The notification is dropped and the
                // handler's task ends normally.
                _log.LogError(ex.Message);
            }
        }
        /// <summary>
        /// Static, so the cache is shared by every TcxListener instance and lasts for the life of
        /// the process. It maps an extension number to the last profile name that was broadcast for
        /// it.
        /// </summary>
        private static ConcurrentDictionary<string, string> extensionsPresence = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Sends a presence message only when an extension's current profile name differs from the
        /// cached one, or when the extension has not been seen before.
        /// </summary>
        private async Task SendPresenceUpdateAsync(NotificationEventArgs e)
        {
            try
            {
                if (_licensing.BadLicenseKey)
                {
                    return;
                }

                // Returns without sending when the DN is not an Extension or has no current
                // profile. Those updates neither touch the cache nor reach clients.
                Extension ext = e.ConfObject as Extension;

                PresenceEventArgs args = new PresenceEventArgs();
                if (ext != null && ext.CurrentProfile != null)
                {
                    args.Extension = ext.Number;
                    args.CurrentPresence = ext.CurrentProfile.Name;
                }
                else
                {
                    return;
                }

                string savedPresence = string.Empty;
                // First sighting always broadcasts. For extension "101", a first update with
                // "Available" is added and sent, a second "Available" sends nothing, and a later
                // "Away" replaces the entry and is sent.
                if (extensionsPresence.TryGetValue(args.Extension, out savedPresence))
                {
                    bool presenceHasChanged = savedPresence != args.CurrentPresence;
                    if (presenceHasChanged)
                    {
                        // TryUpdate replaces the entry only if it still equals savedPresence, but
                        // the broadcast below is sent whether or not the replacement took place.
                        extensionsPresence.TryUpdate(args.Extension, args.CurrentPresence, savedPresence);
                        await _PresenceUpdateHub.Clients.All.SendAsync(HubClientMethodName.PresenceUpdateEvent.ToString(), args);
                    }
                }
                else
                {
                    // TryAdd does not overwrite an entry added concurrently by another task, yet
                    // this message is still broadcast.
                    extensionsPresence.TryAdd(args.Extension, args.CurrentPresence);
                    await _PresenceUpdateHub.Clients.All.SendAsync(HubClientMethodName.PresenceUpdateEvent.ToString(), args);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Static cache mapping an extension number to the queue numbers it was last reported as
        /// logged into. Like the presence cache, it is shared across instances.
        /// </summary>
        private static ConcurrentDictionary<string, List<string>> extensionsQueues = new ConcurrentDictionary<string, List<string>>();
        /// <summary>
        /// Compares the extension's current queue logins with the cached list and broadcasts one
        /// status entry per queue whose login state changed.
        /// </summary>
        private async Task SendQueueLoginStatusUpdateAsync(NotificationEventArgs e)
        {
            try
            {
                if (_licensing.BadLicenseKey)
                {
                    return;
                }

                Extension ext = e.ConfObject as Extension;
                if (ext != null)
                {
                    QueueLoginStatusUpdateEventArgs args = new QueueLoginStatusUpdateEventArgs();
                    List<string> oldQueueList = null;
                    // TryGetValue leaves oldQueueList null when the extension has no cache entry
                    // yet, which triggers the first-sighting branch below.
                    extensionsQueues.TryGetValue(ext.Number, out oldQueueList);

                    bool initOldQueueList = false;
                    // On first sighting, the "old" list is filled with the queues the extension is
                    // not logged into. Example: the extension belongs to queues 800 and 801 and is
                    // logged into 800 only. Then old is [801] and new is [800], so the first
                    // message reports 800 as logged in and 801 as logged out, which gives a full
                    // initial status.
                    if (oldQueueList == null)
                    {
                        oldQueueList = new List<string>();
                        initOldQueueList = true;
                    }

                    List<string> newQueueList = new List<string>();
                    // One IsExtensionLoggedIntoQueue call is made per queue the extension belongs
                    // to, on every DN update of an Extension.
                    foreach (Queue queue in ext.GetQueues())
                    {
                        if (_apiMethods.IsExtensionLoggedIntoQueue(ext.Number, queue.Number))
                            newQueueList.Add(queue.Number);
                        else if (initOldQueueList)
                            oldQueueList.Add(queue.Number);
                    }

                    // SequenceEqual is order-sensitive. An extension in no queues gives two empty
                    // lists and returns here without caching anything, so the next update takes
                    // the first-sighting branch again.
                    if (oldQueueList.SequenceEqual(newQueueList))
                        return;

                    // The cache is updated before the broadcast. If the send throws, the new state
                    // is already stored and that change is not sent again.
                    extensionsQueues[ext.Number] = newQueueList;

                    List<string> loggedOutOfQueuesList = new List<string>();
                    // Except is a set difference, so each queue number appears at most once in the
                    // result.
                    loggedOutOfQueuesList = oldQueueList.Except(newQueueList).ToList();

                    List<string> loggedIntoQueuesList = new List<string>();
                    loggedIntoQueuesList = newQueueList.Except(oldQueueList).ToList();

                    // Logouts are listed before logins in the message sent to clients.
                    List<QueueLoginStatus> statusList = new List<QueueLoginStatus>();
                    foreach (string queue in loggedOutOfQueuesList)
                        statusList.Add(new QueueLoginStatus() { ExtensionNumber = ext.Number, QueueNumber = queue, IsLoggedIn = false });

                    foreach (string queue in loggedIntoQueuesList)
                        statusList.Add(new QueueLoginStatus() { ExtensionNumber = ext.Number, QueueNumber = queue, IsLoggedIn = true });

                    args.QueueLoginStatusUpdateList = statusList;
                    await _QueueLoginStatusUpdateHub.Clients.All.SendAsync(HubClientMethodName.QueueLoginStatusUpdateEvent.ToString(), args);

                    // Logged only after the send completes, so a failed send reaches the catch
                    // block instead.
                    _log.LogDebug("Sent queue login status updates: {statusList}", statusList.ToString());
                }
            }
            catch (Exception ex)
            {
                _log.LogError("SendQueueLoginStatusUpdateAsync: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The action is copied into the payload as well, so a client can tell inserts, updates and
        /// deletes apart from the payload alone as well as from the method name.
        /// </summary>
        private DnEventArgs ConvertToDnEventArgs(object obj, TcxEventAction action)
            => new DnEventArgs()
            {
                // The notification event returns a leaf of the object. We don't need an Extension cast attempt here.
                // This is a performance optimization that speeds things up a great deal. We avoid walking the entire object tree.
                DN = _tcxObjectCloner.CloneDN(obj as DN),
                Action = action
            };

        /// <summary>
        /// Casts to Extension, not to DN. A registration ConfObject of any other type reaches
        /// CloneExtension as null.
        /// </summary>
        private RegistrationEventArgs ConvertToRegistrationArgs(object obj, TcxEventAction action)
        {
            return new RegistrationEventArgs()
            {
                Registration = _tcxObjectCloner.CloneExtension(obj as Extension),
                Action = action
            };
        }

        /// <summary>
        /// Used for the connection hubs. The cloned ActiveConnection replaces the configuration
        /// object in the payload.
        /// </summary>
        private ConnectionEventArgs ConvertToConnectionEventArgs(object obj, TcxEventAction action)
            => new ConnectionEventArgs()
            {
                ActiveConnection = _tcxObjectCloner.CloneActiveConnection(obj as ActiveConnection),
                Action = action
            };
        /// <summary>
        /// Same shape as the other converters: cast with `as`, clone, and tag with the action.
        /// </summary>
        private FwdProfileEventArgs ConvertToFwdProfileEventArgs(object obj, TcxEventAction action)
            => new FwdProfileEventArgs()
            {
                FwdProfile = _tcxObjectCloner.CloneFwdProfile(obj as FwdProfile),
                Action = action
            };

        /// <summary>
        /// Group notifications arrive with the entity name "GRP" and are converted here.
        /// </summary>
        private GroupEventArgs ConvertToGroupEventArgs(object obj, TcxEventAction action)
            => new GroupEventArgs()
            {
                Group = _tcxObjectCloner.CloneGroup(obj as Group),
                Action = action
            };
        /// <summary>
        /// The result is sent under the Parameter method names, which carry the
        /// HubClientMethodName_ prefix.
        /// </summary>
        private ParameterEventArgs ConvertToParameterEventArgs(object obj, TcxEventAction action)
        {
            return new ParameterEventArgs()
            {
                Parameter = _tcxObjectCloner.CloneParameter(obj as Parameter),
                Action = action
            };
        }
        /// <summary>
        /// Outbound rules are cloned in full through CloneOutboundRule before being broadcast.
        /// </summary>
        private OutboundRuleEventArgs ConvertToOutboundRuleArgs(object obj, TcxEventAction action)
            => new OutboundRuleEventArgs()
            {
                OutboundRule = _tcxObjectCloner.CloneOutboundRule(obj as OutboundRule),
                Action = action
            };
        /// <summary>
        /// Builds the transaction payload by copying ConfObject, EntityName and RecID onto a new
        /// RelayServices.Data.TcxClones.NotificationEventArgs without calling the cloner.
        /// ConfObject is assigned as the same object reference.
        /// </summary>
        private RelayServices.Data.TcxClones.NotificationEventArgs ConvertToTransactionArgs(NotificationEventArgs originalObject, TcxEventAction action)
        {
            // Created before the try block, so a non-null object is always returned, even when
            // copying fails.
            RelayServices.Data.TcxClones.NotificationEventArgs clonedObject = new RelayServices.Data.TcxClones.NotificationEventArgs();

            try
            {
                // The fields are copied in this order. If a later one throws, the fields already
                // set keep their values, and the partly filled object is still sent.
                clonedObject.ConfObject = originalObject.ConfObject;
                clonedObject.EntityName = originalObject.EntityName;
                clonedObject.RecID = originalObject.RecID;
            }
            catch (Exception)
            {
                // There's a chance a bogus notification event could come through and choke command execution members,
                // so we attempt to silently clone it and hope an exception doesn't occur.
            }

            return clonedObject;
        }
    }
}
