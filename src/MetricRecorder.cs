using System;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Profiling;

// Will grant the power to record min/avg/max metrics of all sorts over a number of frames.
// We use a custom implementation based on the UnityEngine.ProfilingRecorder for two reasons:
//  - UnityEngine.ProfilingRecorder itself offers min/max but no avg
//  -the min/max is over the entire time and we want the min/max over the coarser resolution of our window
[Serializable]
public class MetricRecorder
{
    [Serializable]
    public class WindowStats
    {
        public float min;
        public float max;
        public float avg;
        public float median;
        public int frame;
    }

    private float min = float.MaxValue;
    private float max = float.MinValue;

    public float globalMin = float.MaxValue;
    public float globalMax = float.MinValue;

    public int windowSize;
    public int windowCount;

    public WindowStats[] metricsList;

    private float[] samples;

    private int winIdx;
    private int smpIdx;
    private float runningAvg;

    /// <summary>
    /// Number of windows held so far, windowCount once the buffer is full.
    /// </summary>
    internal int RecordedMetricCount => IsFull ? windowCount : winIdx;

    // Record pins winIdx to the last slot once every slot holds a window.
    private bool IsFull => winIdx == windowCount - 1 && metricsList[winIdx] != null;

    public MetricRecorder(int windowSize, int windowCount)
    {
        this.windowSize = windowSize;
        this.windowCount = windowCount;
        samples = new float[windowSize];
        metricsList = new WindowStats[windowCount];

        winIdx = 0;
        smpIdx = 0;
    }

    /// <summary>
    /// Call once per frame. Every windowSize calls close one window and reset the per-window min,
    /// max and average.
    /// </summary>
    public void Record(float value)
    {
        samples[smpIdx] = value;

        if (value < min)
            min = value;
        if (value > max)
            max = value;

        if (value < globalMin)
            globalMin = value;
        if (value > globalMax)
            globalMax = value;


        // Dividing each sample by windowSize gives the window mean when the window completes,
        // without a final division.
        runningAvg += value / windowSize;

        smpIdx++;
        if (smpIdx == windowSize)
        {
            if (winIdx <= windowCount)
            {
                RecordWindowMetrics();
                winIdx++;
            }
            
            // Only for editor view, overwrite last metric if buffer overflows
            if (winIdx == windowCount)
            {
                // Pins the index to the last slot, so once the buffer is full every new window
                // replaces the newest entry and older ones stay.
                winIdx = windowCount - 1;
            }

            smpIdx = 0;
            runningAvg = 0f;
            min = float.MaxValue;
            max = float.MinValue;
        }
    }

    private void RecordWindowMetrics() {
        var ws = new WindowStats();

        ws.max = max;
        ws.min = min;
        ws.avg = runningAvg;
        // Samples are refilled from index 0 in the next window, so their order after this call
        // does not matter.
        ws.median = CollectionUtils.SortAndFindMedianFloat(samples, windowSize);
        ws.frame = Time.frameCount;

        metricsList[winIdx] = ws;
    }

    public WindowStats[] GetMetrics() {
        return metricsList;
    }

    public WindowStats GetNewestMetrics() {
        // Null until the first full window has been recorded. Once the buffer is full, Record
        // writes each new window into the last slot, so the newest is there.
        if (IsFull)
            return metricsList[winIdx];
        if (winIdx == 0)
            return null;
        return metricsList[winIdx - 1];
    }
}
