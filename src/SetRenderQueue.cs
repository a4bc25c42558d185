/*
 * In Start, sets renderQueue on one of three material sets, checked in this order: the listed
 * slots of specifiedRenderer, every renderer on this object and its children, or this object's own
 * renderer alone.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
    public int renderQueue = 2000;
    public bool recursive = false;
    public bool onlySpecifiedMaterials = false;
    public Renderer specifiedRenderer = null;
    public int[] specifiedMaterialIndices = null;

    // Start is called before the first frame update
    void Start()
    {
        if (onlySpecifiedMaterials)
        {
            for (int i = 0; i < specifiedMaterialIndices.Length; i++)
            {
                int idx = specifiedMaterialIndices[i];
                // Renderer.materials hands back per-renderer material instances, so the shared
                // material assets keep their queue.
                specifiedRenderer.materials[idx].renderQueue = renderQueue;
            }
        }
        else if (recursive)
        {
            var renderers = GetComponentsInChildren<Renderer>();

            foreach (var renderer in renderers)
            {
                SetRenderQueueForRenderer(renderer, renderQueue);
            }
        }
        else
        {
            SetRenderQueueForRenderer(GetComponent<Renderer>(), renderQueue);
        }
    }

    static void SetRenderQueueForRenderer(Renderer renderer, int renderQueue)
    {
        var mats = renderer.materials;

        foreach (var mat in mats)
        {
            mat.renderQueue = renderQueue;
        }
    }
}
