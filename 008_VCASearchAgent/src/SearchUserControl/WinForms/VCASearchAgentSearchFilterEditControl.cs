/*
 * Edits smart-search criteria separately for each camera of a search. Camera lists arrive through
 * the static UpdateCameraItems event. Choosing a camera restarts frame playback from the shared
 * PlaybackSrc and loads that camera's stored criteria, or the defaults taken from the controls'
 * starting values, into the controls. After that, any change to a combo box, check box, number or
 * the points text rebuilds the whole dictionary from the controls and stores it under the camera's
 * FQID. Clicks on the frame append region points. Nothing is stored until FilterValue is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MELTALIX.Enhancer.SmartSearch;
using VCASearchAgent.SearchAgent;
using VideoOS.Platform;
using VideoOS.Platform.Data;

namespace VCASearchAgent.SearchUserControl.WinForms
{
    /// <summary>
    /// The criteria editor hosted in VCASearchAgentSearchFilterEditHostControl: the cameras of the last
    /// search, a frame of the selected camera to click region points on, and the rule settings. The controls
    /// show the selected camera's criteria; a user's change stores them in FilterValue.Criteria[camera FQID].
    /// </summary>
    public class VCASearchAgentSearchFilterEditControl : UserControl
    {
        /// <summary>
        /// The box has this size and playback is asked for frames of the same size; with
        /// StretchImage the picture always fills the box, so a click position maps onto the whole
        /// frame.
        /// </summary>
        private const int FrameWidth = 320;
        private const int FrameHeight = 180;

        private readonly ComboBox _cameras = new ComboBox { Name = "camera", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private readonly PictureBox _frame = new PictureBox { Name = "frame", Size = new Size(FrameWidth, FrameHeight), SizeMode = PictureBoxSizeMode.StretchImage, BackColor = Color.Black };
        private readonly ComboBox _ruleType = new ComboBox { Name = "ruleType", DropDownStyle = ComboBoxStyle.DropDownList };
        // Region points "x,y x,y ..." in 0..10000 of the frame; empty keeps the rule's default region.
        private readonly TextBox _points = new TextBox { Name = "ptPoints", Width = 220 };
        private readonly Button _clearPoints = new Button { Name = "clearPoints", Text = "Clear", AutoSize = true };
        private readonly ComboBox _direction = new ComboBox { Name = "eDirection", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox _outToIn = new CheckBox { Name = "bIsOutToIn", Checked = true };
        /// <summary>
        /// Maxima of ushort.MaxValue keep the (ushort) casts in BuildCriteria within range.
        /// </summary>
        private readonly NumericUpDown _enterDelay = Number("uiEnterDelay", 0, ushort.MaxValue, 0);
        private readonly NumericUpDown _leaveDelay = Number("uiLeaveDelay", 0, ushort.MaxValue, 0);
        private readonly NumericUpDown _stayTime = Number("uiStayTime", 0, ushort.MaxValue, 5);
        private readonly NumericUpDown _minActivityDuration = Number("MinActivityDuration", 0, int.MaxValue, 500);
        private readonly NumericUpDown _activityMergeInterval = Number("ActivityMergeInterval", 0, int.MaxValue, 1500);
        private readonly NumericUpDown _sensitivity = Number("Sensitivity", 0, 10, 2);
        private readonly CheckBox _human = new CheckBox { Name = "EnableHumanDetection" };
        private readonly CheckBox _vehicle = new CheckBox { Name = "EnableVehicleDetection" };
        private readonly CheckBox _speed = new CheckBox { Name = "bEnableSpeed" };
        private readonly NumericUpDown _speedLevel = Number("iSpeedLevel", 0, 10, 3);
        private readonly NumericUpDown _peopleRunning = Number("iNumberOfPeopleRunning", 0, 100, 1);

        /// <summary>
        /// Criteria built from the controls' starting values. The points box starts empty, so there
        /// is no ptPoints or iPointsCount key here.
        /// </summary>
        private readonly Dictionary<string, object> _defaults;
        private VCASearchAgentFilterValue _filterValue;
        /// <summary>
        /// True while ShowCriteria fills the controls, so the change events it raises store
        /// nothing.
        /// </summary>
        private bool _showing;

        public VCASearchAgentSearchFilterEditControl()
        {
            _ruleType.Items.AddRange(Enum.GetValues(typeof(SmartSearchRuleType)).Cast<object>().ToArray());
            _ruleType.SelectedItem = SmartSearchRuleType.IntrusionDetection;
            _direction.Items.AddRange(new object[] { ObjectDirect.eIn, ObjectDirect.eOut, ObjectDirect.eAny });
            _direction.SelectedItem = ObjectDirect.eAny;

            var points = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
            points.Controls.AddRange(new Control[] { _points, _clearPoints });
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            AddRow(layout, "Camera", _cameras);
            AddRow(layout, "", _frame);
            AddRow(layout, "Rule", _ruleType);
            AddRow(layout, "Region points", points);
            AddRow(layout, "Direction", _direction);
            AddRow(layout, "Out to in", _outToIn);
            AddRow(layout, "Enter delay (s)", _enterDelay);
            AddRow(layout, "Leave delay (s)", _leaveDelay);
            AddRow(layout, "Stay time (s)", _stayTime);
            AddRow(layout, "Min activity (ms)", _minActivityDuration);
            AddRow(layout, "Merge interval (ms)", _activityMergeInterval);
            AddRow(layout, "Sensitivity", _sensitivity);
            AddRow(layout, "Humans", _human);
            AddRow(layout, "Vehicles", _vehicle);
            AddRow(layout, "Speed", _speed);
            AddRow(layout, "Speed level", _speedLevel);
            AddRow(layout, "People running", _peopleRunning);
            Controls.Add(layout);
            AutoSize = true;

            _cameras.SelectedIndexChanged += (s, e) => { PlaySelectedCamera(); ShowCriteria(); };
            _frame.MouseClick += OnFrameClick;
            _clearPoints.Click += (s, e) => _points.Clear();
            foreach (var comboBox in ComboBoxes)
                comboBox.SelectedIndexChanged += (s, e) => UpdateCriteria();
            foreach (var checkBox in CheckBoxes)
                checkBox.CheckedChanged += (s, e) => UpdateCriteria();
            foreach (var number in Numbers)
                number.ValueChanged += (s, e) => UpdateCriteria();
            _points.TextChanged += (s, e) => UpdateCriteria();
            // Built once every control holds its starting value; any camera without a stored entry
            // shows these.
            _defaults = BuildCriteria();

            // A search hands its cameras over before it reads the criteria.
            VCASearchAgentSearchDefinition.UpdateCameraItems += OnUpdateCameraItems;
        }

        public VCASearchAgentFilterValue FilterValue
        {
            get => _filterValue;
            set { _filterValue = value; ShowCriteria(); }
        }

        // Each control is named after its criteria key.
        private ComboBox[] ComboBoxes => new[] { _ruleType, _direction };
        /// <summary>
        /// ShowCriteria finds each control's value by its Name, so a name that differs from the key
        /// BuildCriteria writes finds no value.
        /// </summary>
        private CheckBox[] CheckBoxes => new[] { _outToIn, _human, _vehicle, _speed };
        private NumericUpDown[] Numbers => new[] { _enterDelay, _leaveDelay, _stayTime, _minActivityDuration, _activityMergeInterval, _sensitivity, _speedLevel, _peopleRunning };

        /// <summary>
        /// The initializer sets Minimum and Maximum before Value. Without that order, a start value
        /// above the default Maximum of 100, such as 500 or 1500, would be rejected.
        /// </summary>
        private static NumericUpDown Number(string name, decimal minimum, decimal maximum, decimal value) =>
            new NumericUpDown { Name = name, Minimum = minimum, Maximum = maximum, Value = value };

        /// <summary>
        /// With two columns and no cell given, the table puts the label in the first column and the
        /// control in the second column of the next row.
        /// </summary>
        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(control);
        }

        private void OnUpdateCameraItems(IEnumerable<Item> items)
        {
            // The event may come from another thread; Invoke runs the update on the UI thread and
            // waits for it.
            if (InvokeRequired)
            {
                Invoke(new Action(() => OnUpdateCameraItems(items)));
                return;
            }
            // Keeps the selection across a new list: the item with the previous selection's FQID
            // is chosen again, else the first item, and an empty list leaves none. When the index
            // changes, SelectedIndexChanged restarts playback and shows criteria.
            var selected = (_cameras.SelectedItem as Item)?.FQID;
            _cameras.Items.Clear();
            _cameras.Items.AddRange(items.Cast<object>().ToArray());
            var again = _cameras.Items.Cast<Item>().FirstOrDefault(item => item.FQID == selected);
            if (again != null)
                _cameras.SelectedItem = again;
            else if (_cameras.Items.Count > 0)
                _cameras.SelectedIndex = 0;
        }

        /// <summary>Frames of the selected camera over the last search's time range.</summary>
        private void PlaySelectedCamera()
        {
            // The previous playback is closed even when nothing new will play; a camera plays only
            // once Duration is set.
            VCASearchAgentSearchDefinition.PlaybackSrc.ClosePlayback();
            var camera = _cameras.SelectedItem as Item;
            if (camera != null && VCASearchAgentSearchDefinition.Duration != null)
                VCASearchAgentSearchDefinition.PlaybackSrc.PlayChannel(camera, FrameWidth, FrameHeight, OnFrame);
        }

        private void OnFrame(BitmapData data)
        {
            // BeginInvoke needs a window handle; without one, the bitmap is disposed and the frame
            // dropped.
            var image = data.ToBitmap();
            if (!IsHandleCreated)
            {
                image.Dispose();
                return;
            }
            BeginInvoke(new Action(() =>
            {
                // The new image is shown before the old one is disposed, so the box never holds a
                // disposed bitmap.
                var old = _frame.Image;
                _frame.Image = image;
                old?.Dispose();
            }));
        }

        private void OnFrameClick(object sender, MouseEventArgs e)
        {
            // Integer scaling to 0..10000: a click at (160, 90) in the 320×180 box gives
            // 5000,5000. Math.Max avoids dividing by zero when the box has no size.
            var x = e.X * 10000 / Math.Max(1, _frame.ClientSize.Width);
            var y = e.Y * 10000 / Math.Max(1, _frame.ClientSize.Height);
            // Trim keeps the first point from starting with a space. Setting Text raises
            // TextChanged, which stores the criteria.
            _points.Text = (_points.Text.Trim() + " " + x + "," + y).Trim();
        }

        /// <summary>The dictionary CriteriaCenter reads, under its key names and boxed types.</summary>
        private Dictionary<string, object> BuildCriteria()
        {
            // NumericUpDown.Value is a decimal, so each number is cast to the type its key needs.
            var criteria = new Dictionary<string, object>
            {
                ["ruleType"] = (SmartSearchRuleType)_ruleType.SelectedItem,
                ["bIsOutToIn"] = _outToIn.Checked,
                ["uiEnterDelay"] = (ushort)_enterDelay.Value,
                ["uiLeaveDelay"] = (ushort)_leaveDelay.Value,
                ["eDirection"] = (ObjectDirect)_direction.SelectedItem,
                ["uiStayTime"] = (ushort)_stayTime.Value,
                ["MinActivityDuration"] = (int)_minActivityDuration.Value,
                ["ActivityMergeInterval"] = (int)_activityMergeInterval.Value,
                ["Sensitivity"] = (int)_sensitivity.Value,
                ["EnableHumanDetection"] = _human.Checked,
                ["EnableVehicleDetection"] = _vehicle.Checked,
                ["bEnableSpeed"] = _speed.Checked,
                ["iSpeedLevel"] = (int)_speedLevel.Value,
                ["iNumberOfPeopleRunning"] = (int)_peopleRunning.Value,
            };
            // Parses "x,y" pairs separated by spaces or semicolons: "100,200;300,400" gives two
            // points. A pair with no comma throws IndexOutOfRangeException; a bad or too large
            // number throws FormatException or OverflowException. UpdateCriteria catches all
            // three.
            var points = _points.Text.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(','))
                .Select(xy => new LibvcaPoint2I { x = int.Parse(xy[0]), y = int.Parse(xy[1]) })
                .ToArray();
            // Empty text adds neither key. A non-empty list stores the count beside the array.
            if (points.Length > 0)
            {
                criteria["ptPoints"] = points;
                criteria["iPointsCount"] = points.Length;
            }
            return criteria;
        }

        /// <summary>Shows the selected camera's stored criteria, the defaults where it has none.</summary>
        private void ShowCriteria()
        {
            // A stored entry is used only if it is a Dictionary<string, object>. Otherwise, and
            // with no camera or no FilterValue, the defaults are shown.
            object stored = null;
            var camera = _cameras.SelectedItem as Item;
            if (camera != null)
                _filterValue?.Criteria.TryGetValue(camera.FQID, out stored);
            var criteria = stored as Dictionary<string, object> ?? _defaults;
            // A key missing from the entry falls back to the defaults, then to null. With no
            // points in either, the points box is emptied.
            object Value(string key) => criteria.TryGetValue(key, out var value) || _defaults.TryGetValue(key, out value) ? value : null;

            // Each control set below raises its change event. Without the flag, UpdateCriteria
            // would store a mix of new and old values after the first control, and would write an
            // entry for a camera that had none.
            _showing = true;
            foreach (var comboBox in ComboBoxes)
                comboBox.SelectedItem = Value(comboBox.Name);
            foreach (var checkBox in CheckBoxes)
                checkBox.Checked = (bool)Value(checkBox.Name);
            foreach (var number in Numbers)
                number.Value = Convert.ToDecimal(Value(number.Name));
            _points.Text = string.Join(" ", (Value("ptPoints") as LibvcaPoint2I[] ?? new LibvcaPoint2I[0]).Select(point => point.x + "," + point.y));
            _showing = false;
        }

        private void UpdateCriteria()
        {
            var camera = _cameras.SelectedItem as Item;
            // Each change replaces the camera's whole entry with every control's current value.
            if (_showing || _filterValue == null || camera == null)
                return;
            try
            {
                _filterValue.Criteria[camera.FQID] = BuildCriteria();
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                // Points still being typed: the camera keeps its last complete criteria.
                return;
            }
            // The string value names the rule, so the host sees the filter change.
            _filterValue.Text = _ruleType.SelectedItem.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The static event would otherwise keep this control alive and call it after
                // disposal. Closing playback ends the frames this control asked for.
                VCASearchAgentSearchDefinition.UpdateCameraItems -= OnUpdateCameraItems;
                VCASearchAgentSearchDefinition.PlaybackSrc.ClosePlayback();
            }
            base.Dispose(disposing);
        }
    }
}
