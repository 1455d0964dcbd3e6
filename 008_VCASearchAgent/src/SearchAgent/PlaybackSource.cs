/*
 * Plays back one camera as BGR24 bitmaps across the search window held in
 * VCASearchAgentSearchDefinition.Duration, and hands each frame to a registered callback.
 * PlayChannel stores the callback, opens and initializes a BitmapVideoSource, and starts
 * OnVideoPlaybackContent on a background task tied to a cancellation token. That loop seeks to the
 * window start once, then steps forward frame by frame, pacing itself by the gap between frame
 * timestamps. ClosePlayback can be reached from the loop, from callers and from the finalizer; it
 * cancels the token, drops the callback and source, and resets the fetch time so a later
 * PlayChannel starts again from the window start.
 */
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Data;
using VideoOS.Platform.Metadata;
using System;
using System.Diagnostics;
using MELTALIX.Enhancer.SmartSearch;
using System.Threading;
using System.Threading.Tasks;

namespace VCASearchAgent.SearchAgent
{
    public class PlaybackSource
    {
        ~PlaybackSource()
        {
            ClosePlayback();
        }

        /// <summary>
        /// Only one callback is held, so a later call replaces the earlier one.
        /// </summary>
        void Register(Action<BitmapData> onVideoPlaybackData)
        {
            _onVideoPlaybackData = onVideoPlaybackData;
        }

        void Unregister()
        {
            _onVideoPlaybackData = null;
        }

        public void PlayChannel(Item camera, int width, int height, Action<BitmapData> onVideoPlaybackData)
        {
            // A null camera or callback, or a zero width or height, returns early, leaving all
            // state unchanged and starting nothing.
            if (camera == null || width == 0 || height == 0 || onVideoPlaybackData == null)
                return;
            Register(onVideoPlaybackData);
            _bitmapVideoSource = new BitmapVideoSource(camera);
            _bitmapVideoSource.Init(width, height, BitmapFormat.BGR24);
            _onVideoPlaybackDataCancellationTokenSource = new CancellationTokenSource();
            #pragma warning disable CS4014
            Task.Run(() => OnVideoPlaybackContent(_onVideoPlaybackDataCancellationTokenSource.Token)).ConfigureAwait(false);
            #pragma warning restore CS4014
        }

        /// <summary>
        /// While _videoPlaybackFetchTime holds MinValue, GetNearest at the window start is used;
        /// after the first delivered frame, GetNext moves forward.
        /// </summary>
        void OnVideoPlaybackContent(CancellationToken cancellationToken)
        {
            if (_bitmapVideoSource == null)
                return;
            while (!cancellationToken.IsCancellationRequested)
            {
                // Default wait for when no frame comes back, so an empty fetch is retried after
                // about 3 ms.
                int msec = 3;
                var sw = new Stopwatch();
                sw.Start();
                try
                {
                    if (_videoPlaybackFetchTime == DateTime.MinValue)
                    {
                        var data = _bitmapVideoSource.GetNearest(VCASearchAgentSearchDefinition.Duration.Item1) as BitmapData;
                        if (data != null)
                        {
                            _onVideoPlaybackData?.Invoke(data);
                            var next = data.NextDateTime;
                            // A frame whose successor lies past the window end is still delivered,
                            // then playback closes, and the cancelled token ends the loop at the
                            // next check.
                            if (next > VCASearchAgentSearchDefinition.Duration.Item2)
                                ClosePlayback();
                            else
                            {
                                _videoPlaybackFetchTime = data.DateTime;
                                // The sleep target is the spacing to the next frame; frames
                                // stamped 40 ms apart give msec = 40.
                                msec = (int)(next - _videoPlaybackFetchTime).TotalMilliseconds;
                            }
                            data.Dispose();
                        }
                    }
                    else
                    {
                        var data = _bitmapVideoSource.GetNext() as BitmapData;
                        using (data)
                        {
                            if (data != null)
                            {
                                _onVideoPlaybackData?.Invoke(data);
                                var next = data.NextDateTime;
                                if (next > VCASearchAgentSearchDefinition.Duration.Item2)
                                    ClosePlayback();
                                else
                                {
                                    _videoPlaybackFetchTime = data.DateTime;
                                    msec = (int)(next - _videoPlaybackFetchTime).TotalMilliseconds;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from fetching or from the callback is traced and ends the
                    // loop.
                    Trace.WriteLine(e.Message);
                    break;
                }
                sw.Stop();
                int elapsed = (int)sw.ElapsedMilliseconds;
                // Time spent fetching and in the callback is subtracted: with 40 ms spacing, 15 ms
                // elapsed sleeps 25 ms and 50 ms elapsed sleeps 0.
                if (msec < elapsed)
                    msec = 0;
                else
                    msec -= elapsed;
                // A long gap, such as 2500 ms between frames, is capped at 1000 ms, so
                // cancellation is seen within about a second.
                if (msec > 1000)
                    msec = 1000;
                Thread.Sleep(msec);
            }
            Trace.WriteLine("canceled");
        }

        public void ClosePlayback()
        {
            if (_onVideoPlaybackDataCancellationTokenSource != null)
            {
                _onVideoPlaybackDataCancellationTokenSource.Cancel();
                _onVideoPlaybackDataCancellationTokenSource = null;
            }
            Unregister();
            if (_bitmapVideoSource != null)
            {
                _bitmapVideoSource.Close();
                _bitmapVideoSource = null;
            }
            _videoPlaybackFetchTime = DateTime.MinValue;
        }

        /// <summary>
        /// MinValue means no frame has been fetched yet for the current playback.
        /// </summary>
        private DateTime _videoPlaybackFetchTime = DateTime.MinValue;
        private BitmapVideoSource _bitmapVideoSource;
        private CancellationTokenSource _onVideoPlaybackDataCancellationTokenSource;
        private Action<BitmapData> _onVideoPlaybackData;
    }
}
