// Stand-in for the video-management host's SDK: plain video frames and recorded metadata played back from the configuration's metadata folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VideoOS.Platform.Metadata;

namespace VideoOS.Platform.Metadata
{
    public class MetadataContent
    {
        private readonly string _text;
        internal MetadataContent(string text) { _text = text; }
        public string GetMetadataString() => _text;
    }
}

namespace VideoOS.Platform.Data
{
    public enum BitmapFormat { RGB888, BGR24 }

    /// <summary>One frame: 3 bytes a pixel.</summary>
    public class BitmapData : IDisposable
    {
        private byte[] _pixels;
        private readonly int _width, _height;

        internal BitmapData(DateTime dateTime, DateTime nextDateTime, int width, int height, byte[] pixels)
        {
            DateTime = dateTime; NextDateTime = nextDateTime; _width = width; _height = height; _pixels = pixels;
        }

        public DateTime DateTime { get; }
        public DateTime NextDateTime { get; }

        public System.Windows.Media.Imaging.BitmapSource ConvertToBitmapSource()
        {
            var source = System.Windows.Media.Imaging.BitmapSource.Create(_width, _height, 96, 96, System.Windows.Media.PixelFormats.Rgb24, null, _pixels, _width * 3);
            source.Freeze();
            return source;
        }

        /// <summary>The frame as a GDI+ image, for WinForms callers.</summary>
        public System.Drawing.Bitmap ToBitmap()
        {
            var bitmap = new System.Drawing.Bitmap(_width, _height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, _width, _height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
            for (int y = 0; y < _height; y++)
                System.Runtime.InteropServices.Marshal.Copy(_pixels, y * _width * 3, bits.Scan0 + y * bits.Stride, _width * 3);
            bitmap.UnlockBits(bits);
            return bitmap;
        }

        public void Dispose() { _pixels = null; }
    }

    /// <summary>Plain frames of a camera: 25 a second, a grey level that changes with the frame time.</summary>
    public class BitmapVideoSource
    {
        private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(40);
        private readonly Item _camera;
        private int _width, _height;
        private DateTime _last = DateTime.MinValue;

        public BitmapVideoSource(Item camera) { _camera = camera; }

        /// <summary>
        /// format is ignored in this stub, whereas the SDK delivers frames in the format asked for;
        /// every frame here is a single grey level, so byte order would not change it.
        /// </summary>
        public void Init(int width, int height, BitmapFormat format)
        {
            if (_camera == null || Configuration.Instance.GetItem(_camera.FQID) == null)
                throw new MIPException("unknown camera");
            _width = width; _height = height;
        }

        public object GetNearest(DateTime time) => Frame(new DateTime(time.ToUniversalTime().Ticks / FrameInterval.Ticks * FrameInterval.Ticks, DateTimeKind.Utc));

        public object GetNext() => _last == DateTime.MinValue ? null : Frame(_last + FrameInterval);

        public BitmapData GetEnd() => Frame(new DateTime(DateTime.UtcNow.Ticks / FrameInterval.Ticks * FrameInterval.Ticks, DateTimeKind.Utc));

        public void Close() { _width = _height = 0; }

        /// <summary>
        /// Unlike the SDK's source, which returns the camera's recorded images, every frame here is
        /// made up: a uniform grey taken from the frame's tick count, at a time snapped to a 40 ms
        /// grid.
        /// </summary>
        private BitmapData Frame(DateTime time)
        {
            if (_width <= 0 || _height <= 0)
                return null;
            _last = time;
            var pixels = new byte[_width * _height * 3];
            var grey = (byte)(time.Ticks / FrameInterval.Ticks % 256);
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = grey;
            return new BitmapData(time, time + FrameInterval, _width, _height, pixels);
        }
    }

    public class MetadataPlaybackData
    {
        internal MetadataPlaybackData(DateTime dateTime, DateTime? nextDateTime, string content)
        {
            DateTime = dateTime; NextDateTime = nextDateTime; Content = new MetadataContent(content);
        }

        public DateTime DateTime { get; }
        public DateTime? NextDateTime { get; }
        public MetadataContent Content { get; }
    }

    /// <summary>
    /// Plays back a metadata device's recording: the file &lt;MetadataFolder&gt;/&lt;device id&gt;.txt, one record a line,
    /// "&lt;UTC time, ISO 8601&gt;&lt;TAB&gt;&lt;metadata XML&gt;", in time order.
    /// </summary>
    public class MetadataPlaybackSource
    {
        private readonly Item _metadata;
        private List<KeyValuePair<DateTime, string>> _records;
        private int _next = -1;

        public MetadataPlaybackSource(Item metadata) { _metadata = metadata; }

        public void Init()
        {
            // The records come from a text file under the configured metadata folder, whereas the
            // SDK plays back what the recording server stored.
            var file = System.IO.Path.Combine(Configuration.Instance.Host.MetadataFolder, _metadata.FQID.ObjectId + ".txt");
            _records = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Where(parts => parts.Length == 2)
                .Select(parts => new KeyValuePair<DateTime, string>(
                    DateTime.Parse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal), parts[1]))
                .OrderBy(r => r.Key)
                .ToList();
        }

        public void Close() { _records = null; }

        /// <summary>The first record at or after the time.</summary>
        public MetadataPlaybackData GetNext(DateTime time)
        {
            var utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            _next = _records?.FindIndex(r => r.Key >= utc) ?? -1;
            return Take();
        }

        public MetadataPlaybackData GetNext() => _next < 0 ? null : Take();

        private MetadataPlaybackData Take()
        {
            if (_records == null || _next < 0 || _next >= _records.Count)
            {
                _next = -1;
                return null;
            }
            var record = _records[_next++];
            DateTime? next = _next < _records.Count ? _records[_next].Key : (DateTime?)null;
            return new MetadataPlaybackData(record.Key, next, record.Value);
        }
    }
}
