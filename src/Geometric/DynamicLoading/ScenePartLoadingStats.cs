/*
 * Collects per-frame timing for loading and later unloading one part of a scene, and flattens it
 * into one row of numbers that matches Headers. BeginLoad and EndLoad mark the load frames, and
 * BeginUnload and EndUnload mark the unload frames. BeginOperation and EndOperation time an
 * operation, and RecordTime takes a duration directly; either way the duration is added to the
 * current relative frame and to an event list. RecordLastFrameTime stores whole frame times, and
 * GetResult summarises the buffers and events. Frames count from the start of the load, and unload
 * frames continue right after the last load frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Geometric.DynamicLoading
{
    public class ScenePartLoadingStats
    {
        public int PartIndex;
        /// <summary>
        /// The caller sets this to a realtimeSinceStartup value in seconds; EndLoad measures from
        /// it, not from BeginLoad.
        /// </summary>
        public float SceneLoadStartTime;
        
        public int NumberOfElements;
        public int LoadAsyncCalls;
        public int TotalGameObjects;
        public int TotalComponents;
        public int TotalVIS;
        public int MaxDepth;

        private int loadStartFrame;
        private int loadEndFrame;
        private float loadEndTime;
        private int unloadStartFrame;
        private int unloadEndFrame;
        private bool isUnloading;
        
        
        
        /// <summary>
        /// Both buffers are indexed by relative frame and grown on demand, so 200 is only a
        /// starting size.
        /// </summary>
        private float[] frameTimeAdded = new float[200];
        /// <summary>
        /// Holds the whole frame times written by RecordLastFrameTime, with load frames first and
        /// unload frames after them.
        /// </summary>
        private float[] totalFrameTimes = new float[200];

        /// <summary>
        /// Gets one entry per RecordTime call, in order; GetResult uses the first load-async event,
        /// the first instantiate event, and the sum of all get-asset events.
        /// </summary>
        private List<SceneLoadOperationEvent> events = new List<SceneLoadOperationEvent>();
        
        public void BeginLoad()
        {
            loadStartFrame = Time.frameCount;
        }

        public void EndLoad()
        {
            loadEndFrame = Time.frameCount;
            // Converted to milliseconds; a start at 10.0 s and an end at 10.25 s give 250.
            loadEndTime = (Time.realtimeSinceStartup - SceneLoadStartTime)*1000;
        }

        public void BeginUnload()
        {
            isUnloading = true;
            unloadStartFrame = Time.frameCount;
        }

        public void EndUnload()
        {
            unloadEndFrame = Time.frameCount;
            isUnloading = false;
        }

        public void AddMetadata(DynamicSceneLoadingSetup.SceneLoadableItemGroup group)
        {
            TotalGameObjects = group.TotalGameObjects;
            TotalComponents = group.TotalComponents;
            TotalVIS = group.TotalVIS;
            MaxDepth = group.MaxDepth;
            NumberOfElements = group.Items.Count;
        }

        public void RecordLastFrameTime(float time)
        {
            // The time passed in belongs to the frame that just ended, hence minus one; on the
            // load's first frame the index is -1 and nothing is stored.
            int index = GetCurrentFrameRelativeIndex() - 1;
            GrowToFit(ref totalFrameTimes, index + 1);
            if (index >= 0)
                totalFrameTimes[index] = time;
        }
        
        /// <summary>
        /// Grows a buffer to at least length slots, so frames skipped between calls still fit;
        /// it at least doubles, so growing one frame at a time resizes rarely.
        /// </summary>
        private static void GrowToFit(ref float[] buffer, int length)
        {
            // For example, with length 200, a need of 450 gives Max(400, 450) = 450, and a need of
            // 201 gives 400.
            if (buffer.Length < length)
                Array.Resize(ref buffer, Math.Max(buffer.Length*2, length));
        }
        
        public void BeginOperation(SceneLoadOperationType operation)
        {
            // Operations do not nest: while one is open, another Begin is ignored and its time is
            // counted in the open one.
            if (_currentOperation != SceneLoadOperationType.Default)
            {
                // we're already in an operation break!
                return;
            }
            _currentOperation = operation;
            _operationStartTime = Time.realtimeSinceStartup;
        }

        public float GetCurrentOperationTime()
        {
            if (_currentOperation == SceneLoadOperationType.Default)
            {
                return 0;
            }
            return (Time.realtimeSinceStartup - _operationStartTime)*1000f;
        }
        
        public float EndOperation()
        {
            float duration = GetCurrentOperationTime();
            // A zero duration, as when no operation is open, records no event.
            if (duration > 0)
            {
                RecordTime(_currentOperation, duration);
            }
            _currentOperation = SceneLoadOperationType.Default;
            return duration;
        }
        
        public void RecordTime(SceneLoadOperationType operation, float time)
        {
            int frame = GetCurrentFrameRelativeIndex();
            GrowToFit(ref frameTimeAdded, frame + 1);
            // Several operations in the same frame add up in that frame's slot.
            frameTimeAdded[frame] += time;
            events.Add(new SceneLoadOperationEvent
            {
                Type = operation,
                Frame = frame,
                Duration = time
            });
        }

        private int GetCurrentFrameRelativeIndex()
        {
            int index = Time.frameCount - loadStartFrame;
            // Once an unload has begun or ended, indices continue after the load frames; with load
            // frames 100 to 104 and an unload starting at 300, frame 302 gets index 2 + 5 = 7.
            if (isUnloading || unloadEndFrame > 0)
            {
                index = (Time.frameCount - unloadStartFrame) + ((loadEndFrame - loadStartFrame)+1);
            }
            return index;
        }

        public float[] GetResult()
        {
            // Both ranges include their end frames, so a load from frame 100 to 104 covers 5
            // frames; with no unload both unload fields are 0, which gives unloadedFrames 1.
            int loadedFrames = (loadEndFrame - loadStartFrame) + 1;
            int unloadedFrames = (unloadEndFrame- unloadStartFrame) + 1;
            // Frames with nothing recorded at the end were never written, so the buffers may be
            // shorter than the frames read below.
            GrowToFit(ref frameTimeAdded, loadedFrames);
            GrowToFit(ref totalFrameTimes, loadedFrames + unloadedFrames);

            // Find returns a default event with Duration 0 when no event of that type was
            // recorded.
            var totalLoadTime = events.Find(x => x.Type == SceneLoadOperationType.ResourceLoadAsync);
            var instantiateTime = events.Find(x => x.Type == SceneLoadOperationType.InstantiateObjects);
            var allResultTimes = events.FindAll(x => x.Type == SceneLoadOperationType.ResourceRequestGetAsset);
            
            
            float totalOperationsRequestTime = 0f;
            foreach (SceneLoadOperationEvent typeTime in allResultTimes)
            {
                totalOperationsRequestTime += typeTime.Duration;
            }

            // The minimum skips frames with nothing added and stays float.MaxValue if every frame
            // is 0; the maximum counts the zeros.
            float minTimeAdded = float.MaxValue;
            float maxTimeAdded = float.MinValue;
            for (int i = 0; i < loadedFrames; i++)
            {
                float time = frameTimeAdded[i];
                if (time < minTimeAdded && time > 0)
                {
                    minTimeAdded = time;
                }

                if (time > maxTimeAdded)
                {
                    maxTimeAdded = time;
                }
            }

            FrameTimeSummary loadFrameTimeSummary = FrameTimeSummary.Get(totalFrameTimes, 0, loadedFrames);
            // The unload frames start at index loadedFrames, the same offset that
            // GetCurrentFrameRelativeIndex uses.
            FrameTimeSummary unloadFrameTimeSummary = FrameTimeSummary.Get(totalFrameTimes, loadedFrames, unloadedFrames);

            // The order of the values must match Headers, which names the same columns one for
            // one.
            return new float[]
            {
                PartIndex,
                NumberOfElements,
                LoadAsyncCalls,
                TotalGameObjects,
                TotalComponents,
                TotalVIS,
                MaxDepth,
                loadEndTime,
                totalLoadTime.Duration,
                instantiateTime.Duration,
                totalOperationsRequestTime,
                loadedFrames,
                minTimeAdded,
                maxTimeAdded,
                loadFrameTimeSummary.MinTime,
                loadFrameTimeSummary.MaxTime,
                loadFrameTimeSummary.AvgTime,
                unloadFrameTimeSummary.MinTime,
                unloadFrameTimeSummary.MaxTime,
                unloadFrameTimeSummary.AvgTime,
            };
        }

        private struct FrameTimeSummary
        {
            public float MinTime;
            public float MaxTime;
            public float AvgTime;
            

            /// <summary>
            /// The minimum skips zero frames, but zeros count toward the average, which divides by
            /// every frame in the range; times 0, 10 and 20 give a min of 10, a max of 20 and an
            /// average of 10.
            /// </summary>
            public static FrameTimeSummary Get(float[] frameTimes, int startIndex, int frameCount)
            {
                float minTime = float.MaxValue;
                float maxTime = float.MinValue;
                float avgTime = 0;
                for (int i = startIndex; i < startIndex + frameCount; i++)
                {
                    float time = frameTimes[i];
                    if (time < minTime && time > 0)
                    {
                        minTime = time;
                    }

                    if (time > maxTime)
                    {
                        maxTime = time;
                    }

                    avgTime += time;
                }

                avgTime /= frameCount;

                return new FrameTimeSummary
                {
                    MinTime = minTime,
                    MaxTime = maxTime,
                    AvgTime = avgTime
                };
            }
        }

        private struct SceneLoadOperationEvent
        {
            public SceneLoadOperationType Type;
            public int Frame;
            public float Duration;
        }

        public static readonly List<string> Headers = new List<string>()
        {
            "Part", 
            "Number of Elements", 
            "LoadAsync calls",
            "Total GameObjects",
            "Total Components",
            "Total Vert Inst Stream",
            "Max Depth",
            "Relative End Time",
            "Load Async Time",
            "Instantiate Time",
            "Total Get Asset Time",
            "Total Load Frames",
            "Min Frame Time Added",
            "Max Frame Time Added",
            "Load Min Total Frame Time",
            "Load Max Total Frame Time",
            "Load Avg Total Frame Time",
            "Unload Min Total Frame Time",
            "Unload Max Total Frame Time",
            "Unload Avg Total Frame Time",
        };
        
        /// <summary>
        /// Default means no operation is open; BeginOperation starts only from Default, and
        /// EndOperation sets it back.
        /// </summary>
        private SceneLoadOperationType _currentOperation;
        private float _operationStartTime;
    }
}
