/// \file RemoteFocusCgiDriverCmder.cs
using System;
using System.Collections.Generic;
using System.Timers;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;

namespace MELTALIX.MIP.Utils.DriverCommand
{
    /// <summary>
    /// Represents a class that handles the remote focus CGI driver commands.
    /// </summary>
    public class RemoteFocusCgiDriverCmder
    {
        /// <summary>
        /// Token returned by RegisterReceiver; it is needed to unregister in Close, and
        /// IsRemoteFocusTypeValid treats null as "not initialized or already closed" and sends
        /// nothing.
        /// </summary>
        private object _cameraMessageReceiver;
        /// <summary>
        /// Last motor status parsed from a "Get focus status" reply; CalculatePosition reads its
        /// current positions and start/end limits, and Start replaces it with a fresh instance for
        /// each camera.
        /// </summary>
        private RemoteFocusZoomStatus _remoteFocusZoomStatus;
        private Item _cameraItem;
        private int _channelNumber;
        private Timer _statusTimer;
        private bool _isSupportRemoteFocus;
        /// <summary>
        /// Set once a status reply has been parsed; together with _isSupportRemoteFocus it decides
        /// when the UI is told to show the controls.
        /// </summary>
        private bool _hasRemoteFocusSettings;
        /// <summary>
        /// Ensures OnRemoteFocusVisibilityResponse fires only once per Start; Start resets it when
        /// the camera changes.
        /// </summary>
        private bool _isUIUpdated;

        /// <summary>
        /// Gets or sets the action to be invoked when the remote focus visibility response is received.
        /// The action takes an Item object and a boolean indicating whether the remote focus feature is visible.
        /// </summary>
        public Action<Item, bool> OnRemoteFocusVisibilityResponse;

