/*
 * The cameras to search. VCACapability is what the chosen object type needs (SearchCriteriaData.VCACapability):
 * a camera of lower capability can't be picked and is unpicked. Picking or unpicking a camera
 * raises "SelectedGuids".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    /// <summary>
    /// One camera row in the selection list; IsEnabled says whether its capability reaches the one
    /// needed, and its setter raises the change notification even when the value is unchanged.
    /// </summary>
    public class CameraItemViewModel : SelectableItemViewModel
    {
        private bool _isEnabled = true;

        public CameraModel Camera { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }

    public class CameraSelectionViewModel : ViewModelBase
    {
        private int _vcaCapability;

        public ObservableCollection<CameraItemViewModel> Cameras { get; } = new ObservableCollection<CameraItemViewModel>();

        public List<string> SelectedGuids
        {
            // The IsEnabled check leaves out a disabled camera even if IsSelected is set on it
            // later.
            get { return Cameras.Where(c => c.IsSelected && c.IsEnabled).Select(c => c.Camera.CameraGuid).ToList(); }
        }

        public int VCACapability
        {
            get => _vcaCapability;
            set
            {
                _vcaCapability = value;
                // Rechecks every camera against the new need: if 2 is needed, a camera of 1 is
                // disabled and unpicked while a camera of 3 stays enabled. An unpick here reaches
                // SelectedGuids through Camera_PropertyChanged.
                foreach (var camera in Cameras)
                    UpdateEnabled(camera);
                OnPropertyChanged(nameof(VCACapability));
            }
        }

        public void ClearCameraList()
        {
            // Handlers are detached first, so removed items no longer raise SelectedGuids on this
            // model.
            foreach (var camera in Cameras)
                camera.PropertyChanged -= Camera_PropertyChanged;
            Cameras.Clear();
            // Clearing doesn't pass through Camera_PropertyChanged, so SelectedGuids is raised
            // here.
            OnPropertyChanged(nameof(SelectedGuids));
        }

        public void AddCamera(CameraModel camera)
        {
            var item = new CameraItemViewModel { Name = camera.Name, Camera = camera };
            // The check runs before the handler is attached and before the item is added, so a new
            // camera enters with IsEnabled already matching the current need.
            UpdateEnabled(item);
            item.PropertyChanged += Camera_PropertyChanged;
            Cameras.Add(item);
        }

        /// <summary>
        /// Picks every camera that has the capability needed.
        /// </summary>
        public void Reset()
        {
            // Disabled cameras are unpicked as well.
            foreach (var camera in Cameras)
                camera.IsSelected = camera.IsEnabled;
        }

        public ImageSource GetThumbnail(string cameraGuid)
        {
            return Find(cameraGuid)?.Thumbnail;
        }

        public bool GetHasSceneSearchLicense(string cameraGuid)
        {
            return Find(cameraGuid)?.HasSceneSearchLicense ?? false;
        }

        private CameraModel Find(string cameraGuid)
        {
            // Guids are compared with exact string equality; the result is null when none match,
            // so the callers return null or false.
            return Cameras.Select(c => c.Camera).FirstOrDefault(c => c.CameraGuid == cameraGuid);
        }

        private void UpdateEnabled(CameraItemViewModel camera)
        {
            // A camera whose capability equals the needed one stays enabled.
            camera.IsEnabled = camera.Camera.VCACapability >= _vcaCapability;
            if (!camera.IsEnabled && camera.IsSelected)
                camera.IsSelected = false;
        }

        private void Camera_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CameraItemViewModel.IsSelected))
                OnPropertyChanged(nameof(SelectedGuids));
        }
    }
}
