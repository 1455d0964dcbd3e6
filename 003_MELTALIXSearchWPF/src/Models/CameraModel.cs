/*
 * Plain data holder for a camera's name, identifier, thumbnail image, VCACapability value and two
 * license flags.
 */
using System.Windows.Media;

namespace MELTALIX.Search.WPF.Models
{
    public class CameraModel
    {
        public string Name { get; set; }
        public string CameraGuid { get; set; }
        public ImageSource Thumbnail { get; set; }
        public int VCACapability { get; set; }
        public bool HasSceneSearchLicense { get; set; }
        public bool HasReSearchLicense { get; set; }
    }
}
