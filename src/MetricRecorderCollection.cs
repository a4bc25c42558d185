/*
 * Keeps one MetricRecorder per string key, along with frame labels and per-window player
 * positions, and saves or loads the whole set as JSON through JsonUtility. Callers resolve a key
 * to an index once with GetKeyIdx and then reach its recorder through GetRecorder. Every recorder
 * is created with the window size and maximum window count given to the constructor. SaveJSON and
 * ToDebugString read the recorded window count from the recorder at index 0, so at least one key
 * must be registered before they are called.
 */
using System.IO;
using UnityEngine;

public class MetricRecorderCollection
{
    [System.Serializable]
    public class Label
    {
        public string label;
        /// <summary>
        /// A value of -1 marks a label added by AddLabel; otherwise it holds the game-state id
        /// passed to AddLabelIfIdChanged.
        /// </summary>
        public int labelId;
        public int frame;

        public Label(int frame, int labelId, string label) {
            this.frame = frame;
            this.labelId = labelId;
            this.label = label;
        }
    }

    [System.Serializable]
    public class GlobalWindowStats
    {
        public Vector3 playerPos;
        public int frame;

        public GlobalWindowStats(Vector3 playerPos, int frame) {
            this.playerPos = playerPos;
            this.frame = frame;
        }
    }

    private const int MAX_RECORDERS = 32;
    private const int MAX_LABELS = 256;

    // Serialized fields
    [SerializeField] private int windowSize;
    /// <summary>
    /// Written only by SaveJSON, so the JSON records how many windows the first recorder had
    /// filled.
    /// </summary>
    [SerializeField] public int windowCount;
    [SerializeField] private DictionaryNoAllocStringKey<MetricRecorder> key2recorders;
    [SerializeField] private Label[] labels;
    [SerializeField] private int labelIdx;

    [SerializeField] private GlobalWindowStats[] globalWindowStats;
    [SerializeField] private int globalWindowStatIdx;

    [SerializeField] public string infoString = "-";

    /// <summary>
    /// This field is private and lacks SerializeField, so JsonUtility neither writes nor restores
    /// it.
    /// </summary>
    private int windowCountMax;

    public MetricRecorderCollection(int windowSize, int windowCountMax, string infoString)
    {
        this.windowSize = windowSize;
        this.windowCountMax = windowCountMax;
        this.infoString = infoString;

        // Room for at most MAX_RECORDERS keys and MAX_LABELS labels; later labels are not stored.
        key2recorders = new DictionaryNoAllocStringKey<MetricRecorder>(MAX_RECORDERS);
        labels = new Label[MAX_LABELS];
        labelIdx = 0;

        globalWindowStats = new GlobalWindowStats[windowCountMax];
    }

    public int GetKeyIdx(string keyName)
    {
        // Returns the existing index for a known key. For a new key it registers a fresh recorder
        // and returns its index, or stays -1 if TryAdd refuses the key.
        int idx = -1;
        if (key2recorders.Contains(keyName))
        {
            idx = key2recorders.GetIndex(keyName);
        }
        else if (key2recorders.TryAdd(keyName, new MetricRecorder(windowSize, windowCountMax)))
        {
            idx = key2recorders.GetIndex(keyName);
        }
        return idx;
    }

    public MetricRecorder GetRecorder(int keyIdx)
    {
        return key2recorders.values[keyIdx];
    }

    public void SetGlobalWindowStats(int frame, Vector3 playerPos) {
        // Fills the slots in order, one per call, and never wraps.
        globalWindowStats[globalWindowStatIdx++] = new GlobalWindowStats(playerPos, frame);
    }

    public void AddLabel(int frame, string labelName)
    {
        if (labels != null && labelIdx < labels.Length)
            labels[labelIdx++] = new Label(frame, -1, labelName);
    }

    /// <summary>
    /// Adds a label only when the state appears to change: when no label exists yet, when the last
    /// label was a plain one (id -1), or when the last id differs. Example: ids 3, 3, 5 produce
    /// labels for 3 and 5.
    /// </summary>
    public void AddLabelIfIdChanged(int frame, int gameStateIdx, string labelName )
    {
        bool addLabel = false;
        if (labels != null)
        {
            if (labelIdx == 0)
            {
                addLabel = true;
            }
            else
            {
                var lastLabel = labels[labelIdx - 1];
                if (lastLabel != null && lastLabel.labelId == -1)
                {
                    addLabel = true;
                }
                else if(lastLabel != null && lastLabel.labelId != gameStateIdx)
                {
                    addLabel = true;
                }
            }

            // Labels beyond the array's capacity are silently dropped.
            if (addLabel && labelIdx < labels.Length)
            {
                labels[labelIdx++] = new Label(frame, gameStateIdx, labelName);
            }
        }
    }

    public System.Collections.Generic.List<Label> GetLabelsEditor()
    {
        var lbls = new System.Collections.Generic.List<Label>(labelIdx);
        // Copies only the filled entries up to labelIdx.
        for (int i = 0, count = labelIdx; i < count; ++i)
        {
            lbls.Add(labels[i]);
        }
        return lbls;
    }

    public string[] GetKeys()
    {
        int cnt = key2recorders.count;
        var keys = new string[cnt];
        // Copies only the first count keys, so callers never see slots that have not been filled.
        System.Array.Copy(key2recorders.keys, keys, cnt);
        return keys;
    }

    public void SaveJSON(string filename)
    {
        // Taken from the recorder at index 0 alone.
        windowCount = key2recorders.values[0].RecordedMetricCount;
        // JsonUtility writes the public and [SerializeField] fields, including the key dictionary,
        // the labels and the global window stats.
        var json = JsonUtility.ToJson(this, prettyPrint: true);
        File.WriteAllText(filename, json);
    }

    public static MetricRecorderCollection LoadJSON(string filename)
    {
        var json = File.ReadAllText(filename);
        var recorders = JsonUtility.FromJson<MetricRecorderCollection>(json);
        return recorders;
    }

    public void ToDebugString(MutableString str)
    {
        str.Add("MetricRecorderCollection\n");
        str.Add(" window size: ");
        str.AddInt(windowSize);
        str.Add(" frames. Recorded windows: ");
        str.AddInt(key2recorders.values[0].RecordedMetricCount);

        for (int i = 0, count = key2recorders.count; i < count; ++i)
        {
            string key = key2recorders.keys[i];
            var metric = key2recorders.values[i].GetNewestMetrics();

            str.AddString("\n\n");
            // MAX_RECORDERS is reused here as the field width for the key.
            str.AddStringFixed(key, MAX_RECORDERS);
            // Stays null until that recorder has completed its first full window.
            if (metric == null)
            {
                str.AddStringFixed("\n <null>", 8);
                continue;
            }

            str.AddStringFixed("\n min/max:", 10);
            str.AddFloat(metric.min, 3, 3);
            str.AddChar('/');
            str.AddFloat(metric.max, 3, 3);

            str.AddStringFixed("\n average:", 10);
            str.AddFloat(metric.avg, 3, 3);

            str.AddStringFixed("\n median :", 10);
            str.AddFloat(metric.median, 3, 3);

            str.AddStringFixed("\n frame  :", 10);
            str.AddInt(metric.frame);
        }
    }
}
