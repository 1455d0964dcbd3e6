/*
 * Event data carrying an item's Guid and whether it was switched on or off; both values are set
 * once in the constructor and are read-only afterwards.
 */
namespace MELTALIX.Search.WPF.ViewModels
{
    using System;
    using MELTALIX.Search.WPF.Commands;

    public class CustomizedVCAAnalysisSwitchEventArgs : EventArgs
    {
        public Guid Id { get; }

        public bool IsChecked { get; }

        public CustomizedVCAAnalysisSwitchEventArgs(Guid id, bool isChecked)
        {
            this.Id = id;
            this.IsChecked = isChecked;
        }
    }
}
