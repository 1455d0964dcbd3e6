/*
 * Code-behind for the object trace view; its constructor only loads the content declared in XAML.
 */
using System.Windows.Controls;
using MELTALIX.Search.WPF.Commands;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Views
{
    public partial class ObjectTraceView : UserControl
    {
        public ObjectTraceView()
        {
            InitializeComponent();
        }
    }
}
