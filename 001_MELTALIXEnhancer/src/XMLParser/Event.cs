/*
 * Holds parsed event content: a base Event with a data type, and two subclasses that carry
 * cell-motion and behavior-alarm fields. Event.Create does no parsing itself and returns whatever
 * EventCorrelator.Correlate builds from the content dictionary.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using MELTALIX.Enhancer;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    public class Event : VCAContent
    {
        public EventDataType DataType;

        public Event(string tag, string dateTime) : base( tag, dateTime) {            
        }

        public static Event Create(Dictionary<string, object> contentDict)
        {
            return EventCorrelator.Correlate(contentDict);
        }
    }

    public class EventCellMotionInfo : Event
    {
        public int Activity;
        public int Id;
        public bool IsScheduled;
        public int MaxActivity;
        public string Name;
        public CellMotionStatus Status;
        public DateTime Time;
        public CellMotionTriggerType TriggerType;

        /// <summary>
        /// The utcTime argument is passed as the base dateTime parameter; every field here keeps
        /// its default until other code sets it.
        /// </summary>
        public EventCellMotionInfo(string tag, string utcTime) : base(tag, utcTime)
        {
        }
    }

    public class EventBehaviorAlarmInfo : Event
    {
        public List<BehaviorAlarmObject> Objects;
        public string RuleName;
        public EdgeEventType EdgeEvent;
        public DateTime Time;
        public DateTime OriginUtcTime;
        public RuleType RuleType;

        public EventBehaviorAlarmInfo(string tag, string utcTime) : base(tag, utcTime)
        {
        }
    }
}
