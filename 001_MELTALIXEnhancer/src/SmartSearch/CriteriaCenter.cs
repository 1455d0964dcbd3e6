/*
 * Holds one smart-search rule as a string-keyed map and turns it into a call to the native
 * criteria setter for that rule. The constructor copies the caller's entries and then adds
 * defaults for the keys that rule type needs, so values the caller supplies always win.
 * SetCriteria reads the map by rule type, pins the point array and passes a filled criteria struct
 * to the matching VCASmartSearchWrapper checker method. A missing key or a mismatched value type
 * raises an exception inside SetCriteria, which reports it as false.
 */
using System;
using System.Collections.Generic;

namespace MELTALIX.Enhancer.SmartSearch
{
    //The center handling module interfacing UI and VCA smart search module
    public class CriteriaCenter
    {
        /// <summary>
        /// Private copy of the criteria. Defaults are added here, so the caller's dictionary gains
        /// no keys. Values such as point arrays are shared with the caller, not cloned.
        /// </summary>
        private Dictionary<string, object> _map = new Dictionary<string, object>();

        public CriteriaCenter(Dictionary<string,object> criteria)
        {
            // Without a "ruleType" entry the map stays empty, and GetRuleType and SetCriteria fail
            // later. With one, the unboxing cast below throws out of the constructor unless the
            // value is a boxed SmartSearchRuleType or its underlying integer type.
            if(criteria.ContainsKey("ruleType"))
            {
                foreach (KeyValuePair<string, object> item in criteria)
                {
                    string key = item.Key;
                    object val = item.Value;
                    if (_map.ContainsKey(key) == false) _map.Add(key, val);
                    else _map[key] = val;
                }

                //Fill default value for each kind of smart search criteria
                SmartSearchRuleType ruleType = (SmartSearchRuleType)criteria["ruleType"];
                // Loitering gets no speed defaults. A rule type not listed here gets no defaults
                // at all.
                switch (ruleType)
                {
                    case SmartSearchRuleType.IntrusionDetection:
                        FillDefaultSpeedOption();
                        FillDefaultIntrusionCriteria();
                        break;
                    case SmartSearchRuleType.LineCrossingDetection:
                        FillDefaultSpeedOption();
                        FillDefaultLineCrossingCriteria();
                        break;
                    case SmartSearchRuleType.LoiteringDetection:
                        FillDefaultLoiteringCriteria();
                        break;
                    case SmartSearchRuleType.MotionDetection:
                        FillDefaultSpeedOption();
                        FillDefaultSmartMotionCriteria();
                        break;
                    default:
                        break;
                }
            }
            else return;
        }

        /// <summary>
        /// Only a boxed bool true in bEnableSpeed turns speed on: bEnable becomes 1 and iSpeedLevel
        /// and iNumberOfPeopleRunning are copied, and both must be boxed ints. A missing or false
        /// flag gives bEnable 0 and leaves the other fields at their defaults. A non-bool flag
        /// throws, which SetCriteria turns into false. SetCriteria calls this only in the
        /// MotionDetection branch.
        /// </summary>
        private object GetSpeedOption()
        {
            object objValue;
            if ((_map.TryGetValue("bEnableSpeed", out objValue)) && ((bool)objValue == true))
            {
                return new SpeedOption()
                {
                    bEnable = Convert.ToInt32(_map["bEnableSpeed"]),
                    iSpeedLevel = (int)_map["iSpeedLevel"],
                    iNumberOfPeopleRunning = (int)_map["iNumberOfPeopleRunning"]
                };
            }
            else
            {
                return new SpeedOption()
                {
                    bEnable = 0
                };
            }
        }

