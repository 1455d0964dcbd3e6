using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

namespace MELTALIX.Enhancer.SmartSearch
{
    //Checks one smart search rule on the decoded "Tag":"MetaData" JSON frames of one camera, in time order.
    //Criteria points are normalized 0 - 10000, object points in the metadata 0 - 9999 (as the shape builders read them).
    //An object's position is its BasePoint (else the bottom centre of its Pos2D box).
    //Enter/leave delay and stay time are seconds, motion durations milliseconds; result times are epoch milliseconds.
    public class VCASmartSearchWrapper
    {
        private class ObjectTrack
        {
            public string Type;
            public int? SpeedLevel;
            public double X, Y, PrevX, PrevY;
            public long Time, PrevTime = -1;
            public bool Inside, WasOutside;
            public long InsideSince;
        }

        private double[] _xs = new double[0];
        private double[] _ys = new double[0];
        private bool _isOutToIn;
        private long _enterDelay, _leaveDelay, _stayTime;
        private ObjectDirect _direction;
        private MotionCriteria _motion;
        private SpeedOption _speed;

        private Dictionary<int, ObjectTrack> _tracks = new Dictionary<int, ObjectTrack>();
        private Dictionary<string, object> _frame;
        private bool _open;
        private long _begin, _trigger, _last;

        public bool IntrusionCheckerSetCriteria(IntrusionCriteria criteria)
        {
            _isOutToIn = criteria.bIsOutToIn != 0;
            _enterDelay = criteria.uiEnterDelay * 1000L;
            _leaveDelay = criteria.uiLeaveDelay * 1000L;
            return SetPoints(criteria.ptPoints, criteria.iPointsCount, 3);
        }

        public bool LineCrossingCheckerSetCriteria(LineCrossingCriteria criteria)
        {
            _direction = criteria.eDirection;
            return SetPoints(criteria.ptPoints, criteria.iPointsCount, 2);
        }

        public bool LoiteringCheckerSetCriteria(LoiteringCriteria criteria)
        {
            _stayTime = criteria.uiStayTime * 1000L;
            return SetPoints(criteria.ptPoints, criteria.iPointsCount, 3);
        }

        public bool SmartMotionCheckerSetCriteria(MotionCriteria criteria, SpeedOption speedOption)
        {
            _motion = criteria;
            _motion.ptPoints = IntPtr.Zero;
            _speed = speedOption;
            return SetPoints(criteria.ptPoints, criteria.iPointsCount, 3);
        }

        //An object counts when it is inside the zone; with out-to-in only once it has been seen outside.
        //The interval begins when such an object entered and opens once it has stayed the enter delay;
        //it closes when the zone has been free of them for longer than the leave delay.
        public bool IntrusionCheckerCheckRule(string metadataJson, bool finished, ref SearchResultData result)
        {
            long time = 0;
            var tracks = finished ? null : ReadFrame(metadataJson, out time);
            if (tracks == null)
                return finished && Close(ref result);

            long? start = null;
            bool present = false;
            foreach (var track in tracks)
            {
                if (!track.Inside || (_isOutToIn && !track.WasOutside))
                    continue;
                present = true;
                if (time - track.InsideSince >= _enterDelay && (start == null || track.InsideSince < start))
                    start = track.InsideSince;
            }
            return Track(time, start, present, _leaveDelay, 0, ref result);
        }

        //One interval per frame in which an object's move since its last frame crosses the polyline in the asked direction.
        public bool LineCrossingCheckerCheckRule(string metadataJson, bool finished, ref SearchResultData result)
        {
            long time = 0;
            var tracks = finished ? null : ReadFrame(metadataJson, out time);
            if (tracks == null)
                return false;

            long begin = -1;
            foreach (var track in tracks)
            {
                if (track.PrevTime >= 0 && (CrossDirection(track) & _direction) != 0 && (begin < 0 || track.PrevTime < begin))
                    begin = track.PrevTime;
            }
            if (begin < 0)
                return false;
            result = new SearchResultData() { BeginTime = begin, TriggerTime = time, EndTime = time };
            return true;
        }

        //Open while an object has stayed in the zone at least the stay time.
        public bool LoiteringCheckerCheckRule(string metadataJson, bool finished, ref SearchResultData result)
        {
            long time = 0;
            var tracks = finished ? null : ReadFrame(metadataJson, out time);
            if (tracks == null)
                return finished && Close(ref result);

            long? start = null;
            foreach (var track in tracks)
            {
                if (track.Inside && time - track.InsideSince >= _stayTime && (start == null || track.InsideSince < start))
                    start = track.InsideSince;
            }
            return Track(time, start, start != null, 0, 0, ref result);
        }