        /// <summary>
        /// Gets or sets the zoom speed value.
        /// </summary>
        /// <value>
        /// An integer between 1 and 7 that represents the speed of the zoom feature.
        /// </value>
        public int ZoomSpeed
        {
            get { return _zoomSpeed; }
            set
            {
                // Values outside 1..7 are ignored silently, so the previous speed (4 by default)
                // stays in effect.
                if (value >= 1 && value <= 7)
                {
                    _zoomSpeed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the speed of the focus feature.
        /// </summary>
        /// <value>
        /// An integer between 1 and 11 that represents the speed of the focus feature.
        /// </value>
        public int FocusSpeed
        {
            get { return _focusSpeed; }
            set
            {
                // Values outside 1..11 are ignored silently, keeping the previous speed (6 by
                // default).
                if (value >= 1 && value <= 11)
                {
                    _focusSpeed = value;
                }
            }
        }

        private int _zoomSpeed = 4;

        private int _focusSpeed = 6;

        /// <summary>
        /// Initializes a new instance of the RemoteFocusCgiDriverCmder class.
        /// </summary>
        public RemoteFocusCgiDriverCmder()
        {

        }

        /// <summary>
        /// Initializes the remote focus CGI driver command.
        /// </summary>
        public void Init()
        {
            // Only "Control.DriverResponse" messages reach OnDriverResponse, which are the replies
            // to the "Control.DriverCommand" messages posted by this class.
            _cameraMessageReceiver = EnvironmentManager.Instance.RegisterReceiver(
                OnDriverResponse,
                new MessageIdFilter("Control.DriverResponse"));

            // Fires every 1000 ms on a thread-pool thread and repeats because AutoReset is true;
            // each tick polls the motor status.
            _statusTimer = new Timer(1000);
            _statusTimer.Elapsed += OnStatusTimerElapsed;
            _statusTimer.AutoReset = true;
            _statusTimer.Start();
        }

        /// <summary>
        /// Closes the remote focus CGI driver command.
        /// </summary>
        public void Close()
        {
            // After this the receiver is null, so later commands are rejected by
            // IsRemoteFocusTypeValid, and Start returns early because the timer is null.
            EnvironmentManager.Instance.UnRegisterReceiver(_cameraMessageReceiver);
            _cameraMessageReceiver = null;
            _statusTimer.Elapsed -= OnStatusTimerElapsed;
            _statusTimer.Stop();
            _statusTimer = null;
        }

        /// <summary>
        /// Starts the RemoteFocusCgiDriverCmder with the specified camera item.
        /// </summary>
        /// <param name="cameraItem">The camera item to be used.</param>
        public void Start(Item cameraItem)
        {
            // Init must run first; without the timer there is nothing to poll with, so the call
            // does nothing.
            if (_statusTimer == null || cameraItem == null)
            {
                return;
            }

            // Polling pauses while the camera, channel and status fields are replaced, so new
            // ticks do not query a half-switched camera.
            _statusTimer.Stop();

            _cameraItem = cameraItem;
            Camera camera = new Camera(_cameraItem.FQID);
            // The channel read from the camera configuration becomes the "channel=" value in every
            // remotefocus.cgi request.
            _channelNumber = camera.Channel;
            _isUIUpdated = false;
            _isSupportRemoteFocus = false;
            _hasRemoteFocusSettings = false;
            _remoteFocusZoomStatus = new RemoteFocusZoomStatus();

            _statusTimer.Start();
            // The capability request goes out after polling restarts, so its reply and the first
            // status reply can arrive in either order; OnDriverResponse handles both orders.
            GetCapabilityCgiParam(_cameraItem, "Get capability");
        }

        /// <summary>
        /// Returns false before Init or after Close, for a null item, and for any type that is not
        /// a key of RemoteFocusParams; so "Get capability" must be a key there for the capability
        /// request to be sent.
        /// </summary>
        private bool IsRemoteFocusTypeValid(Item cameraItem, string remoteFocusType)
        {
            if (_cameraMessageReceiver == null)
            {
                return false;
            }

            if (cameraItem == null)
            {
                return false;
            }

            if (!RemoteFocusCgiDriverCommandType.RemoteFocusParams.ContainsKey(remoteFocusType))
            {
                return false;
            }

            return true;
        }

        private void GetCapabilityCgiParam(Item cameraItem, string remoteFocusType)
        {
            if (!IsRemoteFocusTypeValid(cameraItem, remoteFocusType))
            {
                return;
            }

            // The sync object travels with the command and comes back in the response, letting
            // OnDriverResponse match the reply to the camera and command type.
            var syncObject = new RemoteFocusCgiDriverSyncObject() { Item = cameraItem, CommandType = remoteFocusType };
            var driverCommandData = new DriverCommandData()
            {
                SyncObject = syncObject,
                Command = "GET:cgi-bin/admin/getparam.cgi",
                Parameter = "capability_remotefocus"
            };
            EnvironmentManager.Instance.PostMessage(new Message("Control.DriverCommand", driverCommandData), cameraItem.FQID);
        }

        /// <summary>
        /// Retrieves the remote focus CGI parameters for the specified camera item and remote focus type.
        /// </summary>
        /// <param name="cameraItem">The camera item for which to retrieve the remote focus CGI parameters.</param>
        /// <param name="remoteFocusType">The type of remote focus for which to retrieve the CGI parameters.</param>
        public void GetRemoteFocusCgiParam(Item cameraItem, string remoteFocusType)
        {
            if (!IsRemoteFocusTypeValid(cameraItem, remoteFocusType))
            {
                return;
            }

            // An indexer lookup is safe here because IsRemoteFocusTypeValid has already confirmed
            // the key exists.
            var remoteFocusParam = RemoteFocusCgiDriverCommandType.RemoteFocusParams[remoteFocusType];
            var parameterList = new List<string>();
            parameterList.Add(String.Format("channel={0}", _channelNumber));

            if (!String.IsNullOrEmpty(remoteFocusParam.function))
            {
                parameterList.Add("function=" + remoteFocusParam.function);
            }

            if (!String.IsNullOrEmpty(remoteFocusParam.direction))
            {
                parameterList.Add("direction=" + remoteFocusParam.direction);
                // Only "direct" moves carry an absolute target; for example a zoom-in with
                // calculated position 557 on channel 0 gives
                // "channel=0&function=zoom&direction=direct&position=557".
                if (remoteFocusParam.direction == "direct")
                {
                    if (remoteFocusParam.function == "zoom" || remoteFocusParam.function == "focus")
                    {
                        int position = CalculatePosition(remoteFocusType);
                        // int.MinValue means the type matched none of the four move cases, so the
                        // request is sent without a position.
                        if (position != int.MinValue)
                        {
                            parameterList.Add(String.Format("position={0}", position));
                        }
                    }
                }
            }

            var syncObject = new RemoteFocusCgiDriverSyncObject() { Item = cameraItem, CommandType = remoteFocusType };
            var driverCommandData = new DriverCommandData()
            {
                SyncObject = syncObject,
                Command = "GET:cgi-bin/admin/remotefocus.cgi",
                Parameter = String.Join("&", parameterList)
            };
            EnvironmentManager.Instance.PostMessage(new Message("Control.DriverCommand", driverCommandData), cameraItem.FQID);

            // Every command except the status poll itself restarts polling if an earlier failed,
            // empty or fully disabled status reply stopped it.
            if (remoteFocusType != "Get focus status" && !_statusTimer.Enabled)
            {
                _statusTimer.Start();
            }
        }

        /// <summary>
        /// Runs for every driver response in the environment, not only this class's commands.
        /// </summary>
        private object OnDriverResponse(Message message, FQID destination, FQID sender)
        {
            var data = (DriverResponseData)message.Data;
            if (data == null)
            {
                return null;
            }

            // Responses to other components' commands give null here and skip straight to the
            // visibility check.
            var syncObject = data.SyncObject as RemoteFocusCgiDriverSyncObject;
            if (syncObject != null)
            {
                // Reference comparison: replies for a camera that was active before the last Start
                // are dropped.
                if (syncObject.Item != _cameraItem)
                {
                    return null;
                }
                // A failed or empty status reply stops polling; the next move command restarts it.
                if (!data.Success)
                {
                    if (syncObject.CommandType == "Get focus status")
                    {
                        _statusTimer.Stop();
                    }
                }
                else if (String.IsNullOrEmpty(data.Response))
                {
                    if (syncObject.CommandType == "Get focus status")
                    {
                        _statusTimer.Stop();
                    }
                }
                else if (syncObject.CommandType == "Get focus status")
                {
                    _hasRemoteFocusSettings = true;
                    _remoteFocusZoomStatus = RemoteFocusCgiDriverResponseParser.ParseRemoteFocusZoomStatus(data.Response);
                    // When the camera reports neither zoom nor focus enabled, polling stops, but
                    // the UI may still be told to show the controls because
                    // _hasRemoteFocusSettings is already true.
                    if (!_remoteFocusZoomStatus.FocusEnable && !_remoteFocusZoomStatus.ZoomEnable)
                    {
                        _statusTimer.Stop();
                    }
                }
                else if (syncObject.CommandType == "Get capability")
                {
                    _isSupportRemoteFocus = RemoteFocusCgiDriverResponseParser.ParseGetParameter(data.Response);
                }
            }

            // Visibility is only ever reported as true, and only after both capability and status
            // replies succeeded for the current camera.
            if (!_isUIUpdated && _isSupportRemoteFocus && _hasRemoteFocusSettings)
            {
                OnRemoteFocusVisibilityResponse?.Invoke(_cameraItem, true);
                _isUIUpdated = true;
            }

            return null;
        }

        private static int Clamp(int value, int min, int max)
        {
            // For example value 1050 with range 0..1000: Math.Min gives 1000, Math.Max(0, 1000)
            // returns 1000.
            return Math.Max(min, Math.Min(value, max));
        }

        /// <summary>
        /// Returns an absolute motor target one step from the current position, with the step equal
        /// to the motor range times speed/max-speed divided by ten.
        /// </summary>
        private int CalculatePosition(string remoteFocusType)
        {
            int position = int.MinValue;
            // Dividing by 10 means one step at the highest speed moves a tenth of the full range.
            float timeSeconds = 10.0f;
            int zoomRange = _remoteFocusZoomStatus.ZoomMotorEnd - _remoteFocusZoomStatus.ZoomMotorStart;
            int focusRange = _remoteFocusZoomStatus.FocusMotorEnd - _remoteFocusZoomStatus.FocusMotorStart;

            switch (remoteFocusType)
            {
                case "Zoom in":
                    // Example: start 0, end 1000, current 500, ZoomSpeed 4: 1000*(4/7.0)=571.43,
                    // /10=57.14, truncated to 57, target 557; "Zoom out" gives 443.
                    position = _remoteFocusZoomStatus.ZoomMotor + (int)((zoomRange * (ZoomSpeed / 7.0)) / timeSeconds);
                    position = Clamp(position, _remoteFocusZoomStatus.ZoomMotorStart, _remoteFocusZoomStatus.ZoomMotorEnd);
                    break;
                case "Zoom out":
                    position = _remoteFocusZoomStatus.ZoomMotor - (int)((zoomRange * (ZoomSpeed / 7.0)) / timeSeconds);
                    position = Clamp(position, _remoteFocusZoomStatus.ZoomMotorStart, _remoteFocusZoomStatus.ZoomMotorEnd);
                    break;
                case "Far focus":
                    // Example: focus range 2000, FocusSpeed 6: 2000*(6/11.0)=1090.9, /10=109.09,
                    // truncated to 109 steps from the current focus position.
                    position = _remoteFocusZoomStatus.FocusMotor + (int)((focusRange * (FocusSpeed / 11.0)) / timeSeconds);
                    position = Clamp(position, _remoteFocusZoomStatus.FocusMotorStart, _remoteFocusZoomStatus.FocusMotorEnd);
                    break;
                case "Near focus":
                    position = _remoteFocusZoomStatus.FocusMotor - (int)((focusRange * (FocusSpeed / 11.0)) / timeSeconds);
                    // Clamping keeps the target inside the start/end limits reported by the
                    // camera, so repeated moves stop at the ends.
                    position = Clamp(position, _remoteFocusZoomStatus.FocusMotorStart, _remoteFocusZoomStatus.FocusMotorEnd);
                    break;
                default:
                    position = int.MinValue;
                    break;
            }

            return position;
        }

        private void OnStatusTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick polls the camera selected by the latest Start; replies update
            // _remoteFocusZoomStatus for later moves.
            GetRemoteFocusCgiParam(_cameraItem, "Get focus status");
        }
    }
}
