/*
 * Turns one parsed plugin message, given as XML or as an already built PluginMetadata, into a flat
 * list of dictionary entries in Events. The constructors hand the message to
 * DeserializePluginMetadata. It sends thumbnail messages to a single thumbnail entry. It sends
 * metadata messages through JSON deserialization, where the root "Tag" picks a handler. Each
 * handler stamps the entries it adds with "UtcTime" from the message. The rule and event handlers
 * can split one JSON object into several entries. IsValid then reports whether construction
 * produced anything.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace MELTALIX.Enhancer.XMLParser
{
    public class Acromantula
    {
        /// <summary>
        /// Every entry added by this class carries "Tag" and "UtcTime" keys. The handlers set
        /// these, or for Project, MetaData, ObjMeta and Status the Tag comes from the JSON root
        /// itself.
        /// </summary>
        public List<Dictionary<string, object>> Events = new List<Dictionary<string, object>>();
        /// <summary>
        /// Set only when the metadata branch is taken, even if the JSON handler then adds no
        /// entries; otherwise it stays empty.
        /// </summary>
        public string JsonRawData = string.Empty;

        public Acromantula(string xml)
        {
            // If the result is null, the check at the top of DeserializePluginMetadata returns
            // early and Events stays empty.
            var content = XMLParser.Parse(xml);
            DeserializePluginMetadata(content);
        }
            
        public Acromantula(PluginMetadata content)
        {
            DeserializePluginMetadata(content);
        }

        /// <summary>
        /// A message that parsed but yielded no entries, such as an unknown JSON tag or rules
        /// without names, also counts as invalid.
        /// </summary>
        public bool IsValid()
        {
            return Events.Count != 0;
        }

        private void DeserializePluginMetadata(PluginMetadata content)
        {
            if (content == null)
                return;
            // Every entry needs a timestamp, so a message without one or of Unknown type produces
            // nothing.
            if (string.IsNullOrEmpty(content.XmlUTCTime) || content.XMLType == XMLType.Unknown)
                return;

            // A metadata message whose JSON tag is Unknown is skipped even when it carries raw
            // JSON.
            if (content.XMLType == XMLType.MetaData && content.JsonRawDataTag != MetaDataJsonTag.Unknown)
            {
                JsonRawData = content.JsonRawData;
                DeserializeJson(content.JsonRawData, content.XmlUTCTime);
            }
            else if (content.XMLType == XMLType.Thumb)
            {
                DeserializeThumb(content.Thumbnails, content.XmlUTCTime);
            }


        }
        /// <summary>
        /// An empty thumbnail map adds nothing. The caller ignores the returned flag, so only
        /// Events shows the outcome.
        /// </summary>
        private bool DeserializeThumb(Dictionary<string, Dictionary<int, string>> thumbnails, string dateTime)
        {
            if(thumbnails.Count == 0)
                return false;

            var dictObjMeta = new Dictionary<string, object>();
            dictObjMeta["Tag"] = "ObjMeta";
            dictObjMeta["UtcTime"] = dateTime;
            dictObjMeta["Thumb"] = thumbnails;
            Events.Add(dictObjMeta);

            return true;
        }

        private bool DeserializeJson(string json, string dateTime)
        {
            // JavaScriptSerializer returns Dictionary<string, object> for JSON objects and
            // ArrayList for arrays. ToObjectArrays turns those arrays into object[] so the
            // handlers can test .Length. The raised MaxJsonLength lifts the serializer's default
            // size limit.
            dynamic dictJson = ToObjectArrays(new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<object>(json));

            dynamic tag = null;
            if (!dictJson.TryGetValue("Tag", out tag))
                return false;

            // An unrecognised tag returns false and leaves Events untouched.
            switch (tag.ToString())
            {
                case "Project":
                    return DeserializeProject(dateTime, dictJson, ref Events);
                case "MetaData":
                    return DeserializeMetaData(dateTime, dictJson, ref Events);
                case "ObjMeta":
                    return DeserializeObjectMetaData(dateTime, dictJson, ref Events);
                case "Rule":
                    return DeserializeRule(dateTime, dictJson, ref Events);
                case "Event":
                    return DeserializeEvent(dateTime, dictJson, ref Events);
                case "Status":
                    return DeserializeStatus(dateTime, dictJson, ref Events);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works recursively. Dictionaries keep their identity and only have their values replaced,
        /// while each ArrayList is replaced by a new object[]. The keys are copied first because
        /// assigning into a dictionary while enumerating its Keys would throw. Example:
        /// {"Roi":[{"Name":"A"}]} comes back as the same dictionary, with "Roi" now an object[]
        /// holding the inner dictionary.
        /// </summary>
        public static object ToObjectArrays(object value)
        {
            if (value is Dictionary<string, object> dict)
            {
                foreach (var key in new List<string>(dict.Keys))
                    dict[key] = ToObjectArrays(dict[key]);
            }
            else if (value is System.Collections.ArrayList list)
            {
                var array = list.ToArray();
                for (int i = 0; i < array.Length; i++)
                    array[i] = ToObjectArrays(array[i]);
                return array;
            }
            return value;
        }

        /// <summary>
        /// The JSON root dictionary itself becomes the entry, with UtcTime added and its own Tag
        /// and other keys kept as they are.
        /// </summary>
        private bool DeserializeProject(string dateTime, Dictionary<string, object> dict, ref List<Dictionary<string, object>> events)
        {
            dict["UtcTime"] = dateTime;
            events.Add(dict);
            return true;
        }
        private bool DeserializeMetaData(string dateTime, Dictionary<string, object> dict, ref List<Dictionary<string, object>> events)
        {
            dict["UtcTime"] = dateTime;
            events.Add(dict);
            return true;
        }
        private bool DeserializeObjectMetaData(string dateTime, Dictionary<string, object> dict, ref List<Dictionary<string, object>> events)
        {
            dict["UtcTime"] = dateTime;
            events.Add(dict);
            return true;
        }

        /// <summary>
        /// Matches only a rule message with exactly the keys Tag and Ver. Example:
        /// {"Tag":"Rule","Ver":1} yields one synthetic entry whose RuleType and RuleName are both
        /// "EmptyRule"; Ver is not copied.
        /// </summary>
        private bool DeserializeEmptyRule(string dateTime, Dictionary<string, object> vca, ref List<Dictionary<string, object>> events)
        {
            if (2 != vca.Count || !vca.ContainsKey("Tag") || !vca.ContainsKey("Ver"))
                return false;

            var dictEmpty = new Dictionary<string, object>()
            {
                {"Tag", "Rule" },
                {"UtcTime", dateTime },
                {"RuleType", "EmptyRule" },
                {"RuleName", "EmptyRule" },
            };
            events.Add(dictEmpty);

            return true;
        }

        /// <summary>
        /// Expects the value to be a dictionary of named sub-rules. Each sub-rule dictionary is
        /// stamped and added, with RuleType taken from the outer key. Example:
        /// {"X":{"a":{"RuleName":"A"}}} adds one entry with RuleType "X". On an exception it
        /// returns false, but entries already added in the loop stay in events.
        /// </summary>
        private bool DeserializeSmartVCARule(string dateTime, KeyValuePair<string, dynamic> rule, ref List<Dictionary<string, object>> events)
        {
            var key = rule.Key;
            bool ret = false;
            try
            {
                foreach (var r in rule.Value)
                {
                    // Sub-rules without a RuleName are skipped and do not count towards the
                    // result.
                    if (!r.Value.ContainsKey("RuleName"))
                        continue;

                    r.Value["Tag"] = "Rule";
                    r.Value["UtcTime"] = dateTime;
                    r.Value["RuleType"] = key;
                    events.Add(r.Value);
                    ret = true;
                }
            }
            catch (Exception )
            {
                return false;
            }
            return ret;
        }
        /// <summary>
        /// The ExclusiveArea object becomes a single entry with a fixed RuleName.
        /// </summary>
        private bool DeserializeExclusiveAreaRule(string dateTime, KeyValuePair<string, dynamic> rule, ref List<Dictionary<string, object>> events)
        {
            if ("ExclusiveArea" != rule.Key)
                return false;

            rule.Value["Tag"] = "Rule";
            rule.Value["UtcTime"] = dateTime;
            rule.Value["RuleType"] = "ExclusiveArea";
            rule.Value["RuleName"] = "ExclusiveArea";
            events.Add(rule.Value);
            return true;
        }
        /// <summary>
        /// The value must be an array of region dictionaries. Each one with a Name becomes a
        /// MotionDetection entry marked unscheduled. Matches are gathered locally, so an exception
        /// part way through adds none of them to events.
        /// </summary>
        private bool DeserializeMotionDetectionRoi(string dateTime, KeyValuePair<string, dynamic> rule, ref List<Dictionary<string, object>> events)
        {
            if ("Roi" != rule.Key)
                return false;

            var roi = new List<Dictionary<string, object>>();

            try
            {
                // If the value is not an array, the dynamic .Length lookup throws and the catch
                // below returns false.
                if (rule.Value.Length == 0)
                    return false;


                foreach (var r in rule.Value)
                {
                    dynamic name = null;
                    if (!r.TryGetValue("Name", out name))
                        continue;

                    string ruleName = (string)name;

                    r["Tag"] = "Rule";
                    r["UtcTime"] = dateTime;
                    r["RuleType"] = "MotionDetection";
                    r["RuleName"] = ruleName;
                    r["IsScheduled"] = false;
                    roi.Add(r);
                }
            }
            catch (Exception)
            {
                return false;
            }

            events.AddRange(roi);
            return roi.Count != 0;
        }
        /// <summary>
        /// Same as DeserializeMotionDetectionRoi, but for the "ScheduledRoi" key and with
        /// IsScheduled set to true.
        /// </summary>
        private bool DeserializeMotionDetectionScheduledRoi(string dateTime, KeyValuePair<string, dynamic> rule, ref List<Dictionary<string, object>> events)
        {
            if ("ScheduledRoi" != rule.Key)
                return false;

            var roi = new List<Dictionary<string, object>>();

            try
            {
                if (rule.Value.Length == 0)
                    return false;


                foreach (var r in rule.Value)
                {
                    dynamic name = null;
                    if (!r.TryGetValue("Name", out name))
                        continue;

                    string ruleName = (string)name;

                    r["Tag"] = "Rule";
                    r["UtcTime"] = dateTime;
                    r["RuleType"] = "MotionDetection";
                    r["RuleName"] = ruleName;
                    r["IsScheduled"] = true;
                    roi.Add(r);
                }
            }
            catch (Exception)
            {
                return false;
            }

            events.AddRange(roi);
            return roi.Count != 0;
        }
        /// <summary>
        /// The MotionDetection value is a dictionary whose members are tried first as "Roi" and
        /// then as "ScheduledRoi". The result is true if either produced an entry.
        /// </summary>
        private bool DeserializeCellMotion(string dateTime, KeyValuePair<string, dynamic> rule, ref List<Dictionary<string, object>> events)
        {
            if ("MotionDetection" != rule.Key)
                return false;
            
            bool ret = false;
            foreach (var r in rule.Value)
            {
                // Enumerating the dynamic Dictionary<string, object> yields KeyValuePair<string,
                // object>, which the sub-handlers accept as their dynamic-valued parameter.
                var subrule = (KeyValuePair<string, object>)r;

                if (DeserializeMotionDetectionRoi(dateTime, subrule, ref events))
                    ret = true;
                else if (DeserializeMotionDetectionScheduledRoi(dateTime, subrule, ref events))
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Each top-level key other than Tag and Ver is tried in turn as ExclusiveArea, then
        /// MotionDetection, then a generic named-rule group. The first two return false at once for
        /// keys that do not match. Example:
        /// {"Tag":"Rule","Ver":1,"ExclusiveArea":{},"MotionDetection":{"Roi":[{"Name":"A"}]}} adds
        /// two entries.
        /// </summary>
        private bool DeserializeRule(string dateTime, Dictionary<string, object> dict, ref List<Dictionary<string, object>> events)
        {

            if (DeserializeEmptyRule(dateTime, dict, ref events))
                return true;

            bool ret = false;
            foreach (var r in dict)
            {
                if(string.Equals(r.Key, "Tag") || string.Equals(r.Key, "Ver"))
                    continue;

                if (DeserializeExclusiveAreaRule(dateTime, r, ref events))
                    ret = true;
                else if (DeserializeCellMotion(dateTime, r, ref events))
                    ret = true;
                else if (DeserializeSmartVCARule(dateTime, r, ref events))
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Reads the "Data" array and turns each cell-motion or behaviour-alarm record into its own
        /// entry. A missing Data key or a non-array value throws and is caught, returning false.
        /// Entries are added to events in one step, only after the whole loop succeeds.
        /// </summary>
        private bool DeserializeEvent(string dateTime, Dictionary<string, dynamic> dict, ref List<Dictionary<string, object>> events)
        {
            var eventDicts = new List<Dictionary<string, object>>();

            try
            {
                if (dict["Data"].Length == 0)
                    return false;

                foreach (var data in dict["Data"])
                {
                    if (data.Count == 0)
                        continue;

                    // CellMotionInfo takes precedence over BehaviorAlarmInfo in the same element.
                    // The element's RuleType is copied into each named cell, and an element
                    // without RuleType is skipped entirely.
                    if (data.ContainsKey("CellMotionInfo") && data["CellMotionInfo"].Length != 0)
                    {
                        dynamic value = null;
                        if (!data.TryGetValue("RuleType", out value))
                            continue;

                        string ruleType = (string)value;

                        foreach (var r in data["CellMotionInfo"])
                        {
                            if (!r.TryGetValue("Name", out value))
                                continue;

                            string ruleName = (string)value;

                            r["EventType"] = "CellMotionInfo";
                            r["UtcTime"] = dateTime;
                            r["RuleName"] = ruleName;
                            r["RuleType"] = ruleType;
                            r["Tag"] = "Event";
                            eventDicts.Add(r);
                        }
                    }
                    else if (data.ContainsKey("BehaviorAlarmInfo") && data["BehaviorAlarmInfo"].Length != 0)
                    {
                        foreach (var alarm in data["BehaviorAlarmInfo"])
                        {
                            // Alarm records already carry their own rule fields. Any record
                            // missing RuleType or RuleName is left out.
                            if (!alarm.ContainsKey("RuleType") || !alarm.ContainsKey("RuleName"))
                                continue;

                            alarm["EventType"] = "BehaviorAlarmInfo";
                            alarm["UtcTime"] = dateTime;
                            alarm["Tag"] = "Event";
                            eventDicts.Add(alarm);
                        }
                    }
                }
            }
            catch (Exception )
            {
                return false;
            }

            events.AddRange(eventDicts);
            // False when nothing qualified, even though the parse itself succeeded.
            return eventDicts.Count != 0;
        }
        /// <summary>
        /// Stored whole, like Project, with UtcTime added to the root dictionary.
        /// </summary>
        private bool DeserializeStatus(string dateTime, Dictionary<string, object> dict, ref List<Dictionary<string, object>> events)
        {
            dict["UtcTime"] = dateTime;
            events.Add(dict);
            return true;
        }
    }
}
