/*
 * Code-behind for the search results view that copies the view model's VerticalOffset onto
 * ResultScrollViewer. It re-subscribes to PropertyChanged whenever the DataContext changes, so
 * only the current SearchResultWindowViewModel drives the scrolling.
 */
using System.Windows.Controls;
using MELTALIX.Search.WPF.ViewModels;
using MELTALIX.Search.WPF.Commands;
using System.Windows;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// SearchResultWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class SearchResultWindowView : UserControl
    {
        public SearchResultWindowView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        // The view model scrolls the results back to the top on a page change through VerticalOffset.
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooking the old view model stops a replaced one from scrolling this view. A
            // DataContext of any other type is simply not subscribed.
            if (e.OldValue is SearchResultWindowViewModel oldViewModel)
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            if (e.NewValue is SearchResultWindowViewModel newViewModel)
                newViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SearchResultWindowViewModel.VerticalOffset))
                ResultScrollViewer.ScrollToVerticalOffset(((SearchResultWindowViewModel)sender).VerticalOffset);
        }
    }
}
