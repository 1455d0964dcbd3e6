using System;
using System.Collections.Generic;

using MELTALIX.Search.CameraDriver;

using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace MELTALIX.MIP.Utils.DriverCommand
{
    /// <summary>
    /// Asks cameras through the recording server's driver ("Control.DriverCommand") for their VCA capability and reports it
    /// as 0 = None, 1 = Essential (object search), 2 = Premium (object search with attributes).
    /// </summary>
    public class CameraDriverCmder
    {
        private const string GetVCACapabilityCommand = "GET:VCA/Capability";

        // The driver hands this back with the response; a bare Item would be taken for object metadata by other receivers.
        private class CapabilitySyncObject
        {
            public Item Item;
        }

        public event Action<Item, int> OnVCACapabilityEvent;

        private readonly List<object> _messageReceivers = new List<object>();

        public void RegisterDriverReceiver()
        {
            _messageReceivers.Add(EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(OnDriverResponse),
                new MessageIdFilter("Control.DriverResponse")));
        }

        public void UnRegisterDriverReceiver()
        {
            foreach (var messageReceiver in _messageReceivers)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(messageReceiver);
            }

            _messageReceivers.Clear();
        }

        public void GetCapabilityVCA(Item cameraItem)
        {
            var driverCommandData = new DriverCommandData
            {
                SyncObject = new CapabilitySyncObject { Item = cameraItem },
                Command = GetVCACapabilityCommand,
                Parameter = ""
            };
            EnvironmentManager.Instance.PostMessage(new Message("Control.DriverCommand", driverCommandData), cameraItem.FQID);
        }

        private object OnDriverResponse(Message message, FQID destination, FQID sender)
        {
            var responseData = message.Data as DriverResponseData;
            var syncObject = responseData?.SyncObject as CapabilitySyncObject;

            // An unanswered request keeps the capability known so far.
            if (syncObject == null || !responseData.Success || string.IsNullOrEmpty(responseData.Response))
                return null;

            var features = VCAPackage.CheckFeatures(VCAPackage.ParseVCACapabilityResponse(responseData.Response), VCAPackage.Functions.None);
            int capability = features.HasFlag(VCAPackage.Features.AttributeSearch) ? 2 : features.HasFlag(VCAPackage.Features.SceneSearch) ? 1 : 0;

            OnVCACapabilityEvent?.Invoke(syncObject.Item, capability);
            return null;
        }
    }
}
