/*
 * Keeps the drawable state of a video-analytics overlay in step with XML messages: each XML string
 * is parsed into a Hagrid, and Proc dispatches every entry of its Events list to a handler for
 * project, rule, event, metadata or status content. Rule content becomes line, field and
 * exclusive-area shapes. Metadata frames become human, face, vehicle and cell-motion shapes.
 * Events raise alarms on the rule shapes whose name matches, while status content and the option
 * converters edit the shared RendererVCAOption. ParseMetadataXML first compares each message with
 * the last stored message of its kind and dispatches only when a change flag is set. The rule flag
 * stays true until a caller clears it, while the project and status flags are recomputed on every
 * metadata parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using MELTALIX.Enhancer.Common;
using MELTALIX.Enhancer.XMLParser;
using MELTALIX.Enhancer.DllLoader;

namespace MELTALIX.Enhancer.Shapes
{
    public class Maxime
    {
        /// <summary>
        /// Private data
        /// </summary>
        private XMLParser.Project m_project = new XMLParser.Project("Project", DateTime.UtcNow.ToString("u"));
        /// <summary>
        /// Rule shapes are appended by the AddRule* methods and emptied by ClearRuleShapes; line
        /// and field shapes also carry a RepaintEvent subscription to RepaintFunction.
        /// </summary>
        private List<Shapes.LineDetection> m_lineDetectionShapes = new List<Shapes.LineDetection>();
        private List<Shapes.FieldDetection> m_fieldDetectionShapes = new List<Shapes.FieldDetection>();
        private List<Shapes.Polygon> m_exclusiveAreaShapes = new List<Shapes.Polygon>();
        /// <summary>
        /// Object shapes are rebuilt from metadata frames: they are emptied at the start of each
        /// frame set and appended for continuation frames.
        /// </summary>
        private List<Shapes.Human> m_humanShapes = new List<Shapes.Human>();
        private List<Shapes.Face> m_faceShapes = new List<Shapes.Face>();
        private List<Shapes.Vehicle> m_vehicleShapes = new List<Shapes.Vehicle>();
        /// <summary>
        /// Replaced by a new instance in ClearMetadataShapes, so a reference taken earlier through
        /// CellMotionShapes stops receiving updates.
        /// </summary>
        private Shapes.CellMotion m_cellMotionShapes = new Shapes.CellMotion();

        /// <summary>
        /// Attached to the RepaintEvent of every new line and field shape when it is built, and
        /// detached in ClearRuleShapes. Shapes built before this field is assigned get whatever
        /// value it held at that moment.
        /// </summary>
        public EventHandler RepaintFunction;

        /// <summary>
        /// Passed to BoundingBox3DBuilder for every human object, together with the current
        /// project's JSON.
        /// </summary>
        public LibvcaWrapper Libvca;

        /// <summary>
        /// Holds the GetVCADefaultOption value only after ResetVCARenderOption or ResetParameters
        /// has run; until then it has its field default. ProcStatus, both Convert*ToVCAOption
        /// methods and ResetVCARenderOption write to it.
        /// </summary>
        private DllLoader.RendererVCAOption m_vcaOption;

        /// <summary>
        /// Last accepted message of each kind. A null entry makes the next message of that kind
        /// count as changed without any comparison.
        /// </summary>
        private XMLParser.Hagrid m_previousRubeusRule;
        private XMLParser.Hagrid m_previousRubeusProject;
        private XMLParser.Hagrid m_previousRubeusStatus;

        /// <summary>
        /// Change flags set by the parse methods and exposed through the public properties below.
        /// </summary>
        private bool m_bProjectChanged;
        private bool m_bRuleChanged;
        private bool m_bMetaDataChanged;
        private bool m_bEventChanged;
        private bool m_bVCAOptionChanged;
        private bool m_bStatusChanged;

        /// <summary>
        /// True when the last metadata frame closed its frame set; other message kinds leave it
        /// unchanged.
        /// </summary>
        private bool m_bIsMetaDataCompleted;
        private bool m_bIsHumanBBox2D;

        /// <summary>
        /// Last XML text accepted as rule or project input.
        /// </summary>
        private string m_vcaRuleXml;
        private string m_vcaProjectXml;

        /// <summary>
        /// The setter is how callers acknowledge a rule change, because UpdateRuleChangedFlag can
        /// raise this flag but never lowers it.
        /// </summary>
        public bool RuleChanged { get { return m_bRuleChanged; } set { m_bRuleChanged = value; } }
        public bool ProjectChanged { get { return m_bProjectChanged; } set { m_bProjectChanged = value; } }
        public bool MetaDataChanged { get { return m_bMetaDataChanged; } set { m_bMetaDataChanged = value; } }
        public bool IsMetaDataCompleted { get { return m_bIsMetaDataCompleted; } set { m_bIsMetaDataCompleted = value; } }
        public bool VCAOptionChanged { get { return m_bVCAOptionChanged; } set { m_bVCAOptionChanged = value; } }
        public bool StatusChanged { get { return m_bStatusChanged; } set { m_bStatusChanged = value; } }

        public DllLoader.RendererVCAOption VCAOption { get { return m_vcaOption; } }

        /// <summary>
        /// These getters return the live internal lists, so changes a caller makes to them change
        /// the overlay state directly.
        /// </summary>
        public List<Shapes.LineDetection> LineDetectionShapes { get { return m_lineDetectionShapes; } }
        public List<Shapes.FieldDetection> FieldDetectionShapes { get { return m_fieldDetectionShapes; } }
        public List<Shapes.Polygon> ExclusiveAreaShapes { get { return m_exclusiveAreaShapes; } }

        public List<Shapes.Human> HumanShapes { get { return m_humanShapes; } }
        public List<Shapes.Face> FaceShapes { get { return m_faceShapes; } }
        public List<Shapes.Vehicle> VehicleShapes { get { return m_vehicleShapes; } }
        /// <summary>
        /// Returns the current instance, which ClearMetadataShapes replaces.
        /// </summary>
        public Shapes.CellMotion CellMotionShapes { get { return m_cellMotionShapes; } }

        /// <summary>
        /// Written by ParseVCARuleXML, and by ParseMetadataXML while RuleChanged is set.
        /// </summary>
        public string VCARuleXml
        {
            get { return m_vcaRuleXml; }
            set { m_vcaRuleXml = value; }
        }

        public string VCAProjectXml
        {
            get { return m_vcaProjectXml; }
            set { m_vcaProjectXml = value; }
        }

        /// <summary>
        /// When true, humans are drawn as 2D boxes even if the 3D builder succeeds.
        /// </summary>
        public bool IsHumanBBox2D { get { return m_bIsHumanBBox2D; } set { m_bIsHumanBBox2D = value; } }

        public void ResetParameters()
        {
            // A fresh project keeps m_project non-null, so later metadata frames still reach the
            // object builders, using this new project's JSON.
            m_project = new XMLParser.Project("Project", DateTime.UtcNow.ToString("u"));

            // Clearing the stored messages makes the next rule, project or status message count as
            // changed in ParseMetadataXML.
            m_previousRubeusRule = null;
            m_previousRubeusProject = null;
            m_previousRubeusStatus = null;

            // After these three calls the VCAOptionChanged, RuleChanged and MetaDataChanged flags
            // are all true, because each clear or reset method raises its own flag.
            ResetVCARenderOption();
            ClearRuleShapes();
            ClearMetadataShapes();
        }


        /// <summary>
        /// Update vca rule from another function. Overwrite m_vcaRuleXml if it has been updated.
        /// </summary>
        /// <param name="xml"></param>
        public void ParseVCARuleXML(string xml)
        {
            // Null or empty input is ignored, and no state changes.
            if (!string.IsNullOrEmpty(xml))
            {
                // Any exception from parsing or from a handler is swallowed. The flags and the
                // stored XML assigned after the failing point keep their old values, while shapes
                // already added by earlier events remain.
                try
                {
                    // Every event in the message is dispatched, whatever its content type. Rule
                    // events append to the current shape lists; nothing clears them first.
                    var rubeus = new XMLParser.Hagrid(xml);
                    // An invalid message leaves the flags, the stored message and the stored XML
                    // unchanged.
                    if (rubeus.IsValid())
                    {
                        rubeus.Events.ForEach(Proc);

                        m_bRuleChanged = true;
                        // Storing the parsed message means a later identical rule message through
                        // ParseMetadataXML compares equal in UpdateRuleChangedFlag and does not
                        // clear the rule shapes.
                        m_previousRubeusRule = rubeus;
                        m_vcaRuleXml = xml;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Update vca project from another function. Overwrite m_vcaProjectXml if it has been updated.
        /// </summary>
        /// <param name="xml"></param>
        public void ParseVCAProjectXML(string xml)
        {
            // Same flow as ParseVCARuleXML, but it raises ProjectChanged and stores the message as
            // the previous project. A project event inside it replaces m_project through
            // ProcProject.
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    var rubeus = new XMLParser.Hagrid(xml);
                    if (rubeus.IsValid())
                    {
                        rubeus.Events.ForEach(Proc);

                        m_bProjectChanged = true;
                        m_previousRubeusProject = rubeus;
                        m_vcaProjectXml = xml;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Update vca metadata. return true if it has been updated.
        /// </summary>
        /// <param name="xml"></param>
        public bool ParseMetadataXML(string xml)
        {
            // The result is true only when the events were dispatched. It is false for empty or
            // invalid input, for a message with no change flag set, and when an exception occurs.
            bool bMetaDataUpdated = false;
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    var rubeus = new XMLParser.Hagrid(xml);
                    if (rubeus.IsValid())
                    {
                        // Sets every change flag from the first event's type and from comparison
                        // with the stored messages. If the rule branch finds a change, it clears
                        // the rule shapes here, before the events are dispatched below.
                        CheckVCADataRepaintFlags(rubeus);

                        // A metadata frame always sets MetaDataChanged and is dispatched. A rule
                        // message identical to the stored one sets no new flag, so it is skipped
                        // only if a caller has already cleared RuleChanged; any non-project,
                        // non-status message lowers ProjectChanged and StatusChanged.
                        if (m_bMetaDataChanged || m_bRuleChanged || m_bProjectChanged || 
                            m_bEventChanged || m_bStatusChanged)
                        {
                            rubeus.Events.ForEach(Proc);
                            bMetaDataUpdated = true;
                        }

                        // The rule flag takes precedence: when both flags are set, only
                        // m_vcaRuleXml receives the input.
                        if (m_bRuleChanged)
                        {
                            m_vcaRuleXml = xml;
                        }
                        else if (m_bProjectChanged)
                        {
                            m_vcaProjectXml = xml;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return bMetaDataUpdated;
        }



        /// <summary>
        /// Replaces the project that later metadata frames are built against. The cast relies on
        /// Proc having matched ContentType.Project.
        /// </summary>
        private void ProcProject(XMLParser.VCAContent vcaData)
        {
            m_project = (XMLParser.Project)vcaData;
        }

        /// <summary>
        /// Picks the shape builder by RuleType. Each adder uses an "as" cast, so a rule whose class
        /// does not match its type adds nothing, and unlisted types are ignored.
        /// </summary>
        private void ProcRule(XMLParser.VCAContent vcaData)
        {
            if (vcaData == null)
            {
                return;
            }

            var rule = (XMLParser.Rule)vcaData;
            switch (rule.RuleType)
            {
                case RuleType.ExclusiveArea:
                    AddRuleExclusiveAreaShapes(rule);
                    break;
                case RuleType.LineCrossingDetection:
                    AddRuleLineDetectionShapes(rule);
                    break;
                // All of these rule types share the RuleSmartVCA field layout and become plain
                // field shapes.
                case RuleType.CrowdDetection:
                case RuleType.IntrusionDetection:
                case RuleType.LoiteringDetection:
                case RuleType.MissingObjectDetection:
                case RuleType.UnattendedObjectDetection:
                case RuleType.FaceDetection:
                case RuleType.RunningDetection:
                case RuleType.SmartTrackingDetection:
                case RuleType.ParkingViolationDetection:
                    AddRuleFieldDetectionShapes_SmartVCA(rule);
                    break;
                case RuleType.RestrictedZoneDetection:
                    AddRuleFieldDetectionShapes_RestrictedZoneDetection(rule);
                    break;
                case RuleType.MotionDetection:
                    AddRuleFieldDetectionShapes_MotionDetection(rule);
                    break;
                default:
                    break;
            }
        }

        private void ProcMetaData(XMLParser.VCAContent vcaData)
        {
            // The cast relies on Proc having matched ContentType.MetaData.
            var metadata = (XMLParser.MetaData)vcaData;

            // Continue has the form "part/total". A missing value, a part of "1", or anything that
            // does not split into two pieces starts a new frame set and clears previous objects.
            // For example, "1/3" clears, "2/3" and "3/3" append, and "x" clears.
            var bFlushPreviousObjectMetaData = true;
            if (!string.IsNullOrEmpty(metadata.Frame.Continue))
            {
                var splittedContinue = metadata.Frame.Continue.Split('/');
                if (splittedContinue.Length == 2 && splittedContinue[0] != "1")
                {
                    bFlushPreviousObjectMetaData = false;
                }
            }

            // Objects are built against the most recently processed project, whichever message
            // delivered it.
            this.UpdateMetadataObjectShapes(m_project, metadata.Frame.Objects, bFlushPreviousObjectMetaData);
            this.UpdateMetadataCellMotionShapes(metadata.Frame.CellMotion, bFlushPreviousObjectMetaData);
        }

        private void ProcEvent(VCAContent vcaData)
        {
            if (vcaData == null)
            {
                return;
            }

            // Only cell-motion and behavior-alarm events affect shapes; every other event data
            // type is ignored.
            var eventData = (XMLParser.Event)vcaData;
            switch (eventData.DataType)
            {
                case EventDataType.CellMotionInfo:
                    this.TriggerCellMotionShapes(vcaData);
                    break;
                case EventDataType.BehaviorAlarmInfo:
                    this.TriggerBehaviorAlarmShapes(vcaData);
                    break;
                default:
                    break;
            }
        }

        private void ProcStatus(VCAContent vcaData)
        {
            if (vcaData == null)
            {
                return;
            }

            var status = (XMLParser.Status)vcaData;
            // Enable becomes 1 while the PTZ status is Waiting and 0 otherwise. This write does
            // not raise m_bVCAOptionChanged.
            m_vcaOption.Enable = (status.PTZInfo.Status == StatusPTZInfoStatus.Waiting) ? 1 : 0;
        }

        /// <summary>
        /// Central dispatcher for every parse method. Null entries and unknown content types are
        /// skipped, and each handler casts to its concrete class without further checks, relying on
        /// this switch.
        /// </summary>
        private void Proc(VCAContent vcaData)
        {
            if (vcaData == null)
            {
                return;
            }

            switch (vcaData.Type)
            {
                case ContentType.Project:
                    ProcProject(vcaData);
                    break;
                case ContentType.Rule:
                    ProcRule(vcaData);
                    break;
                case ContentType.Event:
                    ProcEvent(vcaData);
                    break;
                case ContentType.MetaData:
                    ProcMetaData(vcaData);
                    break;
                case ContentType.Status:
                    ProcStatus(vcaData);
                    break;
                default:
                    break;
            }
        }

        private void CheckVCADataRepaintFlags(XMLParser.Hagrid rubeus)
        {
            // A message is classified by its first event only. An empty Events list leaves the
            // metadata, event, project and status flags false and the rule flag unchanged.
            m_bMetaDataChanged = rubeus.Events.Count > 0 && 
                                 rubeus.Events[0].Type == ContentType.MetaData;

            m_bEventChanged =   rubeus.Events.Count > 0 && 
                                rubeus.Events[0].Type == ContentType.Event;

            // These run before any dispatch, so the rule shapes may already be cleared by the time
            // ParseMetadataXML processes the events.
            UpdateRuleChangedFlag(rubeus);
            UpdateProjectChangedFlag(rubeus);
            UpdateStatusChangedFlag(rubeus);
            UpdateMetaDataCompletedFlag(rubeus);
        }

        /// <summary>
        /// Update Rule's Changed Flag
        /// </summary>
        /// <param name="rubeus"></param>
        private void UpdateRuleChangedFlag(XMLParser.Hagrid rubeus)
        {
            // Becomes true when this message is rule content and either no rule message is stored
            // or ComparesRubeusEvents_Rules reports a difference.
            bool bRuleChanged = false;
            if (rubeus.Events.Count > 0 && rubeus.Events[0].Type == ContentType.Rule)
            {
                if (m_previousRubeusRule == null)
                {
                    bRuleChanged = true;
                }
                else
                {
                    bRuleChanged = ComparesRubeusEvents_Rules(rubeus, m_previousRubeusRule);
                }

                // Clearing here lets the dispatch that follows rebuild the shapes from this
                // message alone. ClearRuleShapes also sets m_bRuleChanged itself.
                if (bRuleChanged)
                {
                    ClearRuleShapes();
                }
                // The stored message is replaced even when nothing differs, so the next comparison
                // is made against the newest message.
                m_previousRubeusRule = rubeus;
            }

            // The flag is only ever raised here, so a change stays visible until a caller resets
            // RuleChanged. The project and status flags below are overwritten instead.
            if (!m_bRuleChanged)
            {
                m_bRuleChanged = bRuleChanged;
            }
        }

        /// <summary>
        /// Update Project's Changed Flag
        /// </summary>
        /// <param name="rubeus"></param>
        private void UpdateProjectChangedFlag(XMLParser.Hagrid rubeus)
        {
            // Any non-project message sets ProjectChanged back to false, unlike the rule flag.
            bool bProjectChanged = false;
            if (rubeus.Events.Count > 0 && rubeus.Events[0].Type == ContentType.Project)
            {
                if (m_previousRubeusProject == null)
                {
                    bProjectChanged = true;
                }
                else
                {
                    bProjectChanged = ComparesRubeusEvents_Project(rubeus, m_previousRubeusProject);
                }

                m_previousRubeusProject = rubeus;
            }

            m_bProjectChanged = bProjectChanged;
        }

        private void UpdateStatusChangedFlag(XMLParser.Hagrid rubeus)
        {
            // Like the project flag, this is recomputed on every call and is false for any
            // non-status message.
            bool bStatusChanged = false;
            if (rubeus.Events.Count > 0 && rubeus.Events[0].Type == ContentType.Status)
            {
                if (m_previousRubeusStatus == null)
                {
                    bStatusChanged = true;
                }
                else
                {
                    bStatusChanged = ComparesRubeusEvents_Status(rubeus, m_previousRubeusStatus);
                }

                m_previousRubeusStatus = rubeus;
            }
            
            m_bStatusChanged = bStatusChanged;
        }

        /// <summary>
        /// Returns true on the first difference found. Rules are compared pairwise by position, so
        /// the same rules in a different order count as changed.
        /// </summary>
        private bool ComparesRubeusEvents_Rules(XMLParser.Hagrid rubeus1, XMLParser.Hagrid rubeus2)
        {
            if (rubeus1.Events.Count != rubeus2.Events.Count)
            {
                return true;
            }

            for (int i = 0; i < rubeus1.Events.Count; i++)
            {
                // A non-rule entry in either message counts as a difference, so a mixed message is
                // always treated as changed.
                if (rubeus1.Events[i].Type != ContentType.Rule || 
                    rubeus2.Events[i].Type != ContentType.Rule)
                {
                    return true;
                }

                var rule1 = (XMLParser.Rule)rubeus1.Events[i];
                var rule2 = (XMLParser.Rule)rubeus2.Events[i];
                if (rule1.RuleType != rule2.RuleType)
                {
                    return true;
                }

                // Exclusive areas are compared by their fields only, not by name, because the
                // shapes they produce carry no name.
                if (rule1.RuleType == RuleType.ExclusiveArea)
                {
                    var ruleExclusiveArea1 = (XMLParser.RuleExclusiveArea)rule1;
                    var ruleExclusiveArea2 = (XMLParser.RuleExclusiveArea)rule2;

                    if (ruleExclusiveArea1.Fields.Count != ruleExclusiveArea2.Fields.Count)
                    {
                        return true;
                    }

                    for (int j = 0; j < ruleExclusiveArea1.Fields.Count; j++)
                    {
                        // Each field is compared element by element in order. The same points
                        // starting from a different vertex therefore count as changed.
                        if (!ruleExclusiveArea1.Fields[j].SequenceEqual(ruleExclusiveArea2.Fields[j]))
                        {
                            return true;
                        }
                    }
                }
                else if (rule1.RuleType == RuleType.LineCrossingDetection)
                {
                    var ruleLineCrossDetection1 = (XMLParser.RuleLineCrossDetection)rule1;
                    var ruleLineCrossDetection2 = (XMLParser.RuleLineCrossDetection)rule2;

                    // Line rules compare the name, the line count, and each line's points in
                    // order.
                    if (!ruleLineCrossDetection1.RuleName.Equals(ruleLineCrossDetection2.RuleName))
                    {
                        return true;
                    }

                    if (ruleLineCrossDetection1.Lines.Count != ruleLineCrossDetection2.Lines.Count)
                    {
                        return true;
                    }

                    for (int j = 0; j < ruleLineCrossDetection1.Lines.Count; j++)
                    {
                        if (!ruleLineCrossDetection1.Lines[j].SequenceEqual(ruleLineCrossDetection2.Lines[j]))
                        {
                            return true;
                        }
                    }
                }
                else if (rule1.RuleType == RuleType.MotionDetection)
                {
                    var ruleMotionDetection1 = (XMLParser.RuleMotionDetection)rule1;
                    var ruleMotionDetection2 = (XMLParser.RuleMotionDetection)rule2;

                    // Motion rules have a single polygon, so the name and that one sequence decide
                    // the result.
                    if (!ruleMotionDetection1.RuleName.Equals(ruleMotionDetection2.RuleName) || 
                        !ruleMotionDetection1.PolygonStd.SequenceEqual(ruleMotionDetection2.PolygonStd))
                    {
                        return true;
                    }
                }
                else if (rule1.RuleType == RuleType.RestrictedZoneDetection)
                {
                    var ruleRestrictedZoneDetection1 = (XMLParser.RuleRestrictedZoneDetection)rule1;
                    var ruleRestrictedZoneDetection2 = (XMLParser.RuleRestrictedZoneDetection)rule2;

                    // The two zone lists are compared separately; moving a polygon from one list
                    // to the other counts as changed.
                    if (!ruleRestrictedZoneDetection1.RuleName.Equals(ruleRestrictedZoneDetection2.RuleName) ||
                        ruleRestrictedZoneDetection1.RestrictedZone.Count != ruleRestrictedZoneDetection2.RestrictedZone.Count ||
                        ruleRestrictedZoneDetection1.DefinedZone.Count != ruleRestrictedZoneDetection2.DefinedZone.Count)
                    {
                        return true;
                    }

                    for (int j = 0; j < ruleRestrictedZoneDetection1.RestrictedZone.Count; j++)
                    {
                        if (!ruleRestrictedZoneDetection1.RestrictedZone[j].SequenceEqual(ruleRestrictedZoneDetection2.RestrictedZone[j]))
                        {
                            return true;
                        }
                    }

                    for (int j = 0; j < ruleRestrictedZoneDetection1.DefinedZone.Count; j++)
                    {
                        if (!ruleRestrictedZoneDetection1.DefinedZone[j].SequenceEqual(ruleRestrictedZoneDetection2.DefinedZone[j]))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Every other rule type is cast to RuleSmartVCA. If the object is not one, the
                    // InvalidCastException reaches the caller's catch.
                    var rule1_field = (XMLParser.RuleSmartVCA)rule1;
                    var rule2_field = (XMLParser.RuleSmartVCA)rule2;

                    if (!rule1_field.RuleName.Equals(rule2_field.RuleName))
                    {
                        return true;
                    }
                    // Two null field lists count as equal, and the loop continues with the next
                    // rule; a single null list counts as a difference.
                    if (rule1_field.Fields == null)
                    {
                        if (rule2_field.Fields != null)
                        {
                            return true;
                        }
                        continue;
                    }
                    if (rule2_field.Fields == null)
                    {
                        return true;
                    }
                    if (rule1_field.Fields.Count != rule2_field.Fields.Count)
                    {
                        return true;
                    }

                    for (int j = 0; j < rule1_field.Fields.Count; j++)
                    {
                        if (!rule1_field.Fields[j].SequenceEqual(rule2_field.Fields[j]))
                        {
                            return true;
                        }
                    }
                }
            }
            // Reached only when every rule pair matched in type, name and geometry.
            return false;
        }

        private bool ComparesRubeusEvents_Project(XMLParser.Hagrid rubeus1, XMLParser.Hagrid rubeus2)
        {
            // A project message must hold exactly one event; any other count counts as changed.
            if (rubeus1.Events.Count != 1 || rubeus2.Events.Count != 1)
            {
                return true;
            }

            if (rubeus1.Events[0].Type != ContentType.Project || 
                rubeus2.Events[0].Type != ContentType.Project)
            {
                return true;
            }

            var project1 = (XMLParser.Project)rubeus1.Events[0];
            var project2 = (XMLParser.Project)rubeus2.Events[0];

            // Scalar camera settings are compared with ==. A differing ModuleName case also counts
            // as changed, because Equals is ordinal.
            bool bIsCamHeightEqual = (project1.CamHeight == project2.CamHeight);
            bool bIsFishEyeEqual = (project1.IsFishEye == project2.IsFishEye);
            bool bIsModuleNameEqual = (project1.ModuleName.Equals(project2.ModuleName));
            bool bIsORGHeightEqual = (project1.ORGHeight == project2.ORGHeight);
            bool bIsORGWidthEqual = (project1.ORGWidth == project2.ORGWidth);
            bool bIsRollAngleEqual = (project1.RollAngle == project2.RollAngle);
            bool bIsTiltAngleEqual = (project1.TiltAngle == project2.TiltAngle);
            bool bIsZoomPosEqual = (project1.ZoomPos == project2.ZoomPos);

            if (!bIsCamHeightEqual ||
                !bIsFishEyeEqual ||
                !bIsModuleNameEqual ||
                !bIsORGHeightEqual ||
                !bIsORGWidthEqual ||
                !bIsRollAngleEqual ||
                !bIsTiltAngleEqual ||
                !bIsZoomPosEqual)
            {
                return true;
            }

            // M1 is equal only when its rank, the length of each dimension and its elements in
            // row-major order all match. For example, a 2x3 and a 3x2 array of the same six values
            // differ on the lengths.
            var bIsM1Equal = (project1.M1.Rank == project2.M1.Rank) &&
                             (Enumerable.Range(0, project1.M1.Rank).All(dimension => project1.M1.GetLength(dimension) == project2.M1.GetLength(dimension))) &&
                             (project1.M1.Cast<double>().SequenceEqual(project2.M1.Cast<double>()));
            var bIsD1Equal = project1.D1.SequenceEqual(project2.D1);

            if (!bIsM1Equal || !bIsD1Equal)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A status message must hold exactly one event. Only the PTZ status value takes part in
        /// the comparison.
        /// </summary>
        private bool ComparesRubeusEvents_Status(XMLParser.Hagrid rubeus1, XMLParser.Hagrid rubeus2)
        {
            if (rubeus1.Events.Count != 1 || rubeus2.Events.Count != 1)
            {
                return true;
            }

            if (rubeus1.Events[0].Type != ContentType.Status ||
                rubeus2.Events[0].Type != ContentType.Status)
            {
                return true;
            }

            var status1 = (XMLParser.Status)rubeus1.Events[0];
            var status2 = (XMLParser.Status)rubeus2.Events[0];

            var bIsPTZInfoStatusEqual = (status1.PTZInfo.Status == status2.PTZInfo.Status);
            if (!bIsPTZInfoStatusEqual)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update MetaDataCompletedFlag
        /// </summary>
        /// <param name="rubeus"></param>
        private void UpdateMetaDataCompletedFlag(XMLParser.Hagrid rubeus)
        {
            // Only a metadata message updates this flag. An empty Continue value counts as
            // complete; "3/3" is complete, "2/3" is not, and "1/2/3" is not because it splits into
            // three parts.
            if (rubeus.Events.Count > 0 && rubeus.Events[0].Type == ContentType.MetaData)
            {
                var metadataEvent = (XMLParser.MetaData)rubeus.Events[0];

                m_bIsMetaDataCompleted = false;
                if (string.IsNullOrEmpty(metadataEvent.Frame.Continue))
                {
                    m_bIsMetaDataCompleted = true;
                }
                else
                {
                    var parts = metadataEvent.Frame.Continue.Split('/');
                    if (parts.Length == 2 && parts[0] == parts[1])
                    {
                        m_bIsMetaDataCompleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Produces one shape per line, each named after the rule so that
        /// TriggerBehaviorAlarmShapes can find it. Lines whose builder fails or yields no points
        /// are skipped.
        /// </summary>
        private void AddRuleLineDetectionShapes(XMLParser.Rule rule)
        {
            var linecrossdetection = rule as XMLParser.RuleLineCrossDetection;
            if (linecrossdetection != null)
            {
                foreach (var line in linecrossdetection.Lines)
                {
                    var builder = new LineDetectionBuilder { Name = linecrossdetection.RuleName, Line = line };
                    if (builder.Build() && builder.Points.Count > 0)
                    {
                        var shape = new Shapes.LineDetection();
                        shape.Name = builder.Name;
                        shape.Points = builder.Points;
                        shape.Triggered = false;
                        shape.RepaintEvent += RepaintFunction;

                        m_lineDetectionShapes.Add(shape);
                    }
                }
            }
        }
        /// <summary>
        /// A rule with a null Fields list adds nothing. Each field becomes its own shape under the
        /// rule's name.
        /// </summary>
        private void AddRuleFieldDetectionShapes_SmartVCA(XMLParser.Rule rule)
        {
            var smartVCA = rule as XMLParser.RuleSmartVCA;

            if(smartVCA != null)
            {
                smartVCA.Fields?.ForEach(field =>
                {
                    var builder = new FieldDetectionBuilder { Name = smartVCA.RuleName, Field = field };
                    if (builder.Build() && builder.Points.Count > 0)
                    {
                        var shape = new Shapes.FieldDetection();
                        shape.Name = builder.Name;
                        shape.Points = builder.Points;
                        shape.Triggered = false;
                        shape.RepaintEvent += RepaintFunction;

                        m_fieldDetectionShapes.Add(shape);
                    }
                });
            }
        }
        private void AddRuleFieldDetectionShapes_MotionDetection(XMLParser.Rule rule)
        {
            var motiondetection = rule as XMLParser.RuleMotionDetection;
            // Scheduled motion rules produce no shape, so unscheduled cell-motion events have
            // nothing of theirs to alarm.
            if (motiondetection != null && !motiondetection.IsScheduled)
            {
                var builder = new FieldDetectionBuilder { Name = motiondetection.RuleName, Field = motiondetection.PolygonStd };
                if (builder.Build() && builder.Points.Count > 0)
                {
                    var shape = new Shapes.FieldDetection();
                    shape.Name = builder.Name;
                    shape.Points = builder.Points;
                    shape.Triggered = false;
                    shape.RepaintEvent += RepaintFunction;

                    m_fieldDetectionShapes.Add(shape);
                }
            }
        }
        /// <summary>
        /// Restricted and defined zones both become field shapes under the same rule name, so one
        /// behavior alarm for the rule triggers all of them.
        /// </summary>
        private void AddRuleFieldDetectionShapes_RestrictedZoneDetection(XMLParser.Rule rule)
        {
            var restrictedzoneDetection = rule as XMLParser.RuleRestrictedZoneDetection;
            if (restrictedzoneDetection != null)
            {
                foreach (var field in restrictedzoneDetection.RestrictedZone)
                {
                    var builder = new FieldDetectionBuilder { Name = restrictedzoneDetection.RuleName, Field = field };
                    if (builder.Build() && builder.Points.Count > 0)
                    {
                        var shape = new Shapes.FieldDetection();
                        shape.Name = builder.Name;
                        shape.Points = builder.Points;
                        shape.Triggered = false;
                        shape.RepaintEvent += RepaintFunction;

                        m_fieldDetectionShapes.Add(shape);
                    }
                }

                foreach (var field in restrictedzoneDetection.DefinedZone)
                {
                    var builder = new FieldDetectionBuilder { Name = restrictedzoneDetection.RuleName, Field = field };
                    if (builder.Build() && builder.Points.Count > 0)
                    {
                        var shape = new Shapes.FieldDetection();
                        shape.Name = builder.Name;
                        shape.Points = builder.Points;
                        // LineType 1 marks defined-zone shapes; restricted-zone shapes keep the
                        // default value.
                        shape.LineType = 1;
                        shape.Triggered = false;
                        shape.RepaintEvent += RepaintFunction;

                        m_fieldDetectionShapes.Add(shape);
                    }
                }
            }
        }

        /// <summary>
        /// Exclusive-area shapes have no name and no repaint subscription, so alarms never reach
        /// them.
        /// </summary>
        private void AddRuleExclusiveAreaShapes(XMLParser.Rule rule)
        {
            var exclusiveArea = rule as XMLParser.RuleExclusiveArea;
            if (exclusiveArea != null)
            {
                foreach (var field in exclusiveArea.Fields)
                {
                    var builder = new ExclusiveAreaBuilder { Field = field };
                    if (builder.Build() && builder.Points.Count > 0)
                    {
                        var shape = new Shapes.Polygon();
                        shape.Points = builder.Points;

                        m_exclusiveAreaShapes.Add(shape);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the current RepaintFunction from each line and field shape before dropping
        /// them. Exclusive-area shapes were never subscribed, so they are only cleared.
        /// </summary>
        public void ClearRuleShapes()
        {
            foreach (var shape in m_lineDetectionShapes)
            {
                shape.RepaintEvent -= RepaintFunction;
            }

            foreach (var shape in m_fieldDetectionShapes)
            {
                shape.RepaintEvent -= RepaintFunction;
            }

            m_lineDetectionShapes.Clear();
            m_fieldDetectionShapes.Clear();
            m_exclusiveAreaShapes.Clear();

            // Raised unconditionally, so any clear, including one from ResetParameters, is
            // reported as a rule change.
            m_bRuleChanged = true;
        }

        private void UpdateMetadataObjectShapes(XMLParser.Project project, List<XMLParser.MetaDataObject> metadataObjects, bool clearPreviousShapes)
        {
            // The clear happens before the null check, so a frame that starts a new set still
            // empties the old objects when no project exists.
            if (clearPreviousShapes)
            {
                m_humanShapes.Clear();
                m_faceShapes.Clear();
                m_vehicleShapes.Clear();
            }

            if (project == null)
            {
                return;
            }

            // Object types other than human, face and vehicle are ignored.
            foreach (var metadataobj in metadataObjects)
            {
                if (metadataobj.Type == MetaDataObjectType.Human)
                {
                    UpdateHumanShapes(project, metadataobj);
                }
                else if (metadataobj.Type == MetaDataObjectType.Face)
                {
                    UpdateFaceShapes(metadataobj);
                }
                else if (metadataobj.Type == MetaDataObjectType.Vehicle)
                {
                    UpdateVehicleShapes(metadataobj);
                }
            }
        }

        private void UpdateHumanShapes(XMLParser.Project project, XMLParser.MetaDataObject metadataobj)
        {
            // Speed falls back to -1 when the object has no speed level.
            var builder3D = new BoundingBox3DBuilder
            {
                JSON = project.JSON,
                Libvca = Libvca,
                ID = metadataobj.Id,
                Centroid = metadataobj.Centroid,
                Height = metadataobj.Height,
                Speed = (metadataobj.SpeedLevel.HasValue ? metadataobj.SpeedLevel.Value:-1),
                Attributes = metadataobj.RuleAttributes,
                Origin = metadataobj.Origin
            };

            var builder2D = new BoundingBox2DBuilder
            {
                Rectangle = metadataobj.Pos2Ds.Count > 2 ? new Rect(metadataobj.Pos2Ds[0], metadataobj.Pos2Ds[2]) : new Rect(),
                Attributes = metadataobj.RuleAttributes,
                Pos2Ds = metadataobj.Pos2Ds,
                BasePoint = metadataobj.BasePoint,
                OriginBasePoint = metadataobj.OriginBasePoint
            };

            // Both builders always run, so the 2D result is ready if the 3D box fails or
            // IsHumanBBox2D is set.
            bool bBuildin3DBBox = builder3D.Build();
            bool bBuildin2DBBox = builder2D.Build();

            var shape = new Shapes.Human();
            shape.ID = builder3D.ID;
            shape.Height = builder3D.Height;
            shape.Speed = builder3D.Speed;
            // ID, height, speed and durations come from the 3D builder even when the 2D box is
            // used for drawing.
            shape.Durations = builder3D.Durations;
            shape.Loitering = false;

            // The 3D box is used when it builds and 2D mode is off; otherwise the 2D box is used
            // if it builds, and if neither builds the human is dropped.
            if (bBuildin3DBBox && m_bIsHumanBBox2D == false)
            {
                shape.Origin = builder3D.origin;
                shape.Peak = builder3D.Peak;
                shape.Points = builder3D.Points;
                shape.Is2DBlockStyle = false;               
                m_humanShapes.Add(shape);
            }
            else if (bBuildin2DBBox)
            {
                shape.Origin = builder2D.Origin;
                shape.Peak = builder2D.Peak;
                shape.Points = builder2D.Points;
                shape.Is2DBlockStyle = true;
                m_humanShapes.Add(shape);
            }
        }

        private void UpdateFaceShapes(XMLParser.MetaDataObject metadataobj)
        {
            // Objects of face type without face data are skipped.
            if (metadataobj.Face == null)
            {
                return;
            }

            var builder = new FaceBuilder { Rectangle = metadataobj.Face.Rectangle };
            if (builder.Build())
            {
                var shape = new Shapes.Face();
                shape.X = builder.X;
                shape.Y = builder.Y;
                shape.Width = builder.Width;
                shape.Height = builder.Height;

                m_faceShapes.Add(shape);
            }

        }

        private void UpdateVehicleShapes(XMLParser.MetaDataObject metadataobj)
        {
            // A vehicle needs exactly four positions. The rectangle spans the first and third as
            // opposite corners.
            if (metadataobj.Pos2Ds.Count != 4)
            {
                return;
            }

            var builder = new BoundingBox2DBuilder
            {
                Rectangle = new Rect(metadataobj.Pos2Ds[0], metadataobj.Pos2Ds[2]),
                Attributes = metadataobj.RuleAttributes,
                Pos2Ds = metadataobj.Pos2Ds,
                BasePoint = metadataobj.BasePoint,
                OriginBasePoint = metadataobj.OriginBasePoint
            };

            if (builder.Build())
            {
                var shape = new Shapes.Vehicle();
                shape.Points = builder.Points;
                shape.Durations = builder.Durations;

                m_vehicleShapes.Add(shape);
            }
        }

        private void UpdateMetadataCellMotionShapes(XMLParser.MetaDataCellMotion cellMotion, bool clearPreviousShapes)
        {
            // Cell motion is replaced only when a frame starts a new set, so continuation frames
            // keep the first frame's cells.
            if (clearPreviousShapes)
            {
                if (cellMotion != null)
                {
                    m_cellMotionShapes.ActiveCells = cellMotion.ActiveCells;
                    m_cellMotionShapes.Layout = cellMotion.Layout;
                }
                else
                {
                    // Without cell-motion data the active cells become an empty string, while the
                    // previous Layout is kept.
                    m_cellMotionShapes.ActiveCells = "";
                }
            }
        }

        public void ClearMetadataShapes()
        {
            m_humanShapes.Clear();
            m_faceShapes.Clear();
            m_vehicleShapes.Clear();

            // A new instance is created rather than reset, so callers holding the old
            // CellMotionShapes reference must read the property again.
            m_cellMotionShapes = new Shapes.CellMotion();

            m_bMetaDataChanged = true;
        }

        private void SetBehaviorAlarmObjects(int fieldIndex, List<XMLParser.BehaviorAlarmObject> objects)
        {
            // Null or empty object lists leave the shape's previously detected objects untouched.
            if (objects != null && objects.Count > 0)
            {
                var shapes = new List<Shapes.Polygon>();

                foreach (var bhobj in objects)
                {
                    var builder = new FieldObjectBuilder { Field = bhobj.Polygon2D };
                    if (builder.Build())
                    {
                        var shape = new Shapes.Polygon();
                        shape.Points = builder.Points;
                        shapes.Add(shape);
                    }
                }

                // fieldIndex comes from the loop in TriggerBehaviorAlarmShapes and must be a valid
                // index into m_fieldDetectionShapes. The list may be empty if every builder
                // failed.
                m_fieldDetectionShapes[fieldIndex].ObjectDetected(shapes);
            }
        }

        /// <summary>
        /// Matches by exact, case-sensitive rule name. Every line or field shape built from that
        /// rule is alarmed, for example every field of a multi-field rule.
        /// </summary>
        private void TriggerBehaviorAlarmShapes(VCAContent vcaData)
        {
            var bhAlarmInfo = (EventBehaviorAlarmInfo)vcaData;

            for (var i = 0; i < m_lineDetectionShapes.Count; i++)
            {
                if (bhAlarmInfo.RuleName.Equals(m_lineDetectionShapes[i].Name))
                {
                    m_lineDetectionShapes[i].BehaviorAlarm();
                }
            }

            for (var i = 0; i < m_fieldDetectionShapes.Count; i++)
            {
                if (bhAlarmInfo.RuleName.Equals(m_fieldDetectionShapes[i].Name))
                {
                    m_fieldDetectionShapes[i].BehaviorAlarm();

                    // Only missing- and unattended-object alarms carry object polygons to draw
                    // inside the alarmed field.
                    if (bhAlarmInfo.RuleType == RuleType.MissingObjectDetection || bhAlarmInfo.RuleType == RuleType.UnattendedObjectDetection)
                    {
                        this.SetBehaviorAlarmObjects(i, bhAlarmInfo.Objects);
                    }
                }
            }
        }

        private void TriggerCellMotionShapes(VCAContent vcaData)
        {
            var cellMotionInfo = (EventCellMotionInfo)vcaData;

            // Only unscheduled events with Trigger status alarm the field shapes whose name equals
            // the event's Name.
            if (!cellMotionInfo.IsScheduled && cellMotionInfo.Status == CellMotionStatus.Trigger)
            {
                for (var i = 0; i < m_fieldDetectionShapes.Count; i++)
                {
                    if (cellMotionInfo.Name.Equals(m_fieldDetectionShapes[i].Name))
                    {
                        m_fieldDetectionShapes[i].BehaviorAlarm();
                    }
                }
            }
        }

        public void ResetVCARenderOption()
        {
            // Also used by ConvertStringToVCAOption when the input string is rejected.
            m_vcaOption = DllLoader.Renderer.GetVCADefaultOption();
            m_bVCAOptionChanged = true;
        }

        public void ConvertStringToVCAOption(string option)
        {
            // Expects exactly ten digit characters, one for each option in a fixed order. For
            // example, "1101000010" sets Enable=1, ShowRule=1, ShowRuleName=0,
            // ShowTrackingBlock=1, ShowCellMotion=0 and ShowExclusiveArea=1. A non-digit character
            // makes int.Parse throw, after the earlier fields have already been set.
            if (!string.IsNullOrEmpty(option) && option.Length == 10)
            {
                m_vcaOption.Enable = int.Parse(option[0].ToString());
                m_vcaOption.ShowRule = int.Parse(option[1].ToString());
                m_vcaOption.ShowRuleName = int.Parse(option[2].ToString());
                m_vcaOption.ShowTrackingBlock = int.Parse(option[3].ToString());
                m_vcaOption.ShowTrackingPosition = int.Parse(option[4].ToString());
                m_vcaOption.ShowObjectID = int.Parse(option[5].ToString());
                m_vcaOption.ShowObjectSpeed = int.Parse(option[6].ToString());
                m_vcaOption.ShowObjectDuration = int.Parse(option[7].ToString());
                m_vcaOption.ShowExclusiveArea = int.Parse(option[8].ToString());
                m_vcaOption.ShowCellMotion = int.Parse(option[9].ToString());
            }
            else
            {
                // Null, empty or wrong-length strings reset every option to its default instead of
                // keeping the current values.
                m_vcaOption = DllLoader.Renderer.GetVCADefaultOption();
            }

            // The flag is raised in both branches.
            m_bVCAOptionChanged = true;
        }

        public string ConvertVCAOptionToString()
        {
            // Produces the ten-character form that ConvertStringToVCAOption reads, in the same
            // order. This round-trips only while every value lies between 0 and 9, because a value
            // such as 10 or -1 lengthens the string.
            return (Convert.ToString(m_vcaOption.Enable) +
                    Convert.ToString(m_vcaOption.ShowRule) +
                    Convert.ToString(m_vcaOption.ShowRuleName) +
                    Convert.ToString(m_vcaOption.ShowTrackingBlock) +
                    Convert.ToString(m_vcaOption.ShowTrackingPosition) +
                    Convert.ToString(m_vcaOption.ShowObjectID) +
                    Convert.ToString(m_vcaOption.ShowObjectSpeed) +
                    Convert.ToString(m_vcaOption.ShowObjectDuration) +
                    Convert.ToString(m_vcaOption.ShowExclusiveArea) +
                    Convert.ToString(m_vcaOption.ShowCellMotion));
        }

        public void ConvertDictToVCAOption(Dictionary<string, bool> settings)
        {
            // Keys are matched case-sensitively. Unknown keys are ignored, and options without a
            // key keep their current values.
            foreach (var item in settings)
            {
                switch (item.Key)
                {
                    case "Enable":
                        m_vcaOption.Enable = item.Value ? 1 : 0;
                        break;
                    case "ShowRule":
                        m_vcaOption.ShowRule = item.Value ? 1 : 0;
                        break;
                    case "ShowRuleName":
                        m_vcaOption.ShowRuleName = item.Value ? 1 : 0;
                        break;
                    case "ShowTrackingBlock":
                        m_vcaOption.ShowTrackingBlock = item.Value ? 1 : 0;
                        break;
                    case "ShowTrackingPosition":
                        m_vcaOption.ShowTrackingPosition = item.Value ? 1 : 0;
                        break;
                    case "ShowObjectID":
                        m_vcaOption.ShowObjectID = item.Value ? 1 : 0;
                        break;
                    case "ShowObjectSpeed":
                        m_vcaOption.ShowObjectSpeed = item.Value ? 1 : 0;
                        break;
                    case "ShowObjectDuration":
                        m_vcaOption.ShowObjectDuration = item.Value ? 1 : 0;
                        break;
                    case "ShowExclusiveArea":
                        m_vcaOption.ShowExclusiveArea = item.Value ? 1 : 0;
                        break;
                    case "ShowCellMotion":
                        m_vcaOption.ShowCellMotion = item.Value ? 1 : 0;
                        break;
                    default:
                        break;
                }
            }

            m_bVCAOptionChanged = true;
        }

        public Dictionary<string, bool> ConvertVCAOptionToDict()
        {
            // Any nonzero option value maps to true and zero maps to false, so this is the inverse
            // of ConvertDictToVCAOption for values of 0 and 1.
            return new Dictionary<string, bool>
            {
                { "Enable",               Convert.ToBoolean(m_vcaOption.Enable)},
                { "ShowRule",             Convert.ToBoolean(m_vcaOption.ShowRule)},
                { "ShowRuleName",         Convert.ToBoolean(m_vcaOption.ShowRuleName)},
                { "ShowTrackingBlock",    Convert.ToBoolean(m_vcaOption.ShowTrackingBlock)},
                { "ShowTrackingPosition", Convert.ToBoolean(m_vcaOption.ShowTrackingPosition)},
                { "ShowObjectID",         Convert.ToBoolean(m_vcaOption.ShowObjectID)},
                { "ShowObjectSpeed",      Convert.ToBoolean(m_vcaOption.ShowObjectSpeed)},
                { "ShowObjectDuration",   Convert.ToBoolean(m_vcaOption.ShowObjectDuration)},
                { "ShowExclusiveArea",    Convert.ToBoolean(m_vcaOption.ShowExclusiveArea)},
                { "ShowCellMotion",       Convert.ToBoolean(m_vcaOption.ShowCellMotion)},
            };

        }
    }
}
