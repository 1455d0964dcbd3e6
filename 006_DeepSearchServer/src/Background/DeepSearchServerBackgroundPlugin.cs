using System;
using System.Collections.Generic;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Background;

using Core = DeepSearchServer.Background.Core;

namespace DeepSearchServer.Background
{
    /// <summary>
    /// Extension of VideoOS.Platform.BackgroundPlugin - This is run once for each Environment,
    /// e.g. Recording Server, Event Server, Mobile Server etc.
    /// In principle this class may run as a process by itself.
    /// It is possible to send messages from this plugin to other plugins.
    /// This class is optional for a VideoOS plugin to have - it is not used in most simple plugins - but it can be handy when a plugin will
    /// just work in background mode. To receive background plugin messages see the WorkSpacePlugin class.
    /// </summary>
    public class DeepSearchServerBackgroundPlugin : BackgroundPlugin
    {
        private bool _stop = false;
        private Thread _thread;
        private Thread _checkConfigurationThread;
        private Thread _checkCameraStatusThread;

        private Core.DeepSearchSrvAgent _agent = new Core.DeepSearchSrvAgent();

        #region implement BackgroundPlugin

        /// <summary>
        /// Override to specify a background plugin Id -
        /// </summary>
        public override Guid Id
        {
            get { return DeepSearchServerDefinition.DeepSearchServerBackgroundPluginId; }
        }

        /// <summary>
        /// Override to specify a background plugin name -
        /// </summary>
        public override string Name
        {
            get { return @"DeepSearchServer BackgroundPlugin"; }
        }

        /// <summary>
        /// Initialize any member variables or start processing threads
        /// </summary>
        public override void Init()
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "Plugin init.");

            _agent.Init();

            _stop = false;
            _thread = new Thread(Run);
            _thread.Name = "DeepSearchServer Background Thread";
            _thread.Start();

            _checkConfigurationThread = new Thread(CheckConfiguration);
            _checkConfigurationThread.Name = "DeepSearchServer Configuration Thread";
            _checkConfigurationThread.Start();

            _checkCameraStatusThread = new Thread(CameraStatusThread);
            _checkCameraStatusThread.Name = "DeepSearchServer CameraStatus Thread";
            _checkCameraStatusThread.Start();
        }

        /// <summary>
        /// Stop all processing and close and dispose any resources
        /// </summary>
        public override void Close()
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "Plugin closing...");
            _stop = true;
            _agent.Close();
        }

        /// <summary>
        /// Specify that this background plugin should run on the Recording Server type of environment.
        /// </summary>
        public override List<EnvironmentType> TargetEnvironments
        {
            get { return new List<EnvironmentType>() { EnvironmentType.RecordingServer }; }
        }

        #endregion implement BackgroundPlugin

        private void Run()
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"Background thread: Now starting...");
            int loop = 0;
            int interval = 60; // seconds

            while (_stop == false)
            {
                if (loop % interval == 0)
                {
                    if (_agent.CreateTodayDatabase() == false)
                    {
                        return;
                    }

                    var end = DateTimeOffset.UtcNow;
                    var begin = new DateTimeOffset(end.UtcDateTime.AddMinutes(-1));

                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $@"Background thread: Get object meta from {begin} to {end}");
                    _agent.GetObjectMetaFromCamera(begin, end);

                    loop = 0;
                }

                loop++;
                Thread.Sleep(1000);
            }

            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"Background thread: Now stopped.");

            _thread = null;
        }

        private void CheckConfiguration()
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"Config thread: Now starting...");
            int loop = 0;
            int interval = 60; // seconds

            while (_stop == false)
            {
                if (loop % interval == 0)
                {
                    _agent.DeleteDatabase();
                    _agent.CollectMetadataSources();
                    _agent.GetCameraVCACapabilityFromCamera();

                    loop = 0;
                }

                loop++;
                Thread.Sleep(1000);
            }

            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"Config thread: Now stopped.");

            _checkConfigurationThread = null;
        }

        private void CameraStatusThread()
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"CameraStatus thread: Now starting...");

            while (_stop == false)
            {
                bool isCollected = _agent.CollectCameraStatus();
                if (isCollected == false)
                {
                    Thread.Sleep(5000); // 5 seconds
                }
                else
                {
                    Thread.Sleep(30000); // 30 seconds
                }
            }

            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, @"CameraStatus thread: Now stopped.");

            _checkCameraStatusThread = null;
        }
    }
}
