/*
 * Hosts the deep search criteria layout and handles drags of vertex thumbs. Each thumb's
 * DataContext supplies the vertex and its Tag supplies the canvas view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// DeepSearchCriteriaView.xaml 的互動邏輯
    /// </summary>
    public partial class DeepSearchCriteriaView : UserControl
    {
        public DeepSearchCriteriaView()
        {
            InitializeComponent();
        }

        // Moves the dragged vertex, kept on the rule canvas.
        private void Vertex_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = (FrameworkElement)sender;
            // A thumb lacking either one is ignored. The drag offsets are added to the vertex's
            // current Point before GetValidPoint adjusts the result.
            if (thumb.DataContext is VertexViewModel vertex && thumb.Tag is RuleCanvasViewModelBase canvas)
                vertex.Point = canvas.GetValidPoint(vertex.Point.X + e.HorizontalChange, vertex.Point.Y + e.VerticalChange);
        }
    }
}
