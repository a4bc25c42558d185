/*
 * Measures one scene's dynamic load and unload. A ProfilerRecorder keeps the last ten main thread
 * frame times, whose average gives a baseline before each phase, and per-part stats objects
 * collect operation and frame timings. Every operation call goes to the part made current by the
 * latest BeginPartLoadMeasurement or BeginUnloadMeasurement, and does nothing while none is
 * current. WriteReport turns each measured part into one CSV row matching GetCSVHeaders, and
 * Dispose releases the recorder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Unity.Profiling;

namespace Geometric.DynamicLoading
{
    public class SceneLoadingStats : IDisposable
    {
        public string Scene;

        public float BaselineFrameRatePreLoad;
        public float BaselineFrameRatePreUnload;
        public float BundlesReleaseTime;

        /// <summary>
        /// Indexed by group index and sized to the group count; an entry stays null for any group
        /// never measured, such as an empty one.
        /// </summary>
        private ScenePartLoadingStats[] Parts;
        private ScenePartLoadingStats _currentLoadingPart;
        private float _loadStartTime;
        private float _releaseStartTime;
        private ProfilerRecorder _mainThreadTimeRecorder;
        private List<ProfilerRecorderSample> _recorderSamples = new List<ProfilerRecorderSample>();

        /// <summary>
        /// Equals the recorder's sample capacity of 10, so waiting this many frames fills it before
        /// a baseline is taken.
        /// </summary>
        public int BaselineCalculationFrames => _mainThreadTimeRecorder.Capacity;

        public SceneLoadingStats(string scene, int parts)
        {
            Scene = scene;
            Parts = new ScenePartLoadingStats[parts];

            // WrapAroundWhenCapacityReached keeps only the latest ten samples, and
            // SumAllSamplesInFrame makes each sample one frame's total main thread time.
            _mainThreadTimeRecorder = ProfilerRecorder.StartNew(
                ProfilerCategory.Internal,
                "Main Thread",
                10,
                ProfilerRecorderOptions.WrapAroundWhenCapacityReached | ProfilerRecorderOptions.SumAllSamplesInFrame
            );
        }

        public void OnBeginLoad()
        {
            // The recorder reports nanoseconds, so the factor gives milliseconds; an average of
            // 16,000,000 becomes 16.
            BaselineFrameRatePreLoad = GetRecorderFrameAverage(_mainThreadTimeRecorder) * 0.000001f;
            _loadStartTime = Time.realtimeSinceStartup;
        }

        public void OnBeginUnload()
        {
            BaselineFrameRatePreUnload = GetRecorderFrameAverage(_mainThreadTimeRecorder) * 0.000001f;
        }

        public void BeginPartLoadMeasurement(int part)
        {
            var stats = new ScenePartLoadingStats
            {
                PartIndex = part,
                SceneLoadStartTime = _loadStartTime
            };
            stats.BeginLoad();
            Parts[part] = stats;

            _currentLoadingPart = stats;
        }

        public void EndPartLoadMeasurement()
        {
            _currentLoadingPart?.EndLoad();
        }

        public void BeginUnloadMeasurement(int part)
        {
            var stats = Parts[part];
            // Parts that were never measured during loading, such as empty groups, are skipped on
            // unload, and no earlier part stays current for them.
            _currentLoadingPart = stats;
            if (stats == null) return;
            stats.BeginUnload();
        }

        public void EndPartUnloadMeasurement()
        {
            _currentLoadingPart?.EndUnload();
        }
        public void BeginBundlesRelease()
        {
            _releaseStartTime = Time.realtimeSinceStartup;
        }

        public void EndBundlesRelease()
        {
            // Converts seconds to milliseconds; a release taking 0.0025 s gives 2.5.
            BundlesReleaseTime = (Time.realtimeSinceStartup - _releaseStartTime) * 1000;
        }

        public void RecordLoadAsyncCallCount(int count)
        {
            if (_currentLoadingPart == null) return;
            _currentLoadingPart.LoadAsyncCalls = count;
        }

        public void AddPartMetadata(DynamicSceneLoadingSetup.SceneLoadableItemGroup group)
        {
            _currentLoadingPart?.AddMetadata(group);
        }

        public void BeginPartOperation(SceneLoadOperationType operation)
        {
            _currentLoadingPart?.BeginOperation(operation);
        }

        public float GetCurrentOperationTime()
        {
            if (_currentLoadingPart == null) return 0;
            return _currentLoadingPart.GetCurrentOperationTime();
        }

        public float EndPartOperation()
        {
            if(_currentLoadingPart == null) return 0;
            return _currentLoadingPart.EndOperation();
        }

        /// <summary>
        /// Directly record time instead of using endpoints. Used in routines with varying time points.
        /// </summary>
        public void RecordPartOperationTime(SceneLoadOperationType operation, float time)
        {
            _currentLoadingPart?.RecordTime(operation, time);
        }

        /// <summary>
        /// Call at end of any frame that might be part of a loading routine
        /// </summary>
        public void RecordLastFrameTime()
        {
            // Passes the latest frame's main thread time, in milliseconds, to the current part.
            _currentLoadingPart?.RecordLastFrameTime(_mainThreadTimeRecorder.LastValue * 0.000001f);
        }

        public void WriteReport(TextWriter writer)
        {
            if (Parts == null) return;
            foreach (var part in Parts)
            {
                // Null entries are skipped, so unmeasured parts produce no row, and the
                // scene-level values repeat on every row.
                if (part != null)
                {
                    writer.Write(Scene);
                    writer.Write(",");
                    var results = part.GetResult();
                    for (int i = 0; i < results.Length; i++)
                    {
                        writer.Write(results[i].ToString(CultureInfo.InvariantCulture));
                        writer.Write(",");
                    }
                    writer.Write(BaselineFrameRatePreLoad.ToString(CultureInfo.InvariantCulture));
                    writer.Write(",");
                    writer.Write(BaselineFrameRatePreUnload.ToString(CultureInfo.InvariantCulture));
                    writer.Write(",");
                    writer.Write(BundlesReleaseTime.ToString(CultureInfo.InvariantCulture));
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Column order must match WriteReport: the scene name, the part result columns, then the
        /// two baselines and the release time.
        /// </summary>
        public static string GetCSVHeaders()
        {
            var columns = new List<string>(ScenePartLoadingStats.Headers);
            columns.Insert(0, "Scene");
            columns.Add("Baseline FrameRate (Load)");
            columns.Add("Baseline FrameRate (Unload)");
            columns.Add("Bundles Release Time");
            return string.Join(",", columns.ToArray());
        }

        /// <summary>
        /// Averages at most Capacity of the collected samples and returns 0 before any sample
        /// exists. Example: samples of 10, 20 and 30 average to 20.
        /// </summary>
        private float GetRecorderFrameAverage(ProfilerRecorder recorder)
        {
            var count = recorder.Capacity;
            if (count == 0) return 0;
            float sum = 0f;
            recorder.CopyTo(_recorderSamples, false);
            count = Mathf.Min(_recorderSamples.Count, count);
            if (count == 0) return 0;
            for (int i = 0; i < count; i++)
            {
                sum += _recorderSamples[i].Value;
            }
            sum /= count;
            return sum;
        }

        public void Dispose()
        {
            _mainThreadTimeRecorder.Dispose();
        }
    }
}
