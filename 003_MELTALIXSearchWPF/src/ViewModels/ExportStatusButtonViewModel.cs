/*
 * Holds the export state and output path behind an export button and opens that location in
 * Windows Explorer on command; ResetExportStatus returns the status to None and the path to empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class ExportStatusButtonViewModel : ViewModelBase
    {
        private Constants.Constants.ExportStatus _exportStatus;
        private string _exportPath;

        public Constants.Constants.ExportStatus ExportStatus
        {
            get => _exportStatus;
            set
            {
                _exportStatus = value;
                OnPropertyChanged("ExportStatus");
            }
        }

        public string ExportPath
        {
            get => _exportPath;
            set
            {
                _exportPath = value;
                OnPropertyChanged("ExportPath");
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every read of this property.
        /// </summary>
        public ICommand OpenExportFolderCommand => new RelayCommand(ExecuteOpenExportFolderCommand);

        public ExportStatusButtonViewModel()
        {
            
        }

        private void ExecuteOpenExportFolderCommand(object obj)
        {
            // Any failure while starting Explorer is swallowed, so the command never throws back
            // into the UI.
            try
            {
                // An existing file is opened with /select so Explorer highlights it inside its
                // folder, and an existing directory is opened directly. A null, empty or missing
                // path matches neither check and does nothing.
                if (File.Exists(ExportPath))
                {
                    Process.Start("explorer.exe", "/select,\"" + ExportPath + "\"");
                }
                else if (Directory.Exists(ExportPath))
                {
                    Process.Start("explorer.exe", ExportPath);
                }
            }
            catch (Exception)
            {

            }
        }

        public void ResetExportStatus()
        {
            ExportStatus = Constants.Constants.ExportStatus.None;
            ExportPath = String.Empty;
        }
    }
}
