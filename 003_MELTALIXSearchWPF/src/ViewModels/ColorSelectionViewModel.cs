/*
 * A set of colours to pick from. SelectedNames lists the picked colours in the set's order;
 * picking or unpicking one raises "SelectedNames".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class ColorSelectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Set while the SelectedNames setter changes the items, so Color_PropertyChanged stays
        /// quiet and the setter raises a single "SelectedNames" change at the end.
        /// </summary>
        private bool _isUpdating;

        public ObservableCollection<ColorItemViewModel> Colors { get; } = new ObservableCollection<ColorItemViewModel>();

        public List<string> SelectedNames
        {
            // Rebuilt from IsSelected on each read, so the order is that of Colors, not of the
            // list that was set, and changing the returned list changes nothing.
            get { return Colors.Where(c => c.IsSelected).Select(c => c.Name).ToList(); }
            set
            {
                _isUpdating = true;
                foreach (var color in Colors)
                    color.IsSelected = value != null && value.Contains(color.Name);
                _isUpdating = false;
                OnPropertyChanged(nameof(SelectedNames));
            }
        }

        public ColorSelectionViewModel(List<ColorModel> colors, List<string> selectedNames)
        {
            foreach (var color in colors)
            {
                var item = new ColorItemViewModel { Name = color.Name, ColorCode = color.ColorCode };
                item.PropertyChanged += Color_PropertyChanged;
                Colors.Add(item);
            }
            // Runs after each item's handler is attached, so the first picks are applied under the
            // _isUpdating guard.
            SelectedNames = selectedNames;
        }

        private void Color_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!_isUpdating && e.PropertyName == nameof(ColorItemViewModel.IsSelected))
                OnPropertyChanged(nameof(SelectedNames));
        }
    }
}
