/*
 * Connects to the VideoOS message communication service of the master site and routes three
 * message types. VCA capability requests and database query requests are each passed to a handler
 * that is set from outside, and that handler's result callback sends the JSON reply back to the
 * original sender. Current-state responses are forwarded to a CurrentStateResponseHandler. Each
 * time the connection becomes connected, a current-state request for the cameras is sent, and the
 * answer later arrives through the registered filter. The send methods use the connection without
 * a null check, so they depend on Init having succeeded and Close not having run yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Data;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;

namespace DeepSearchServer.Background.Core
{
    internal class DeepSearchMessageCommunication
    {
        private MessageCommunication _messageCommunication;
        private MELTALIX.Search.Query.VCACapsRequestHandler _vcaCapsRequestHandler;
        private DBQueryRequestHandler _dbQueryRequestHandler;
        private CurrentStateResponseHandler _currentStateMessageHandler;

        /// <summary>
        /// Holds the tokens returned by RegisterCommunicationFilter so that Close can unregister
        /// exactly those filters.
        /// </summary>
        private readonly List<object> _filterRegistrations = new List<object>();

        /// <summary>
        /// There is one lock per incoming message type. Messages of the same type are handled one
        /// at a time, while messages of different types can be processed in parallel.
        /// </summary>
        private readonly object _lockVCA = new object();
        private readonly object _lockDBQuery = new object();
        private readonly object _lockCurrentState = new object();

        /// <summary>
        /// These static filters select messages by id and are shared by every instance.
        /// </summary>
        public static CommunicationIdFilter FilterVCACapabilityRequest = new CommunicationIdFilter(QueryMessageId.VCACapabilityRequest);
        public static CommunicationIdFilter FilterDatabaseQueryRequest = new CommunicationIdFilter(QueryMessageId.QueryRequest);
        public static CommunicationIdFilter FilterProvideCurrentStateResponse = new CommunicationIdFilter(MessageCommunication.ProvideCurrentStateResponse);

        /// <summary>
        /// Setup runs only while no connection is stored, so a second call does nothing. Start has
        /// to come before Get for the same server id. If an exception is thrown after the
        /// connection field is assigned, later Init calls skip setup because the field is no longer
        /// null. Every failure is logged and swallowed.
        /// </summary>
        public void Init()
        {
            try
            {
                if (_messageCommunication == null)
                {
                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: start {EnvironmentManager.Instance.MasterSite.ServerId}");
                    MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
                    _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
                    _messageCommunication.ConnectionStateChangedEvent += MessageCommunication_ConnectionStateChangedEvent;

                    _filterRegistrations.Add(_messageCommunication.RegisterCommunicationFilter(OnVCACapabilityRequest, FilterVCACapabilityRequest));
                    _filterRegistrations.Add(_messageCommunication.RegisterCommunicationFilter(OnDatabaseQueryRequest, FilterDatabaseQueryRequest));

                    _filterRegistrations.Add(_messageCommunication.RegisterCommunicationFilter(OnProvideCurrentStateResponse, FilterProvideCurrentStateResponse));
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: connection failed: {e}");
            }
        }

        /// <summary>
        /// Unregisters each stored filter and detaches the event handler, then clears the field so
        /// a later Init can build everything again.
        /// </summary>
        public void Close()
        {
            if (_messageCommunication != null)
            {
                _filterRegistrations.ForEach(registration =>
                {
                    _messageCommunication.UnRegisterCommunicationFilter(registration);
                });
                _filterRegistrations.Clear();

                _messageCommunication.ConnectionStateChangedEvent -= MessageCommunication_ConnectionStateChangedEvent;
                _messageCommunication = null;
            }
        }

        /// <summary>
        /// A fresh current-state request is sent on every transition to connected, so camera states
        /// are refreshed after each reconnect.
        /// </summary>
        private void MessageCommunication_ConnectionStateChangedEvent(object sender, EventArgs e)
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: ConnectionState={_messageCommunication.IsConnected}");

            if (_messageCommunication.IsConnected)
            {
                SendProvideCurrentStateRequest();
            }
        }

        public void SetVCACapabilityRequestHandler(VCACapsRequestHandler handler)
        {
            _vcaCapsRequestHandler = handler;
        }

        /// <summary>
        /// Only non-empty string payloads are processed. The handler's callback is replaced on
        /// every request and bound to that request's sender. Holding _lockVCA keeps another VCA
        /// request from swapping the callback while HandleVCACapsRequestMessage runs.
        /// </summary>
        private object OnVCACapabilityRequest(Message message, FQID destination, FQID sender)
        {
            lock (_lockVCA)
            {
                // Process the message
                string messageData = message.Data as String;

                if (!string.IsNullOrEmpty(messageData))
                {
                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: OnVCACapabilityRequest from {sender.ToString()}, Messasge={messageData}");

                    Action<string> fireResultCallback = (jsonResponse => { SendVCACapabilityResponse(sender, jsonResponse); });

                    if (_vcaCapsRequestHandler != null)
                    {
                        _vcaCapsRequestHandler.FireResultCallback = fireResultCallback;
                        _vcaCapsRequestHandler.HandleVCACapsRequestMessage(messageData);
                    }
                }
            }
            // Returns null because the reply is not returned through the filter; it is sent
            // separately by TransmitMessage.
            return null;
        }

        /// <summary>
        /// If the connection is down, the reply is dropped without a log entry. Transmit errors are
        /// logged and not rethrown.
        /// </summary>
        private void SendVCACapabilityResponse(FQID destination, string jsonResponse)
        {
            if (_messageCommunication.IsConnected)
            {
                try
                {
                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $"MessageCommunication: Send VCACapabilityResponse: {jsonResponse}");

                    _messageCommunication.TransmitMessage(new Message(QueryMessageId.VCACapabilityResponse, jsonResponse), destination, null, null);
                }
                catch (Exception e)
                {
                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: Send VCACapabilityResponse failed {e}");
                }
            }
        }

        public void SetDBQueryRequestHandler(DBQueryRequestHandler handler)
        {
            _dbQueryRequestHandler = handler;
        }

        /// <summary>
        /// Follows the same callback pattern as VCA requests. In addition, the database folder is
        /// read again from settings on every request, so a changed path is picked up without a
        /// restart.
        /// </summary>
        private object OnDatabaseQueryRequest(Message message, FQID destination, FQID sender)
        {
            lock (_lockDBQuery)
            {
                // Process the message
                string messageData = message.Data as String;

                if (!string.IsNullOrEmpty(messageData))
                {
                    Action<string> fireResultCallback = (jsonResponse => { SendQueryResponse(sender, jsonResponse); });

                    if (_dbQueryRequestHandler != null)
                    {
                        string databaseFolder = DeepSearchSrvGlobals.GetDatabaseFolder();
                        _dbQueryRequestHandler.DatabaseFolder = databaseFolder;
                        _dbQueryRequestHandler.FireResultCallback = fireResultCallback;
                        _dbQueryRequestHandler.HandleQueryRequestMessage(messageData);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike VCA responses, query responses are only logged when sending fails.
        /// </summary>
        private void SendQueryResponse(FQID destination, string jsonResponse)
        {
            if (_messageCommunication.IsConnected)
            {
                try
                {
                    _messageCommunication.TransmitMessage(new Message(QueryMessageId.QueryResponse, jsonResponse), destination, null, null);
                }
                catch (Exception e)
                {
                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: Send QueryResponse failed {e}");
                }
            }
        }

        public void SetCurrentStateMessageHandler(CurrentStateResponseHandler handler)
        {
            _currentStateMessageHandler = handler;
        }

        /// <summary>
        /// Returns true only when the request was transmitted. It returns false when the connection
        /// is down, when no state handler is set, or when a MIPException is thrown; other exception
        /// types propagate to the caller.
        /// </summary>
        public bool SendProvideCurrentStateRequest()
        {
            if (_messageCommunication.IsConnected)
            {
                if (_currentStateMessageHandler != null)
                {
                    // Issue request
                    DeepSearchSrvConfig config = new DeepSearchSrvConfig();
                    var cameras = config.FindMELTALIXCameras() as List<Item>;
                    // Ids are object ids converted to strings, the same form that
                    // CurrentStateResponseHandler uses as dictionary keys.
                    string[] camera_ids = cameras.Select(cam => cam.FQID.ObjectId.ToString()).ToArray();

                    try
                    {
                        EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"MessageCommunication: Check provide current state. camera count: {cameras.Count}");

                        // The camera id array is the message payload, and no destination FQID is
                        // given. The matching response is delivered to
                        // OnProvideCurrentStateResponse.
                        _messageCommunication.TransmitMessage(new Message(MessageCommunication.ProvideCurrentStateRequest, camera_ids), null, null, null);

                        return true;
                    }
                    catch (MIPException)
                    {
                        EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"MessageCommunication: Unable to connect to EventServer's MessageCommunication service (default port 22333) - will retry later");
                    }
                }
            }

            return false;
        }

        private object OnProvideCurrentStateResponse(Message message, FQID destination, FQID sender)
        {
            lock (_lockCurrentState)
            {
                // A payload that is not a Collection<ItemState> is ignored, as is any response
                // that arrives before a handler is set.
                var itemStates = message.Data as System.Collections.ObjectModel.Collection<ItemState>;
                if (itemStates != null && _currentStateMessageHandler != null)
                {
                    _currentStateMessageHandler.HandleProvideCurrentStateResponse(itemStates);
                }
            }

            return null;
        }
    }
}
