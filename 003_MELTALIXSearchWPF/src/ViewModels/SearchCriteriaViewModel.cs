/*
 * Coordinates the camera selection, object type, rule filter and people and vehicle attribute
 * child view models of the search-criteria form, and loads them from or saves them to a
 * SearchCriteriaModel. Every child change is re-raised as a property change of this object. Any
 * property change other than IsSearchBtnEnabled itself turns the Search button back on. Applying
 * the criteria raises OnModified and then turns the button off, so it stays off until the next
 * edit.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
    /// <summary>
    /// This class is the ViewModel of SearchCriteriaView
    /// </summary>
    public class SearchCriteriaViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised only by ApplyCriteriaCommand, before the Search button is disabled.
        /// </summary>
        public event EventHandler OnModified;

        /// <summary>
        /// Child ViewModels
        /// </summary>
        private CameraSelectionViewModel _cameraSelectionViewModel;
        private ObservableCollection<string> _objectTypes;
        private int _selectedObjectIndex;
        private RuleFilterViewModel _ruleFilter;
        private PeopleAttributeViewModel _peopleAttribute;
        private VehicleAttributeViewModel _vehicleAttribute;
        
        /// <summary>
        /// Propeties to get the Child ViewModel
        /// </summary>
        public CameraSelectionViewModel CameraSelection
        {
            get { return _cameraSelectionViewModel; }
            set {
                _cameraSelectionViewModel = value;
                OnPropertyChanged("CameraSelection");
            }
        }

        public IEnumerable<string> ObjectTypes
        {
            get { return _objectTypes; }
        }

        public int SelectedObjectIndex
        {
            get { return _selectedObjectIndex; }
            // There is no equality check, so assigning even the current index clears the people
            // and vehicle attributes and reapplies the camera capability. The change notification
            // also re-enables Search.
            set {
                _selectedObjectIndex = value;
                this.ResetAttributeViewModel();
                this.UpdateCameraSelectionVCACapability();
                OnPropertyChanged("SelectedObjectIndex");
            }
        }

        public RuleFilterViewModel RuleFilter
        {
            get { return _ruleFilter; }
            set {
                _ruleFilter = value;
                OnPropertyChanged("RuleFilter");
            }
        }

        public PeopleAttributeViewModel PeopleAttribute
        {
            get { return _peopleAttribute; }
            set {
                _peopleAttribute = value;
                OnPropertyChanged("PeopleAttribute");
            }
        }

        public VehicleAttributeViewModel VehicleAttribute
        {
            get { return _vehicleAttribute; }
            set {
                _vehicleAttribute = value;
                OnPropertyChanged("VehicleAttribute");
            }
        }

        private bool _isSearchBtnEnabled = true;
        public bool IsSearchBtnEnabled
        {
            get {
                return this._isSearchBtnEnabled;
            }
            set {
                // The guard matters: setting true from the PropertyChanged handler raises
                // "IsSearchBtnEnabled", which that handler ignores, so no loop occurs.
                if (_isSearchBtnEnabled != value)
                {
                    _isSearchBtnEnabled = value;
                    OnPropertyChanged("IsSearchBtnEnabled");
                }
            }
        }

        public RelayCommand ApplyCriteriaCommand { get; private set; }

        public SearchCriteriaViewModel()
        {
            Init();
        }

        public SearchCriteriaViewModel(SearchCriteriaModel model)
        {
            Init();
            if (model != null)
            {
                LoadModel(model);
            }
        }

        private void Init()
        {
            _cameraSelectionViewModel = new CameraSelectionViewModel();
            _cameraSelectionViewModel.PropertyChanged += Camera_PropertyChanged;
            
            _objectTypes = new ObservableCollection<string>(SearchCriteriaData.Objects);
            // Assigned to the field rather than the property, because the setter would reset
            // PeopleAttribute and VehicleAttribute, which are still null here.
            _selectedObjectIndex = 0;

            _ruleFilter = new RuleFilterViewModel();
            _ruleFilter.OnModified += RuleFilter_OnModified;

            _peopleAttribute = new PeopleAttributeViewModel();
            // Forwarded under the parent property name, so the view refreshes and the Search
            // button re-enables on any attribute edit.
            _peopleAttribute.PropertyChanged += (s, e) => {
                OnPropertyChanged("PeopleAttribute");
            };

            _vehicleAttribute = new VehicleAttributeViewModel();
            _vehicleAttribute.PropertyChanged += (s, e) =>
            {
                OnPropertyChanged("VehicleAttribute");
            };

            this.PropertyChanged += SearchCriteriaViewModel_PropertyChanged;
            this.UpdateCameraSelectionVCACapability();
            this.ApplyCriteriaCommand = new RelayCommand(ExecuteApplyCriteria);
        }

        private void RuleFilter_OnModified(object sender, EventArgs e)
        {
            OnPropertyChanged("RuleFilter");
        }

        private void SearchCriteriaViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSearchBtnEnabled")
            {
                this.IsSearchBtnEnabled = true;
            }
        }

        /// <summary>
        /// Reset all View Models to default values.
        /// </summary>
        public void Reset()
        {
            CameraSelection.Reset();

            SelectedObjectIndex = 0;

            RuleFilter.Reset();

            PeopleAttribute.Reset();

            VehicleAttribute.Reset();
        }

        public void LoadModel(SearchCriteriaModel model)
        {
            // This must come first: the setter resets the people and vehicle attributes, so
            // loading them afterwards keeps the loaded values. model.Object must appear in
            // SearchCriteriaData.Objects, since the index found also selects the capability entry.
            // CameraSelection is not taken from the model.
            SelectedObjectIndex = SearchCriteriaData.Objects.IndexOf(model.Object);

            RuleFilter.LoadModel(model);

            PeopleAttribute.LoadModel(model);

            VehicleAttribute.LoadModel(model);
        }

        public void SaveModel(SearchCriteriaModel model)
        {
            // A copy of the selected GUIDs, so later selection changes don't alter the saved
            // model.
            model.SelectDevices = new List<string>(CameraSelection.SelectedGuids);

            model.Object = SearchCriteriaData.Objects[_selectedObjectIndex];

            RuleFilter.SaveModel(model);

            PeopleAttribute.SaveModel(model);

            VehicleAttribute.SaveModel(model);
        }

        /// <summary>
        /// Call when the selected object is changed, 
        /// reset the PeopleAttribute and VehicleAttribute view model.
        /// </summary>
        void ResetAttributeViewModel()
        {
            PeopleAttribute.Reset();
            VehicleAttribute.Reset();
        }

        /// <summary>
        /// When selected object changed, update the VCACapability of cameraSelectionVM.
        /// </summary>
        private void UpdateCameraSelectionVCACapability()
        {
            // Capabilities is indexed in parallel with Objects, and the entry is cast to int
            // before it is handed to the camera selection.
            CameraSelection.VCACapability = (int)SearchCriteriaData.Capabilities[_selectedObjectIndex];
        }

        private void Camera_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The thumbnail and rule licence are read only when exactly one camera is selected.
            // With none or several, rule types are disabled and the previous thumbnail stays.
            if (CameraSelection.SelectedGuids.Count == 1)
            {
                RuleFilter.CameraThumbnail = CameraSelection.GetThumbnail(CameraSelection.SelectedGuids[0]);
                RuleFilter.IsRuleTypeEnabled = CameraSelection.GetHasSceneSearchLicense(CameraSelection.SelectedGuids[0]);
            }
            else
            {
                RuleFilter.IsRuleTypeEnabled = false;
            }

            // Re-raised as this object's change, which also re-enables Search.
            OnPropertyChanged("CameraSelection");
        }

        private void ExecuteApplyCriteria(object param)
        {
            // Subscribers run before the button is disabled, so even if they change a property,
            // Search ends up off.
            OnModified?.Invoke(this, new EventArgs());

            this.IsSearchBtnEnabled = false;
        }
    }
}