        //Activity is cell motion in the zone, or with the human/vehicle switches or the speed option on,
        //objects of those types (at least the speed level, as many as iNumberOfPeopleRunning) in the zone.
        //Gaps up to the merge interval join; an interval shorter than the minimum activity duration is dropped.
        public bool SmartMotionCheckerCheckRule(string metadataJson, bool finished, ref SearchResultData result)
        {
            long time = 0;
            var tracks = finished ? null : ReadFrame(metadataJson, out time);
            if (tracks == null)
                return finished && Close(ref result);

            bool human = _motion.EnableHumanDetection != 0, vehicle = _motion.EnableVehicleDetection != 0, speed = _speed.bEnable != 0;
            bool active;
            if (human || vehicle || speed)
            {
                int count = 0;
                foreach (var track in tracks)
                {
                    if (track.Inside && ((!human && !vehicle) || (human && track.Type == "Human") || (vehicle && track.Type == "Vehicle"))
                        && (!speed || (track.SpeedLevel ?? -1) >= _speed.iSpeedLevel))
                        count++;
                }
                active = count != 0 && (!speed || count >= _speed.iNumberOfPeopleRunning);
            }
            else
            {
                active = CellMotionInZone();
            }
            return Track(time, active ? time : (long?)null, active, _motion.ActivityMergeInterval, _motion.MinActivityDuration, ref result);
        }

        //The points are pinned by the caller only during SetCriteria: keep a copy.
        private bool SetPoints(IntPtr points, int count, int minCount)
        {
            _tracks.Clear();
            _open = false;
            if (points == IntPtr.Zero || count < minCount)
                return false;

            int size = Marshal.SizeOf(typeof(LibvcaPoint2I));
            _xs = new double[count];
            _ys = new double[count];
            for (int i = 0; i < count; i++)
            {
                var point = (LibvcaPoint2I)Marshal.PtrToStructure(points + i * size, typeof(LibvcaPoint2I));
                _xs[i] = point.x;
                _ys[i] = point.y;
            }
            return true;
        }

        //Closes the open interval on a frame where the rule has not held for longer than hold, then opens one at start.
        private bool Track(long time, long? start, bool present, long hold, long minDuration, ref SearchResultData result)
        {
            bool closed = false;
            if (_open && !present && time - _last > hold)
                closed = Close(ref result);
            if (!_open && start.HasValue)
            {
                _open = true;
                _begin = start.Value;
                _trigger = -1;
                present = true;
            }
            if (_open && present)
            {
                _last = time;
                if (_trigger < 0 && time - _begin >= minDuration)
                    _trigger = time;
            }
            return closed;
        }

        private bool Close(ref SearchResultData result)
        {
            bool closed = _open && _trigger >= 0;
            if (closed)
                result = new SearchResultData() { BeginTime = _begin, TriggerTime = _trigger, EndTime = _last };
            _open = false;
            return closed;
        }

