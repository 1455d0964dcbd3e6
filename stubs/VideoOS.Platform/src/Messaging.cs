// Stand-in for the video-management host's SDK: messages posted in-process and message communication between endpoints of one process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId, object data) { MessageId = messageId; Data = data; }
        public string MessageId { get; }
        public object Data { get; }
    }

    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class CommunicationIdFilter
    {
        public CommunicationIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class DriverCommandData
    {
        public object SyncObject { get; set; }
        public string Command { get; set; }
        public string Parameter { get; set; }
    }

    public class DriverResponseData
    {
        public bool Success { get; set; }
        public string Response { get; set; }
        public object SyncObject { get; set; }
    }

    public class ItemState
    {
        public FQID FQID { get; set; }
        public string State { get; set; }
    }

    public static class MessageCommunicationManager
    {
        private static readonly ConcurrentDictionary<ServerId, MessageCommunication> Communications = new ConcurrentDictionary<ServerId, MessageCommunication>();

        /// <summary>This process's endpoint.</summary>
        public static FQID EndPointFQID { get; } = new FQID(new ServerId(Environment.MachineName), Guid.NewGuid(), Guid.Empty, FolderType.No);

        /// <summary>
        /// Unlike the real SDK, which connects to the event server over the network, Start here
        /// only creates an in-process endpoint for the server id. A second call with the same id
        /// keeps the existing endpoint.
        /// </summary>
        public static void Start(ServerId serverId)
        {
            Communications.GetOrAdd(serverId, id => new MessageCommunication());
        }

        public static MessageCommunication Get(ServerId serverId)
        {
            if (!Communications.TryGetValue(serverId, out var communication))
                throw new MIPException("MessageCommunication not started for " + serverId);
            return communication;
        }
    }

    /// <summary>Passes messages between the endpoints of this process; the current-state request is answered as the event server would.</summary>
    public class MessageCommunication
    {
        public const string ProvideCurrentStateRequest = "ProvideCurrentStateRequest";
        public const string ProvideCurrentStateResponse = "ProvideCurrentStateResponse";

        private readonly MessageQueue _queue = new MessageQueue();

        internal MessageCommunication()
        {
            // The connection comes up a moment after the start, as a network connection would.
            Task.Delay(200).ContinueWith(t =>
            {
                IsConnected = true;
                ConnectionStateChangedEvent?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsConnected { get; private set; }

        public event EventHandler ConnectionStateChangedEvent;

        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter) => _queue.Register(receiver, filter.MessageId);

        public void UnRegisterCommunicationFilter(object registration) => _queue.UnRegister(registration);

        public void WaitForCommunicationFilterRegistration(CommunicationIdFilter filter, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!_queue.IsRegistered(filter.MessageId))
            {
                if (watch.Elapsed > timeout)
                    throw new MIPException("Communication filter not registered: " + filter.MessageId);
                Thread.Sleep(20);
            }
        }

        public void TransmitMessage(Message message, FQID destinationEndpoint, FQID destinationObject, FQID sender)
        {
            if (!IsConnected)
                throw new MIPException("MessageCommunication is not connected");
            _queue.Post(message, destinationObject, sender ?? MessageCommunicationManager.EndPointFQID);
            if (message.MessageId == ProvideCurrentStateRequest)
            {
                var states = Configuration.Instance.Host.CameraStates(message.Data as IEnumerable<string>);
                _queue.Post(new Message(ProvideCurrentStateResponse, states), sender, null);
            }
        }
    }

    /// <summary>Delivers posted messages, in order, on one thread to the receivers registered for their id.</summary>
    internal class MessageQueue
    {
        private class Registration
        {
            public MessageReceiver Receiver;
            public string MessageId;
        }

        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly BlockingCollection<Action> _pending = new BlockingCollection<Action>();

        public MessageQueue()
        {
            new Thread(() =>
            {
                foreach (var deliver in _pending.GetConsumingEnumerable())
                    deliver();
            }) { IsBackground = true, Name = "Message delivery" }.Start();
        }

        public object Register(MessageReceiver receiver, string messageId)
        {
            var registration = new Registration { Receiver = receiver, MessageId = messageId };
            lock (_registrations) _registrations.Add(registration);
            return registration;
        }

        public void UnRegister(object registration)
        {
            lock (_registrations) _registrations.Remove(registration as Registration);
        }

        public bool IsRegistered(string messageId)
        {
            lock (_registrations) return _registrations.Any(r => r.MessageId == messageId);
        }

        public void Post(Message message, FQID destination, FQID sender)
        {
            _pending.Add(() =>
            {
                List<Registration> receivers;
                lock (_registrations) receivers = _registrations.Where(r => r.MessageId == message.MessageId).ToList();
                foreach (var registration in receivers)
                {
                    try
                    {
                        registration.Receiver(message, destination, sender);
                    }
                    catch (Exception e)
                    {
                        EnvironmentManager.Instance.Log(true, "Messaging", $"Receiver of {message.MessageId} failed: {e}");
                    }
                }
            });
        }
    }
}
