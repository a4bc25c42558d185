/*
 * Times how long each GameObject takes to be culled in and out, and writes those timings as CSV
 * rows tagged with a universe label. CullingUniverseStats hands out one CullingObjectStats per
 * GameObject, creating it on the first request and reusing it afterwards. Callers bracket each
 * operation with the matching Start and End calls on that object. WriteReport then emits one row
 * per tracked object, in columns that line up with GetCSVHeaders.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Geometric.Analysis
{
    public class CullingObjectStats
    {
        public string Name;
        public Scene Scene;
        public bool Nested;
        public float CullInTime;
        public float CullOutTime;

        /// <summary>
        /// Both timers share this start time, so starting a cull-out before a cull-in ends moves
        /// the cull-in's starting point too.
        /// </summary>
        private float _currentStartTime;

        public void StartCullIn()
        {
            _currentStartTime = Time.realtimeSinceStartup;
        }

        public void EndCullIn()
        {
            CullInTime = Time.realtimeSinceStartup - _currentStartTime;
        }

        public void StartCullOut()
        {
            _currentStartTime = Time.realtimeSinceStartup;
        }

        public void EndCullOut()
        {
            CullOutTime = Time.realtimeSinceStartup - _currentStartTime;
        }

        /// <summary>
        /// Times are kept in seconds and written in milliseconds with the invariant culture, so the
        /// decimal separator is a period and never a comma that would split a CSV column; for
        /// example 0.0025 s becomes 2.5.
        /// </summary>
        public string[] GetValues()
        {
            return new[]
            {
                Scene.name,
                Name,
                Nested ? "Nested" : "",
                (CullInTime * 1000f).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (CullOutTime * 1000f).ToString(System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        public static readonly string[] Headers = new[]
        {
            "Scene", "Object name", "Nested", "Cull In (ms)", "Cull Out (ms)"
        };
    }
    
    public class CullingUniverseStats
    {
        private Dictionary<GameObject, CullingObjectStats> CullingObjects = new Dictionary<GameObject, CullingObjectStats>();
        private string _universe;

        public CullingUniverseStats(string universe)
        {
            _universe = universe;
        }

        public CullingObjectStats GetStats(GameObject gameObject)
        {
            if (CullingObjects.TryGetValue(gameObject, out CullingObjectStats stats))
            {
                return stats;
            }

            stats = new CullingObjectStats
            {
                Name = gameObject.name, Scene = gameObject.scene
            };
            CullingObjects[gameObject] = stats;
            return stats;
        }

        public void WriteReport(TextWriter writer)
        {
            foreach (var cullObjectPair in CullingObjects)
            {
                // write columns
                writer.Write(_universe);
                writer.Write(",");
                var values = cullObjectPair.Value.GetValues();
                foreach (var value in values)
                {
                    writer.Write(value);
                    // A comma follows every value, including the last one, so each row ends in an
                    // empty column that the header line does not have.
                    writer.Write(",");
                }
                writer.WriteLine();
            }
        }

        public static string GetCSVHeaders()
        {
            var list = new List<string>(CullingObjectStats.Headers);
            // Universe goes first because WriteReport writes the universe label before the
            // object's own values.
            list.Insert(0, "Universe");
            return string.Join(",", list.ToArray());
        }
    }
}
