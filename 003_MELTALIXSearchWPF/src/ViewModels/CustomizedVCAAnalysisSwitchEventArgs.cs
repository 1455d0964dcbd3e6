namespace MELTALIX.Search.WPF.ViewModels
{
    using System;
    using MELTALIX.Search.WPF.Commands;
    using MELTALIX.Search.WPF.Infrastructure;
    using MELTALIX.Search.WPF.Models.AI.CustomizedAI;
    using MELTALIX.Search.WPF.Models.AI.CustomizedAI.Models;
    using MELTALIX.Search.WPF.Models.CustomizedVCAAnalysis;
    using MELTALIX.Search.WPF.Models.Event.Arguments;
    using MELTALIX.Search.WPF.Options;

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
