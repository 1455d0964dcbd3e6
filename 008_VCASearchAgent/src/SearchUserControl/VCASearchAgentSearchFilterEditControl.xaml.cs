using System.Windows;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace VCASearchAgent.SearchUserControl
{
    /// <summary>
    /// Class which handles the control that allows the user to edit parameters for the search operation
    ///
    /// This control mainly serves to edit the search filter.
    /// </summary>
    public partial class VCASearchAgentSearchFilterEditControl
    {
        /// <summary>
        /// Keep the constructor limited to building the XAML tree; setup belongs in Init.
        /// </summary>
        public VCASearchAgentSearchFilterEditControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called once when the control is created to initialize it.
        /// Do not do (long-running) initialization logic in the control constructor.
        /// </summary>
        public override void Init()
        {
            // Subscribe so changes made to the filter value elsewhere are reflected in the
            // checkbox; Close must undo this.
            FilterValue.Changed += FilterValue_Changed;
            // Assumes the filter value is a BoolFilterValue; any other type throws an
            // InvalidCastException here.
            _checkBox.IsChecked = ((BoolFilterValue)FilterValue).Value;
        }

        /// <summary>
        /// Called once to close a filter edit control.
        /// </summary>
        public override void Close()
        {
            // Unsubscribe to match Init, so the filter value no longer holds a reference to this
            // closed control.
            FilterValue.Changed -= FilterValue_Changed;
        }

        private void FilterValue_Changed(object sender, System.EventArgs e)
        {
            _checkBox.IsChecked = ((BoolFilterValue)FilterValue).Value;
        }

        /// <summary>
        /// Handles both Checked and Unchecked; an indeterminate (null) state is stored as false.
        /// </summary>
        private void _checkBox_OnCheckChanged(object sender, RoutedEventArgs e)
        {
            ((BoolFilterValue)FilterValue).Value = _checkBox.IsChecked.GetValueOrDefault(false);
        }
    }
}