        //Reads the frame time and updates the object tracks; null when the json is no MetaData frame.
        private List<ObjectTrack> ReadFrame(string json, out long time)
        {
            time = 0;
            try
            {
                var dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(json);
                object value;
                if (dict == null || !dict.TryGetValue("Tag", out value) || "MetaData" != value as string || !dict.TryGetValue("Frame", out value))
                    return null;
                var frame = value as Dictionary<string, object>;
                if (frame == null || !frame.TryGetValue("UtcTime", out value))
                    return null;
                var utc = DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                time = new DateTimeOffset(utc).ToUnixTimeMilliseconds();
                _frame = frame;

                var tracks = new List<ObjectTrack>();
                if (frame.TryGetValue("Objects", out value) && value is IList)
                {
                    foreach (var item in (IList)value)
                    {
                        var obj = item as Dictionary<string, object>;
                        double x, y;
                        if (obj == null || !GetPosition(obj, out x, out y))
                            continue;
                        int id = obj.TryGetValue("Id", out value) ? Convert.ToInt32(value) : 0;
                        ObjectTrack track;
                        if (!_tracks.TryGetValue(id, out track))
                            _tracks[id] = track = new ObjectTrack();
                        else
                        {
                            track.PrevX = track.X;
                            track.PrevY = track.Y;
                            track.PrevTime = track.Time;
                        }
                        bool inside = Contains(x, y);
                        if (inside && !track.Inside)
                            track.InsideSince = time;
                        track.WasOutside |= !inside;
                        track.Inside = inside;
                        track.X = x;
                        track.Y = y;
                        track.Time = time;
                        track.Type = obj.TryGetValue("Type", out value) ? value as string : null;
                        track.SpeedLevel = obj.TryGetValue("SpeedLevel", out value) && value is int ? (int?)value : null;
                        tracks.Add(track);
                    }
                }
                //An object missing from the frame has left the scene.
                foreach (var track in _tracks.Values)
                {
                    if (!tracks.Contains(track))
                        track.Inside = false;
                }
                return tracks;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool GetPosition(Dictionary<string, object> obj, out double x, out double y)
        {
            x = y = 0;
            object value;
            var point = obj.TryGetValue("BasePoint", out value) ? value as Dictionary<string, object> : null;
            var box = obj.TryGetValue("Pos2D", out value) ? value as IList : null;
            if (point != null && point.ContainsKey("x") && point.ContainsKey("y"))
            {
                x = Convert.ToDouble(point["x"]);
                y = Convert.ToDouble(point["y"]);
            }
            else if (box != null && box.Count == 4)
            {
                //Corners run clockwise from the top left: 2 and 3 are the bottom ones.
                var right = (Dictionary<string, object>)box[2];
                var left = (Dictionary<string, object>)box[3];
                x = (Convert.ToDouble(right["x"]) + Convert.ToDouble(left["x"])) / 2;
                y = (Convert.ToDouble(right["y"]) + Convert.ToDouble(left["y"])) / 2;
            }
            else
                return false;
            x = x * 10000 / 9999;
            y = y * 10000 / 9999;
            return true;
        }

        private bool Contains(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = _xs.Length - 1; i < _xs.Length; j = i++)
            {
                if ((_ys[i] > y) != (_ys[j] > y) && x < (_xs[j] - _xs[i]) * (y - _ys[i]) / (_ys[j] - _ys[i]) + _xs[i])
                    inside = !inside;
            }
            return inside;
        }

        //The In side of a segment lies where the cross product with its direction is negative: on screen
        //(y down) the left of the direction, where LineDetectionBuilder draws "In".
        private ObjectDirect CrossDirection(ObjectTrack track)
        {
            double mx = track.X - track.PrevX, my = track.Y - track.PrevY;
            for (int i = 0; i + 1 < _xs.Length; i++)
            {
                double dx = _xs[i + 1] - _xs[i], dy = _ys[i + 1] - _ys[i];
                double from = dx * (track.PrevY - _ys[i]) - dy * (track.PrevX - _xs[i]);
                double to = dx * (track.Y - _ys[i]) - dy * (track.X - _xs[i]);
                double a = mx * (_ys[i] - track.PrevY) - my * (_xs[i] - track.PrevX);
                double b = mx * (_ys[i + 1] - track.PrevY) - my * (_xs[i + 1] - track.PrevX);
                if ((from >= 0) != (to >= 0) && a * b <= 0)
                    return from >= 0 ? ObjectDirect.eIn : ObjectDirect.eOut;
            }
            return ObjectDirect.eUnknown;
        }

        //ActiveCells: base64 of a run-length (PackBits) bitmap, one bit per cell row by row over Layout, as ActiveCellsBuilder decodes it.
        private bool CellMotionInZone()
        {
            try
            {
                return CellMotionInZone(_frame);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool CellMotionInZone(Dictionary<string, object> frame)
        {
            object value;
            var cellMotion = frame.TryGetValue("CellMotion", out value) ? value as Dictionary<string, object> : null;
            var layout = cellMotion != null && cellMotion.TryGetValue("Layout", out value) ? value as Dictionary<string, object> : null;
            if (layout == null || !cellMotion.TryGetValue("ActiveCells", out value) || value == null)
                return false;
            int width = Convert.ToInt32(layout["Width"]), height = Convert.ToInt32(layout["Height"]);
            if (width <= 0 || height <= 0)
                return false;

            byte[] packed = Convert.FromBase64String(value.ToString());
            var bits = new List<byte>();
            for (int i = 0; i < packed.Length; i++)
            {
                int n = packed[i];
                if (n >= 128)
                {
                    for (int k = 0; k <= 256 - n && i + 1 < packed.Length; k++)
                        bits.Add(packed[i + 1]);
                    i++;
                }
                else
                {
                    for (int k = 0; k <= n && i + 1 < packed.Length; k++)
                        bits.Add(packed[++i]);
                }
            }
            for (int cell = 0; cell < bits.Count * 8 && cell < width * height; cell++)
            {
                if ((bits[cell / 8] & (0x80 >> (cell % 8))) != 0
                    && Contains((cell % width + 0.5) * 10000 / width, (cell / width + 0.5) * 10000 / height))
                    return true;
            }
            return false;
        }
    }
}
