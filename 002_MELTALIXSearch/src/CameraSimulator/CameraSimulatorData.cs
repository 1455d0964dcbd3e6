/*
 * Loads a list of metadata file paths from a JSON config beside the running assembly and hands
 * them out in round-robin order. Initialize must succeed before GetNextCameraSimulatorPath returns
 * paths; until then it returns an empty string.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MELTALIX.Search.CameraSimulator
{
    public class CameraSimulatorData
    {
        public String MetadataPath { get; set; }
    }

    public class CameraSimulatorDatas
    {
        private int currentIndex = 0;
        public List<CameraSimulatorData> MetadataSource { get; set; }

        /// <summary>
        /// Cycles by index modulo the count, so with three sources the calls return sources 0, 1,
        /// 2, then 0 again.
        /// </summary>
        public String GetNextCameraSimulatorPath()
        {
            return MetadataSource[currentIndex++ % MetadataSource.Count].MetadataPath;
        }
    }

    public class CameraSimulator
    {
        public bool IsInitialized
        {
            get
            {
                return this.m_bInit;
            }
        }

        public String ConfigFileName { get; set; } = "Config.json";

        private CameraSimulatorDatas m_cameraSimulatorDatas = null;
        private bool m_bInit = false;

        /// <summary>
        /// Each call resets state and rebuilds the list, copying only MetadataPath, so the rotation
        /// restarts at the first source. It returns true only when the config file exists, parses
        /// and lists at least one source. A missing or unreadable file, or one without
        /// MetadataSource, returns false.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                m_bInit = false;
                m_cameraSimulatorDatas = null;

                string fileName = ConfigFileName;
                string rootDetectPath = Path.GetDirectoryName(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (!(rootDetectPath is null)) {
                    string rootPath = Path.Combine(rootDetectPath, fileName);
                    if (File.Exists(rootPath))
                    {
                        var sourceData = JsonConvert.DeserializeObject<CameraSimulatorDatas>(System.IO.File.ReadAllText(rootPath));

                        var metadataSource = sourceData.MetadataSource.Select(item => new CameraSimulatorData {MetadataPath = item.MetadataPath}).ToList();
                        m_cameraSimulatorDatas = new CameraSimulatorDatas
                        {
                            MetadataSource = metadataSource
                        };

                        m_bInit = m_cameraSimulatorDatas != null && m_cameraSimulatorDatas.MetadataSource.Count > 0;
                        return m_bInit;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public String GetNextCameraSimulatorPath()
        {
            if (!m_bInit)
            {
                return String.Empty;
            }

            return m_cameraSimulatorDatas.GetNextCameraSimulatorPath();
        }
    }
}
