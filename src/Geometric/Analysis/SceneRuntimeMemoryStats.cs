/*
 * Sums the runtime memory of the meshes rendered under a GameObject and adds it to a scene's
 * MeshMemoryUsed stat. RuntimeMemoryCollector is the base for such collectors. The mesh collector
 * walks every Renderer in the hierarchy and counts a MeshRenderer's additional vertex streams and
 * MeshFilter mesh, or a SkinnedMeshRenderer's shared mesh. It skips any mesh it has already
 * counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Geometric.Analysis
{
    public abstract class RuntimeMemoryCollector
    {
        public abstract void CollectStats(SceneRuntimeMemoryStats stats, GameObject gameObject);
    }

    public class MeshRuntimeMemoryCollector : RuntimeMemoryCollector
    {
        private List<Renderer> _rendererCache = new List<Renderer>(1000);
        /// <summary>
        /// This list lives as long as the collector, so a mesh shared by several objects or scenes
        /// is counted once per collector instance, and later calls get 0 for it.
        /// </summary>
        private List<Mesh> _alreadyCountedMeshes = new List<Mesh>();

        public override void CollectStats(SceneRuntimeMemoryStats stats, GameObject gameObject)
        {
            long totalMesh = 0;
            gameObject.GetComponentsInChildren(_rendererCache);
            foreach (var renderer in _rendererCache)
            {
                if (renderer is MeshRenderer meshRenderer)
                {
                    if (meshRenderer.additionalVertexStreams != null)
                    {
                        totalMesh += CountInMesh(meshRenderer.additionalVertexStreams);
                    }
                    var meshFilter = renderer.GetComponent<MeshFilter>();
                    if (meshFilter != null && meshFilter.sharedMesh != null)
                    {
                        totalMesh += CountInMesh(meshFilter.sharedMesh);
                    }
                }
                else if (renderer is SkinnedMeshRenderer skinnedMeshRenderer)
                {
                    if (skinnedMeshRenderer.sharedMesh != null)
                    {
                        totalMesh += CountInMesh(skinnedMeshRenderer.sharedMesh);
                    }
                }
            }
            
            stats.AddToStat(SceneRuntimeStatType.MeshMemoryUsed, totalMesh);
        }

        private long CountInMesh(Mesh mesh)
        {
            if (_alreadyCountedMeshes.Contains(mesh))
            {
                return 0;
            }
            
            _alreadyCountedMeshes.Add(mesh);
            // The profiler reports the mesh's runtime memory size in bytes.
            return UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(mesh);
        }
    }
}
