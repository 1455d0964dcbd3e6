/*
 * Plain data holders for camera configuration rows and for the grid that lists them, with no logic
 * beyond defaults.
 */
using System.Collections.Generic;

namespace MELTALIX.Search.WPF.Models
{
    public class CameraConfigDataModel
    {
        public string Name { get; set; }
        public string CameraGuid { get; set; }
        public string Features { get; set; }
        public bool IsRecordingActive { get; set; } = false;
    }

    public class CameraConfigDataGridModel
    {
        /// <summary>
        /// Left null by the constructor until assigned.
        /// </summary>
        public List<CameraConfigDataModel> Cameras { get; set; }
        public CameraConfigDataGridModel()
        {
        }
    }
}
