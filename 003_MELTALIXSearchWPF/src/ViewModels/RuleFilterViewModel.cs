/*
 * The rule part of the search criteria: whether a rule is used, its type, the region (intrusion,
 * loitering) or line (line crossing) drawn on the camera snapshot, the crossing direction and the
 * loitering stay time. Every change raises OnModified.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class RuleFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Fired after each change made through Modified and after each "Vertices" change of either
        /// canvas. It carries EventArgs.Empty, so listeners must read the current state themselves.
        /// </summary>
        public event EventHandler OnModified;

        /// <summary>
        /// Starts true. Reset and LoadModel never change it, and only SaveModel passes it to the
        /// model.
        /// </summary>
        private bool _isRuleTypeEnabled = true;
        private bool _isRuleTypeSelected;
        private string _ruleType = SearchCriteriaData.RuleType.Intrusion;
        private string _direction = SearchCriteriaData.Direction.Any;
        private uint _loiteringStayTime = SearchCriteriaData.LoiteringStayTime;
        private ImageSource _cameraThumbnail;

        public IList<string> RuleTypes { get; } = new List<string>
        {
            SearchCriteriaData.RuleType.Intrusion,
            SearchCriteriaData.RuleType.LineCrossing,
            SearchCriteriaData.RuleType.Loitering
        };

        public IList<string> Directions { get; } = new List<string>
        {
            SearchCriteriaData.Direction.Any,
            SearchCriteriaData.Direction.OutIn,
            SearchCriteriaData.Direction.InOut
        };

        /// <summary>
        /// Both canvases exist all the time. Only the one that matches RuleType is loaded and
        /// saved, and LoadModel resets the other.
        /// </summary>
        public RulePolygonCanvasViewModel RegionCanvas { get; } = new RulePolygonCanvasViewModel();

        public RuleLineCanvasViewModel LineCanvas { get; } = new RuleLineCanvasViewModel();

        /// <summary>
        /// False unless exactly one camera with a scene-search licence is selected.
        /// </summary>
        public bool IsRuleTypeEnabled
        {
            get => _isRuleTypeEnabled;
            set
            {
                _isRuleTypeEnabled = value;
                Modified(nameof(IsRuleTypeEnabled));
            }
        }

        public bool IsRuleTypeSelected
        {
            get => _isRuleTypeSelected;
            set
            {
                _isRuleTypeSelected = value;
                Modified(nameof(IsRuleTypeSelected));
            }
        }

        public string RuleType
        {
            get => _ruleType;
            set
            {
                // A null value is ignored, but a text that is not in RuleTypes is still accepted.
                // IsLineCrossing and IsLoitering are raised after Modified, so OnModified
                // listeners run before those two notifications.
                if (value == null) return;
                _ruleType = value;
                Modified(nameof(RuleType));
                OnPropertyChanged(nameof(IsLineCrossing));
                OnPropertyChanged(nameof(IsLoitering));
            }
        }

        /// <summary>
        /// Decides which canvas LoadModel and SaveModel use. Every type other than line crossing,
        /// including an unknown one, uses RegionCanvas.
        /// </summary>
        public bool IsLineCrossing => RuleType == SearchCriteriaData.RuleType.LineCrossing;

        public bool IsLoitering => RuleType == SearchCriteriaData.RuleType.Loitering;

        public string Direction
        {
            get => _direction;
            set
            {
                if (value == null) return;
                _direction = value;
                Modified(nameof(Direction));
            }
        }

        public uint LoiteringStayTime
        {
            get => _loiteringStayTime;
            set
            {
                _loiteringStayTime = value;
                Modified(nameof(LoiteringStayTime));
            }
        }

        /// <summary>
        /// Snapshot of the selected camera, the background the rule is drawn on.
        /// </summary>
        public ImageSource CameraThumbnail
        {
            get => _cameraThumbnail;
            set
            {
                _cameraThumbnail = value;
                Modified(nameof(CameraThumbnail));
            }
        }

        public RuleFilterViewModel()
        {
            // Both canvases report to Canvas_PropertyChanged, so editing either one counts as a
            // modification, even the canvas that is not in use.
            RegionCanvas.PropertyChanged += Canvas_PropertyChanged;
            LineCanvas.PropertyChanged += Canvas_PropertyChanged;
        }

        /// <summary>
        /// Each step goes through a setter or a canvas reset, so one Reset fires OnModified many
        /// times. The four setters fire four times and the region canvas fires five more (one clear
        /// and four adds), plus whatever the line canvas raises.
        /// </summary>
        public void Reset()
        {
            IsRuleTypeSelected = false;
            RuleType = SearchCriteriaData.RuleType.Intrusion;
            Direction = SearchCriteriaData.Direction.Any;
            LoiteringStayTime = SearchCriteriaData.LoiteringStayTime;
            RegionCanvas.Reset();
            LineCanvas.Reset();
        }

        public void LoadModel(SearchCriteriaModel model)
        {
            IsRuleTypeSelected = model.IsRuleTypeSelected;
            // RuleType is set before IsLineCrossing is read below, so the canvas is chosen by the
            // loaded type. A null type or direction in the model keeps the current value.
            RuleType = model.RuleType;
            Direction = model.Direction;
            LoiteringStayTime = model.LoiteringStayTime;
            // Resetting the unused canvas means that a later switch of rule type shows that
            // canvas's default shape instead of leftover points.
            if (IsLineCrossing)
            {
                LineCanvas.LoadModel(model);
                RegionCanvas.Reset();
            }
            else
            {
                RegionCanvas.LoadModel(model);
                LineCanvas.Reset();
            }
        }

        public void SaveModel(SearchCriteriaModel model)
        {
            model.IsRuleTypeEnabled = IsRuleTypeEnabled;
            // A rule drawn on one camera's snapshot applies only while rules are enabled.
            model.IsRuleTypeSelected = IsRuleTypeSelected && IsRuleTypeEnabled;
            model.RuleType = RuleType;
            model.Direction = Direction;
            model.LoiteringStayTime = LoiteringStayTime;
            // Only the points of the active canvas are saved. For example, the default region on
            // 400 x 300 is saved as [[2500,2500],[7500,2500],[7500,7500],[2500,7500]].
            model.RulePoints = IsLineCrossing ? LineCanvas.SaveModel() : RegionCanvas.SaveModel();
        }

        private void Canvas_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Vertices" counts, so a change of a canvas's CanvasWidth or CanvasHeight does
            // not fire OnModified.
            if (e.PropertyName == "Vertices")
                OnModified?.Invoke(this, EventArgs.Empty);
        }

        private void Modified(string propertyName)
        {
            // PropertyChanged is raised first, so bindings see the new value before OnModified
            // listeners run.
            OnPropertyChanged(propertyName);
            OnModified?.Invoke(this, EventArgs.Empty);
        }
    }
}
