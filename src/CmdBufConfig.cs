/*
 * Builds one CommandBuffer per entry in renderPassCameraEvents and attaches it to Camera.main at
 * that event. Each buffer draws the Renderer of every entry in objects with replacementMaterial,
 * at the pass found at the same index in renderPassShaderPasses. Add registers an object and sets
 * isDirty, and Update rebuilds all buffers on every frame while isDirty is true, in edit mode as
 * well.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class CmdBufConfig : MonoBehaviour
{
    public Material replacementMaterial;

    public List<CameraEvent> renderPassCameraEvents = new List<CameraEvent>();
    /// <summary>
    /// Needs at least as many entries as renderPassCameraEvents, since it is read at the same
    /// index.
    /// </summary>
    public List<int> renderPassShaderPasses = new List<int>();

    private List<CommandBuffer> renderPassCmdBufs = new List<CommandBuffer>();

    public List<AddToCmdBuf> objects;

    public bool isDirty = false;

    public void Add(AddToCmdBuf obj)
    {
        if (!objects.Contains(obj))
        {
            objects.Add(obj);
        }
        isDirty = true;
    }


    private void OnDisable()
    {
        Camera.main.RemoveAllCommandBuffers();
    }

    private void Update()
    {
        if (isDirty)
        {
            SetupCmdBuffers(Camera.main);
        }
    }

    private void SetupCmdBuffers(Camera cam)
    {
        while (renderPassCmdBufs.Count < renderPassCameraEvents.Count)
        {
            renderPassCmdBufs.Add(new CommandBuffer());
        }

        // Removes every buffer on the camera, including ones added by other components, before
        // re-adding this component's buffers.
        cam.RemoveAllCommandBuffers();

        int n = renderPassCameraEvents.Count;

        for (int i = 0; i < n; i++)
        {
            if (renderPassCmdBufs[i] == null)
            {
                renderPassCmdBufs[i] = new CommandBuffer();
            }

            var cb = renderPassCmdBufs[i];
            int pass = renderPassShaderPasses[i];
            var cmdBufEvent = renderPassCameraEvents[i];

            cb.Clear();

            for (int j = 0, n2 = objects.Count; j < n2; j++)
            {
                var ac = objects[j];
                cb.DrawRenderer(ac.GetComponent<Renderer>(), replacementMaterial, 0, pass);
            }

            cam.AddCommandBuffer(cmdBufEvent, cb);
        }
    }
}
