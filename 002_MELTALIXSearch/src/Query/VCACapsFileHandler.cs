/*
 * The VCA capability of each camera, kept in a JSON file so it lasts across restarts: Init reads
 * the file, every change writes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// The capability of one camera.
    /// </summary>
    public class VCACapability
    {
        public string CameraId { get; set; }
        public int Capability { get; set; }
    }

    /// <summary>
    /// VCACapsFileHandler
    /// </summary>
    public class VCACapsFileHandler
    {
        /// <summary>
        /// The file the capabilities are kept in.
        /// </summary>
        public string FilePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MELTALIX Inc", "Milestone", "VCACapabilities.json");

        /// <summary>
        /// A copy of the known capabilities.
        /// </summary>
        public List<VCACapability> VCACapabilities
        {
            get { lock (_lock) { return _capabilities.Select(pair => new VCACapability { CameraId = pair.Key, Capability = pair.Value }).ToList(); } }
        }

        /// <summary>
        /// Read the capabilities kept in the file.
        /// </summary>
        public void Init()
        {
            lock (_lock)
            {
                _capabilities.Clear();
                try
                {
                    if (File.Exists(FilePath))
                    {
                        foreach (var capability in JsonConvert.DeserializeObject<List<VCACapability>>(File.ReadAllText(FilePath)) ?? new List<VCACapability>())
                        {
                            _capabilities[capability.CameraId] = capability.Capability;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Write the capabilities to the file.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                Save();
            }
        }

        /// <summary>
        /// The capability of the camera, -1 when unknown.
        /// </summary>
        public int GetCapability(string cameraId)
        {
            lock (_lock)
            {
                return _capabilities.TryGetValue(cameraId, out int capability) ? capability : -1;
            }
        }

        public void SetCapability(string cameraId, int capability)
        {
            lock (_lock)
            {
                _capabilities[cameraId] = capability;
                Save();
            }
        }

        public void RemoveCapability(string cameraId)
        {
            lock (_lock)
            {
                if (_capabilities.Remove(cameraId))
                {
                    Save();
                }
            }
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(VCACapabilities));
            }
            catch (Exception)
            {
            }
        }

        private readonly Dictionary<string, int> _capabilities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
    }
}
