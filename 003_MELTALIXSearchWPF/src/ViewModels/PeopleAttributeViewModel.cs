/*
 * The people-with-attribute part of the search criteria: gender, age, upper and lower body
 * colours and accessories, each colour and accessory group matched with all or any of its
 * picked values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class PeopleAttributeViewModel : ViewModelBase
    {
        /// <summary>
        /// These starting values are the ones Reset sets, so a new instance already has gender and
        /// age at Any and every combination at Default.
        /// </summary>
        private string _selectedGender = SearchCriteriaData.Gender.Any;
        private string _selectedAge = SearchCriteriaData.Age.Any;
        private string _selectedUpperColorsCombination = SearchCriteriaData.Combination.Default;
        private string _selectedLowerColorsCombination = SearchCriteriaData.Combination.Default;
        private string _selectedAccessoriesCombination = SearchCriteriaData.Combination.Default;

        public ObservableCollection<string> Genders { get; } = new ObservableCollection<string>
        {
            SearchCriteriaData.Gender.Any, SearchCriteriaData.Gender.Male, SearchCriteriaData.Gender.Female
        };

        public ObservableCollection<string> Ages { get; } = new ObservableCollection<string>
        {
            SearchCriteriaData.Age.Any, SearchCriteriaData.Age.Adult, SearchCriteriaData.Age.Child
        };

        public ObservableCollection<string> Combinations { get; } = new ObservableCollection<string>
        {
            SearchCriteriaData.Combination.All, SearchCriteriaData.Combination.Any
        };

        /// <summary>
        /// UpperColors and LowerColors each build their own items from the same
        /// SearchCriteriaData.Colors list, so a pick in one leaves the other unchanged.
        /// </summary>
        public ColorSelectionViewModel UpperColors { get; }

        public ColorSelectionViewModel LowerColors { get; }

        public ObservableCollection<AttributeItemViewModel> Accessories { get; } = new ObservableCollection<AttributeItemViewModel>();

        public string SelectedGender
        {
            get => _selectedGender;
            set
            {
                // A null value is ignored and the previous one kept. This matters because
                // LoadModel copies model fields straight into these setters.
                if (value != null)
                {
                    _selectedGender = value;
                    OnPropertyChanged(nameof(SelectedGender));
                }
            }
        }

        public string SelectedAge
        {
            get => _selectedAge;
            set
            {
                if (value != null)
                {
                    _selectedAge = value;
                    OnPropertyChanged(nameof(SelectedAge));
                }
            }
        }

        public string SelectedUpperColorsCombination
        {
            get => _selectedUpperColorsCombination;
            set
            {
                if (value != null)
                {
                    _selectedUpperColorsCombination = value;
                    OnPropertyChanged(nameof(SelectedUpperColorsCombination));
                }
            }
        }

        public string SelectedLowerColorsCombination
        {
            get => _selectedLowerColorsCombination;
            set
            {
                if (value != null)
                {
                    _selectedLowerColorsCombination = value;
                    OnPropertyChanged(nameof(SelectedLowerColorsCombination));
                }
            }
        }

        public string SelectedAccessoriesCombination
        {
            get => _selectedAccessoriesCombination;
            set
            {
                if (value != null)
                {
                    _selectedAccessoriesCombination = value;
                    OnPropertyChanged(nameof(SelectedAccessoriesCombination));
                }
            }
        }

        public List<string> SelectedAccessories
        {
            // Rebuilt on each read in the order of Accessories, so the caller gets a fresh list.
            get { return Accessories.Where(a => a.IsSelected).Select(a => a.Name).ToList(); }
            set
            {
                // A null list unpicks every accessory. There is no batching flag here as in
                // ColorSelectionViewModel, so each item's change during the loop reaches the
                // handler attached in the constructor on its own.
                foreach (var accessory in Accessories)
                    accessory.IsSelected = value != null && value.Contains(accessory.Name);
            }
        }

        public PeopleAttributeViewModel()
        {
            UpperColors = new ColorSelectionViewModel(SearchCriteriaData.Colors, new List<string>());
            // A change inside the colour selection is passed on as a change of UpperColors itself,
            // so listeners of this view model see colour picks without subscribing to the child.
            UpperColors.PropertyChanged += (s, e) => OnPropertyChanged(nameof(UpperColors));
            LowerColors = new ColorSelectionViewModel(SearchCriteriaData.Colors, new List<string>());
            LowerColors.PropertyChanged += (s, e) => OnPropertyChanged(nameof(LowerColors));

            foreach (var name in SearchCriteriaData.Accessories)
            {
                var accessory = new AttributeItemViewModel { Name = name, ToolTip = name };
                // Any property change of an accessory, not only IsSelected, is passed on as a
                // change of "SelectedAccessories".
                accessory.PropertyChanged += (s, e) => OnPropertyChanged(nameof(SelectedAccessories));
                Accessories.Add(accessory);
            }
        }

        /// <summary>
        /// Every value goes through a property setter, so each one raises its own change
        /// notification.
        /// </summary>
        public void Reset()
        {
            SelectedGender = SearchCriteriaData.Gender.Any;
            SelectedAge = SearchCriteriaData.Age.Any;
            UpperColors.SelectedNames = new List<string>();
            SelectedUpperColorsCombination = SearchCriteriaData.Combination.Default;
            LowerColors.SelectedNames = new List<string>();
            SelectedLowerColorsCombination = SearchCriteriaData.Combination.Default;
            SelectedAccessories = new List<string>();
            SelectedAccessoriesCombination = SearchCriteriaData.Combination.Default;
        }

        /// <summary>
        /// The model, its PeopleUpperColors, PeopleLowerColors and PeopleAccessories, and their
        /// Values must all be non-null, because new List&lt;string&gt;(null) throws. A null gender
        /// or age keeps the current value, since the setters skip null.
        /// </summary>
        public void LoadModel(SearchCriteriaModel model)
        {
            SelectedGender = model.PeopleGender;
            SelectedAge = model.PeopleAge;
            // Only names that match a colour item get picked. For example, Values ["Red", "Foo"]
            // with a colour named Red picks just Red, and a later SaveModel writes back only
            // ["Red"].
            UpperColors.SelectedNames = new List<string>(model.PeopleUpperColors.Values);
            // The stored combination is turned into its UI text with ToUIString, and SaveModel
            // turns it back with ToLogicalString.
            SelectedUpperColorsCombination = SearchCriteriaData.Combination.ToUIString(model.PeopleUpperColors.Combination);
            LowerColors.SelectedNames = new List<string>(model.PeopleLowerColors.Values);
            SelectedLowerColorsCombination = SearchCriteriaData.Combination.ToUIString(model.PeopleLowerColors.Combination);
            SelectedAccessories = new List<string>(model.PeopleAccessories.Values);
            SelectedAccessoriesCombination = SearchCriteriaData.Combination.ToUIString(model.PeopleAccessories.Combination);
        }

        /// <summary>
        /// Replaces all three groups with new ValueGroupModel objects. Their Values are the fresh
        /// lists built by the getters, so later picks do not alter a model that has already been
        /// saved.
        /// </summary>
        public void SaveModel(SearchCriteriaModel model)
        {
            model.PeopleGender = SelectedGender;
            model.PeopleAge = SelectedAge;
            model.PeopleUpperColors = new ValueGroupModel
            {
                Values = UpperColors.SelectedNames,
                Combination = SearchCriteriaData.Combination.ToLogicalString(SelectedUpperColorsCombination)
            };
            model.PeopleLowerColors = new ValueGroupModel
            {
                Values = LowerColors.SelectedNames,
                Combination = SearchCriteriaData.Combination.ToLogicalString(SelectedLowerColorsCombination)
            };
            model.PeopleAccessories = new ValueGroupModel
            {
                Values = SelectedAccessories,
                Combination = SearchCriteriaData.Combination.ToLogicalString(SelectedAccessoriesCombination)
            };
        }
    }
}