        /// <summary>
        /// proj goes into every struct as strCameraProject. Each branch reads keys with the
        /// indexer, so any of these throws and makes the catch return false: a missing key, a wrong
        /// boxed type (the int casts need a boxed Int32 exactly), or a UInt16 overflow such as
        /// 70000. Otherwise the wrapper's own result is returned.
        /// </summary>
        public unsafe bool SetCriteria(string proj, VCASmartSearchWrapper libVCA)
        {
            try
            {
                SmartSearchRuleType type = GetRuleType();
                switch (type)
                {
                    case SmartSearchRuleType.IntrusionDetection:
                        // fixed pins the array so the GC cannot move it while its address sits in
                        // ptPoints. The pin ends when the block exits, so that address is valid
                        // only during the wrapper call. A value that is not a LibvcaPoint2I[]
                        // throws here. iPointsCount comes from its own key, not from the array
                        // length.
                        fixed (LibvcaPoint2I* pPoints = (LibvcaPoint2I[])_map["ptPoints"])
                        {
                            // bool flags become 1 or 0 for the native struct. The delays go
                            // through Convert.ToUInt16, which accepts any numeric type whose value
                            // is in 0–65535.
                            var criteria = new IntrusionCriteria()
                            {
                                strCameraProject = proj,
                                bIsOutToIn = Convert.ToInt32((bool)_map["bIsOutToIn"]),
                                uiEnterDelay = Convert.ToUInt16(_map["uiEnterDelay"]),
                                uiLeaveDelay = Convert.ToUInt16(_map["uiLeaveDelay"]),
                                ptPoints = (IntPtr)pPoints,
                                iPointsCount = (int)_map["iPointsCount"]
                            };
                            return libVCA.IntrusionCheckerSetCriteria(criteria);
                        }
                    case SmartSearchRuleType.LineCrossingDetection:
                        // eDirection must be a boxed ObjectDirect or its underlying type.
                        fixed (LibvcaPoint2I* pPoints = (LibvcaPoint2I[])_map["ptPoints"])
                        {
                            var criteria = new LineCrossingCriteria()
                            {
                                strCameraProject = proj,
                                eDirection = (ObjectDirect)_map["eDirection"],
                                ptPoints = (IntPtr)pPoints,
                                iPointsCount = (int)_map["iPointsCount"]
                            };
                            return libVCA.LineCrossingCheckerSetCriteria(criteria);
                        }
                    case SmartSearchRuleType.LoiteringDetection:
                        fixed (LibvcaPoint2I* pPoints = (LibvcaPoint2I[])_map["ptPoints"])
                        {
                            var criteria = new LoiteringCriteria()
                            {
                                strCameraProject = proj,
                                uiStayTime = Convert.ToUInt16(_map["uiStayTime"]),
                                ptPoints = (IntPtr)pPoints,
                                iPointsCount = (int)_map["iPointsCount"]
                            };
                            return libVCA.LoiteringCheckerSetCriteria(criteria);
                        }
                    case SmartSearchRuleType.MotionDetection:
                        fixed (LibvcaPoint2I* pPoints = (LibvcaPoint2I[])_map["ptPoints"])
                        {
                            // The human and vehicle flags must be boxed bools and become 1 or 0.
                            // The speed option is built from the same map.
                            var criteria = new MotionCriteria()
                            {
                                strCameraProject = proj,
                                MinActivityDuration = (int)_map["MinActivityDuration"],
                                ActivityMergeInterval = (int)_map["ActivityMergeInterval"],
                                Sensitivity = (int)_map["Sensitivity"],
                                EnableHumanDetection = Convert.ToInt32((bool)_map["EnableHumanDetection"]),
                                EnableVehicleDetection = Convert.ToInt32((bool)_map["EnableVehicleDetection"]),
                                ptPoints = (IntPtr)pPoints,
                                iPointsCount = (int)_map["iPointsCount"]
                            };
                            return libVCA.SmartMotionCheckerSetCriteria(criteria, (SpeedOption)GetSpeedOption());
                        }
                    // A rule type with no branch returns false without calling the wrapper.
                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        //=========================
        //Normalized points in range 0 - 10000
        private LibvcaPoint2I[] _intrusionPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 0, y = 0 },
                                                                         new LibvcaPoint2I() { x = 10000, y = 0 },
                                                                         new LibvcaPoint2I() { x = 10000, y = 10000 },
                                                                         new LibvcaPoint2I() { x = 0, y = 10000 } };
        /// <summary>
        /// Default line: three points on x = 2500, at y = 0, 1000 and 2500.
        /// </summary>
        private LibvcaPoint2I[] _lineCrossingPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 2500, y = 0 },
                                                                            new LibvcaPoint2I() { x = 2500, y = 1000 },
                                                                            new LibvcaPoint2I() { x = 2500, y = 2500 } };
        /// <summary>
        /// The loitering and motion defaults repeat the intrusion rectangle, whose corners (0,0),
        /// (10000,0), (10000,10000) and (0,10000) span the whole normalized frame. Each instance
        /// owns its arrays, and they go into the map by reference.
        /// </summary>
        private LibvcaPoint2I[] _loiteringPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 0, y = 0 },
                                                                         new LibvcaPoint2I() { x = 10000, y = 0 },
                                                                         new LibvcaPoint2I() { x = 10000, y = 10000 },
                                                                         new LibvcaPoint2I() { x = 0, y = 10000 } };
        private LibvcaPoint2I[] _smartMotionPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 0, y = 0 },
                                                                           new LibvcaPoint2I() { x = 10000, y = 0 },
                                                                           new LibvcaPoint2I() { x = 10000, y = 10000 },
                                                                           new LibvcaPoint2I() { x = 0, y = 10000 } };
        //=========================

        public SmartSearchRuleType GetRuleType()
        {
            // Throws KeyNotFoundException when the constructor saw no ruleType.
            return (SmartSearchRuleType)_map["ruleType"];
        }

        /// <summary>
        /// Each Fill method only adds keys that are absent, so caller values are never overwritten.
        /// Speed is off by default, with iSpeedLevel 3 and iNumberOfPeopleRunning 1 ready if a
        /// caller turns it on.
        /// </summary>
        private void FillDefaultSpeedOption()
        {
            if (!_map.ContainsKey("bEnableSpeed")) _map.Add("bEnableSpeed", false);
            if (!_map.ContainsKey("iSpeedLevel")) _map.Add("iSpeedLevel", 3);
            if (!_map.ContainsKey("iNumberOfPeopleRunning")) _map.Add("iNumberOfPeopleRunning", 1);
        }

        private void FillDefaultIntrusionCriteria()
        {
            if (!_map.ContainsKey("bIsOutToIn")) _map.Add("bIsOutToIn", true);
            if (!_map.ContainsKey("uiEnterDelay")) _map.Add("uiEnterDelay", Convert.ToUInt16(0));
            if (!_map.ContainsKey("uiLeaveDelay")) _map.Add("uiLeaveDelay", Convert.ToUInt16(0));
            // Points and count are defaulted as a pair, and only when both are absent. If a caller
            // supplies just one of them, neither is added and SetCriteria fails on the missing
            // key. With the defaults, iPointsCount is 4.
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _intrusionPoints);
                _map.Add("iPointsCount", _intrusionPoints.Length);
            }
        }

        private void FillDefaultLineCrossingCriteria()
        {
            if (!_map.ContainsKey("eDirection")) _map.Add("eDirection", ObjectDirect.eAny);
            // The same pairing rule applies here, and the default count is 3.
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _lineCrossingPoints);
                _map.Add("iPointsCount", _lineCrossingPoints.Length);
            }
        }

        private void FillDefaultLoiteringCriteria()
        {
            // Stored as UInt16, with a default of 5.
            if (!_map.ContainsKey("uiStayTime")) _map.Add("uiStayTime", Convert.ToUInt16(5));
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _loiteringPoints);
                _map.Add("iPointsCount", _loiteringPoints.Length);
            }
        }

        private void FillDefaultSmartMotionCriteria()
        {
            // Defaults are boxed as int and bool so they pass the unboxing casts in SetCriteria.
            // Both detection filters are off.
            if (!_map.ContainsKey("MinActivityDuration")) _map.Add("MinActivityDuration", 500);
            if (!_map.ContainsKey("ActivityMergeInterval")) _map.Add("ActivityMergeInterval", 1500);
            if (!_map.ContainsKey("Sensitivity")) _map.Add("Sensitivity", 2);
            if (!_map.ContainsKey("EnableHumanDetection")) _map.Add("EnableHumanDetection", false);
            if (!_map.ContainsKey("EnableVehicleDetection")) _map.Add("EnableVehicleDetection", false);
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _smartMotionPoints);
                _map.Add("iPointsCount", _smartMotionPoints.Length);
            }
        }
    }
}
