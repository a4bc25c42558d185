/*
 * Keeps per-scene counters keyed by the values of an enum type and turns them into one CSV row.
 * AddToStat adds to a counter (1 by default). SetStat overwrites a counter, and GetStat reads one,
 * giving 0 for an absent key. ToCSVString writes the scene name and then one column per enum
 * value, in Enum.GetValues order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometric.Analysis
{
    public class BaseSceneReportItem<T> where T: Enum
    {
        public Dictionary<T, long> Stats = new Dictionary<T, long>();
        public string SceneName;

        public void AddToStat(T type)
        {
            AddToStat(type, 1);
        }

        public void AddToStat(T type, long value)
        {
            if (Stats.TryGetValue(type, out long stat))
            {
                Stats[type] = value + stat;
            }
            else
            {
                Stats[type] = value;
            }
        }

        public void SetStat(T type, long value)
        {
            Stats[type] = value;
        }

        public long GetStat(T type)
        {
            if (!Stats.TryGetValue(type, out long stat))
            {
                stat = 0;
            }
            return stat;
        }

        public string ToCSVString()
        {
            T[] types = (T[])Enum.GetValues(typeof(T));
            long[] stats = new long[types.Length];
            for (int i = 0; i < types.Length; i++)
            {
                if (!Stats.ContainsKey(types[i]))
                {
                    // A missing entry is written as 0 into Stats itself, so after this loop every
                    // enum value has a key.
                    Stats[types[i]] = 0;
                }
                
                stats[i] = Stats[types[i]];
            }

            return $"{SceneName},{string.Join(",", stats)}";
        }
    }
}
