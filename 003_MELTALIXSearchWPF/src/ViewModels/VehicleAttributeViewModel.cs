/*
 * Holds the vehicle type, selected colors and color combination for the vehicle attribute panel,
 * and copies them to and from a SearchCriteriaModel. Changing the type recomputes
 * SupportVehicleColor, which clears colors for Motorcycle or Bike, and then refreshes the hint.
 * Any VehicleColors change also refreshes the hint. The combination stays a UI string and is
 * converted to AND or OR only when loading or saving.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class VehicleAttributeViewModel: ViewModelBase
    {
        string _selectedVehicleType = SearchCriteriaData.Vehicle.Any;
        public string SelectedVehicleType
        {
            get
            {
                return _selectedVehicleType;
            }
            set
            {
                // Null and unchanged values are ignored; color support is updated before the hint,
                // so the hint sees the colors after any clearing.
                if (value != null)
                {
                    if (_selectedVehicleType != value)
                    {
                        _selectedVehicleType = value;
                        OnPropertyChanged(nameof(SelectedVehicleType));
                        UpdateSupportVehicleColor();
                        UpdateVehicleHint();
                    }
                }
            }
        }
        public ColorSelectionViewModel VehicleColors { get; private set;}
        public ObservableCollection<string> Combinations { get; set; }
        /// <summary>
        /// Holds the UI strings all or any, not AND or OR.
        /// </summary>
        string _selectedColorsCombination = Models.SearchCriteriaData.Combination.Default;
        public string SelectedColorsCombination
        {
            get
            {
                return _selectedColorsCombination;
            }
            set
            {
                if (value != null)
                {
                    if (_selectedColorsCombination != value)
                    {
                        _selectedColorsCombination = value;
                        OnPropertyChanged(nameof(SelectedColorsCombination));
                    }
                }
            }
        }
        /// <summary>
        /// Starts true, matching the initial Any type.
        /// </summary>
        public bool SupportVehicleColor { get; private set; } = true;
        public bool ShowVehicleHint { get; private set; }
        public string VehicleHint { get; private set; } = string.Empty;

        public VehicleAttributeViewModel()
        {
            Init();
        }

        public VehicleAttributeViewModel(SearchCriteriaModel model)
        {
            Init();

            // A null model keeps the Init defaults.
            if (model != null)
            {
                LoadModel(model);
            }
        }

        void Init()
        {
            // Runs before VehicleColors exists; the field already holds Any, so the setter returns
            // early and skips the updates that read VehicleColors.
            SelectedVehicleType = SearchCriteriaData.Vehicle.Any;

            VehicleColors = new ColorSelectionViewModel(SearchCriteriaData.VehicleColors, new List<string>());
            // The handler refreshes the hint and re-raises SelectedVehicleType whenever any
            // VehicleColors property changes.
            VehicleColors.PropertyChanged += VehicleColors_PropertyChanged;

            Combinations = new ObservableCollection<string>() { SearchCriteriaData.Combination.All, SearchCriteriaData.Combination.Any };
            SelectedColorsCombination = SearchCriteriaData.Combination.All;
        }
        
        public void Reset()
        {
            // Returning to Any does not clear colors, so the next line does it explicitly.
            SelectedVehicleType = SearchCriteriaData.Vehicle.Any;

            VehicleColors.SelectedNames = new List<string>();
            SelectedColorsCombination = SearchCriteriaData.Combination.All;
        }

        /// <summary>
        /// The type is set first, so for Motorcycle or Bike the setter's clearing is then
        /// overwritten by the model's copied colors; ToUIString maps OR to any and everything else,
        /// null included, to all.
        /// </summary>
        public void LoadModel(SearchCriteriaModel model)
        {
            SelectedVehicleType = model.VehicleType;

            //select vehicle colors
            VehicleColors.SelectedNames = new List<string>(model.VehicleColors.Values);
           
            //logical combination string to ui string, AND -> as all, OR -> as any
            SelectedColorsCombination = SearchCriteriaData.Combination.ToUIString(model.VehicleColors.Combination);
        }

        //save attributes to model
        public void SaveModel(SearchCriteriaModel model)
        {
            //vehicle type
            model.VehicleType = SelectedVehicleType;

            //vehicle colors
            model.VehicleColors = new ValueGroupModel
            {
                Values = this.VehicleColors.SelectedNames,
                Combination = SearchCriteriaData.Combination.ToLogicalString(this.SelectedColorsCombination),
            };
        }

        /// <summary>
        /// Update the vehicle attributes UI hint
        /// </summary>
        void UpdateVehicleHint()
        {
            //bike and motorcycle don't support color when select the any vehicle
            if (SelectedVehicleType == SearchCriteriaData.Vehicle.Any
                && VehicleColors.SelectedNames.Count > 0)
            {

                // The Any type with at least one color selected warns that motorcycles and bikes
                // drop out of results.
                ShowVehicleHint = true;
                OnPropertyChanged(nameof(ShowVehicleHint));
                VehicleHint = "Motorcycles and bikes do not support color attributes, they will be excluded from search results when selecting color filter.";
                OnPropertyChanged(nameof(VehicleHint));
            }
            //bike and motorcycle don't support color when select the vehicle is bike or motorcycle
            else if (SelectedVehicleType == SearchCriteriaData.Vehicle.Motorcycle
                     || SelectedVehicleType == SearchCriteriaData.Vehicle.Bike)
            {
                // Shown whatever colors are selected.
                ShowVehicleHint = true;
                OnPropertyChanged(nameof(ShowVehicleHint));
                VehicleHint = "Motorcycles and bikes do not support color attributes.";
                OnPropertyChanged(nameof(VehicleHint));
            }
            else
            {
                // VehicleHint keeps its last text while hidden.
                ShowVehicleHint = false;
                OnPropertyChanged(nameof(ShowVehicleHint));
            }
        }

        void UpdateSupportVehicleColor()
        {
            // False only for Motorcycle and Bike; for example, Car gives true.
            SupportVehicleColor = SelectedVehicleType != SearchCriteriaData.Vehicle.Motorcycle
                            && SelectedVehicleType != SearchCriteriaData.Vehicle.Bike;
            OnPropertyChanged(nameof(SupportVehicleColor));

            if (!SupportVehicleColor)
            {
                // After this reset, a SaveModel call writes no colors with AND, since all maps to
                // AND.
                VehicleColors.SelectedNames = new List<string>();
                OnPropertyChanged(nameof(VehicleColors));

                SelectedColorsCombination = SearchCriteriaData.Combination.All;
            }
        }
        /// <summary>
        /// Reacts to every property of VehicleColors, not just its selection.
        /// </summary>
        void VehicleColors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVehicleHint();
            OnPropertyChanged(nameof(SelectedVehicleType));
        }
    }
}
