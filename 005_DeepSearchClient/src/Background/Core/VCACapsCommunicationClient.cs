/*
 * Requests VCA capability values for cameras from a server over the platform's message
 * communication and reports each answer through an event. Connect starts the message channel for
 * the master site and registers a filter for capability-response messages.
 * WaitForCommunicationFilterRegistration must then succeed, because GetVCACaps refuses to send
 * until it has. Replies arrive separately in OnResponseMessage, which raises
 * OnVCACapabilityResponse once per camera result. Disconnect removes the handler and filter and
 * clears both the channel and the registration flag, so a later Connect sets everything up again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MELTALIX.Search.QueryMessage;
using VideoOS.Platform.Messaging;

namespace DeepSearchClient.Background.Core
{
    internal class VCACapsCommunicationClient
    {
        private MessageCommunication _messageCommunication;
        private object _filterRegistration;
        private readonly CommunicationIdFilter _communicationIdFilter = new CommunicationIdFilter(QueryMessageId.VCACapabilityResponse);
        /// <summary>
        /// Set only by WaitForCommunicationFilterRegistration and cleared by Disconnect; GetVCACaps
        /// checks it before sending.
        /// </summary>
        private bool _isMessageCommunicationRegistered = false;

        /// <summary>
        /// Raised with the camera ID and its capability value, once for each result in a response.
        /// </summary>
        public event Action<string, int> OnVCACapabilityResponse;

        public VCACapsCommunicationClient()
        {

        }

        public bool IsConnected { get => _messageCommunication != null && _messageCommunication.IsConnected; }

        public bool Connect()
        {
            try
            {
                // A second Connect while a channel is held skips setup and returns true, so the
                // filter is not registered twice.
                if (_messageCommunication == null)
                {
                    MessageCommunicationManager.Start(VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId);

                    _messageCommunication = MessageCommunicationManager.Get(VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId);
                    _messageCommunication.ConnectionStateChangedEvent += new EventHandler(MessageCommunication_ConnectionStateChangedEvent);

                    _filterRegistration = _messageCommunication.RegisterCommunicationFilter(OnResponseMessage, _communicationIdFilter);
                }
            }
            catch (Exception)
            {
                // Any exception during start, lookup or registration is swallowed and reported
                // only as false.
                return false;
            }

            return true;
        }

        public bool Disconnect()
        {
            if (_messageCommunication != null)
            {
                _messageCommunication.ConnectionStateChangedEvent -= MessageCommunication_ConnectionStateChangedEvent;
                // Uses the handle stored by Connect; Disconnect returns true whether or not a
                // channel existed.
                _messageCommunication.UnRegisterCommunicationFilter(_filterRegistration);
                _messageCommunication = null;
                _filterRegistration = null;

                _isMessageCommunicationRegistered = false;
            }

            return true;
        }

        public void WaitForCommunicationFilterRegistration()
        {
            if (_isMessageCommunicationRegistered)
                return;

            try
            {
                // 5 × TicksPerSecond (10,000,000) gives a five-second timeout.
                var timeoutValue = new TimeSpan(5 * TimeSpan.TicksPerSecond);
                // Called before Connect, this throws on the null channel; the catch leaves the
                // flag false.
                _messageCommunication.WaitForCommunicationFilterRegistration(_communicationIdFilter, timeoutValue);
                _isMessageCommunicationRegistered = true;
            }
            catch (Exception)
            {
                _isMessageCommunicationRegistered = false;
            }
        }

        public bool GetVCACaps(List<string> cameraIds)
        {
            // Sending needs a channel, a confirmed filter registration and a live connection;
            // without any of them nothing is sent.
            if (_messageCommunication == null || _isMessageCommunicationRegistered == false || _messageCommunication.IsConnected == false)
                return false;

            var vcaCapsRequestData = new VCACapsRequestData();
            vcaCapsRequestData.CameraIds = cameraIds;


            string requestData = JsonConvert.SerializeObject(vcaCapsRequestData);
            try
            {
                // The reply is not returned here; it arrives later through OnResponseMessage.
                _messageCommunication.TransmitMessage(new VideoOS.Platform.Messaging.Message(QueryMessageId.VCACapabilityRequest, requestData), null, null, MessageCommunicationManager.EndPointFQID);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        private void MessageCommunication_ConnectionStateChangedEvent(object sender, EventArgs e)
        {
            Trace.WriteLine(String.Format("ConnectionState={0}", _messageCommunication.IsConnected));
        }

        private object OnResponseMessage(VideoOS.Platform.Messaging.Message message, VideoOS.Platform.FQID destination, VideoOS.Platform.FQID sender)
        {
            // Payloads that are not strings, or are empty, are ignored.
            string responseData = message.Data as string;
            if (string.IsNullOrEmpty(responseData))
                return null;

            var vcaCapsResponseData = JsonConvert.DeserializeObject<VCACapsResponseData>(responseData);

            foreach (var vcaCapResultData in vcaCapsResponseData.Results)
            {
                // Each result is read by the keys CameraId and Capability; Convert.ToInt32 turns a
                // JSON number such as 3 into 3.
                var cameraId = (string)vcaCapResultData["CameraId"];
                var vcaCapability = Convert.ToInt32(vcaCapResultData["Capability"]);

                OnVCACapabilityResponse?.Invoke(cameraId, vcaCapability);
            }

            return null;
        }
    }
}
