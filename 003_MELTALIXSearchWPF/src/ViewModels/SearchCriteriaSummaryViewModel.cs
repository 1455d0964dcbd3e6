/*
 * Builds the list of title/value rows shown as a search-criteria summary. Each UpdateSummary call
 * rebuilds the list from a model. It always starts with the object type, then adds only the
 * attribute rows for that object type, and adds a rule row when a rule is selected.
 */
using System.Collections.ObjectModel;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SummaryItemViewModel : ViewModelBase
    {
        public string Title { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Display the summary of the given Search Criteria Model
    /// </summary>
    public class SearchCriteriaSummaryViewModel : ViewModelBase
    {
        private ObservableCollection<SummaryItemViewModel> _items;
        /// <summary>
        /// The same collection instance is kept for the object's lifetime and is cleared and
        /// refilled in place, so a bound list updates through collection notifications.
        /// </summary>
        public ObservableCollection<SummaryItemViewModel> Items
        {
            get { return this._items; }
        }

        public SearchCriteriaSummaryViewModel()
        {
            _items = new ObservableCollection<SummaryItemViewModel>();
        }

        /// <summary>
        /// Update the summary that to be displayed
        /// </summary>
        /// <param name="model"></param>
        public void UpdateSummary(Models.SearchCriteriaModel model)
        {
            // model must be non-null, because it is read without a check.
            _items.Clear();

            _items.Add(new SummaryItemViewModel { Title = "Object", Value = model.Object });

            // Object is matched against exact object type names; any other object type yields just
            // the Object row.
            if (model.Object == SearchCriteriaData.ObjectType.PeopleWithAttribute)
            {
                _items.Add(new SummaryItemViewModel { Title = "Gender", Value = model.PeopleGender });
                _items.Add(new SummaryItemViewModel { Title = "Age", Value = model.PeopleAge });
                _items.Add(new SummaryItemViewModel { Title = "Upper color", Value = model.PeopleUpperColors.ToSummaryString() });
                _items.Add(new SummaryItemViewModel { Title = "Lower color", Value = model.PeopleLowerColors.ToSummaryString() });
                _items.Add(new SummaryItemViewModel { Title = "Accessories", Value = model.PeopleAccessories.ToSummaryString() });
            }
            else if (model.Object == SearchCriteriaData.ObjectType.VehicleWithAttribute)
            {
                _items.Add(new SummaryItemViewModel { Title = "Type", Value = model.VehicleType });
                _items.Add(new SummaryItemViewModel { Title = "Color", Value = model.VehicleColors.ToSummaryString() });
            }

            // The rule row depends only on IsRuleTypeSelected, not on the object type.
            if (model.IsRuleTypeSelected)
            {
                _items.Add(new SummaryItemViewModel { Title = "Rule", Value = model.RuleType });
            }
        }
    }
}
