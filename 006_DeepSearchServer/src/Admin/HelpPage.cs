/*
 * Builds the plug-in's help page: one padded label filling the control, showing product name,
 * version and a fixed description.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DeepSearchServer.Admin
{
    /// <summary>
    /// The plug-in's help page shown in the administrator's tree.
    /// </summary>
    public class HelpPage : UserControl
    {
        private Label _label;

        public HelpPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _label = new Label();
            SuspendLayout();

            _label.Dock = DockStyle.Fill;
            _label.Padding = new Padding(8);
            _label.Text = AssemblyInfo.ProductName + " " + AssemblyInfo.Version + "\r\n\r\n" +
                "Runs on the recording server. Every minute it stores the object metadata of the MELTALIX cameras " +
                "in one database per camera and day, and answers the deep-search queries and VCA capability requests " +
                "of the clients. Databases older than the retention time of the camera's metadata storage are deleted, " +
                "oldest first when the disk runs short of free space.";

            Controls.Add(_label);
            Name = "HelpPage";
            Size = new Size(400, 200);
            ResumeLayout(false);
        }
    }
}
