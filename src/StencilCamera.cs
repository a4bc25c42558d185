/*
 * Sets global stencil values around each render of the camera it sits on. Awake gives Camera.main
 * depth 0, no clearing and the NotEqual compare, while any other camera gets depth -1 and Equal,
 * so the other camera renders first. OnPreRender publishes _StencilLayer, _CompareFunction and
 * _StencilOperation as global shader floats. OnPostRender resets them to Always and Keep, so
 * rendering outside this camera is not stencil-tested against the layer.
 */
using UnityEngine;

[RequireComponent(typeof (Camera))]
public class StencilCamera : MonoBehaviour
{
    public bool isEnabled = true;
    public bool clearDepthBuffer = false;

    private bool isMainCamera = true;
    private int stencilLayer = 1;
    private UnityEngine.Rendering.CompareFunction compareFunction = UnityEngine.Rendering.CompareFunction.Equal;
    private UnityEngine.Rendering.StencilOp stencilOperation;

    private Material quadMaterial;

    void Awake()
    {
        GameObject go = this.gameObject;

        Camera cam = go.GetComponentNoAlloc<Camera>();

        isMainCamera = this.gameObject == Camera.main.gameObject;

        stencilLayer = 1;

        if (isMainCamera)
        {
            compareFunction = UnityEngine.Rendering.CompareFunction.NotEqual;
            cam.depth = 0;
            cam.clearFlags = CameraClearFlags.Nothing;
            // Overrides the inspector value. The main camera keeps the earlier camera's image and
            // clears only depth, by drawing a fullscreen quad with the Utility/ClearDepthBuffer
            // shader.
            clearDepthBuffer = true;
        }
        else
        {
            compareFunction = UnityEngine.Rendering.CompareFunction.Equal;
            cam.depth = -1;
            clearDepthBuffer = false;
        }

        stencilOperation = UnityEngine.Rendering.StencilOp.Keep;


        if (clearDepthBuffer)
        {
            quadMaterial = new Material(Shader.Find("Utility/ClearDepthBuffer"));
        }
    }

    private void OnPreRender()
    {
        if (isEnabled)
        {
            if (clearDepthBuffer)
            {
                RenderFullscreenQuad(quadMaterial);
            }

            Shader.SetGlobalFloat("_StencilLayer", stencilLayer);
            // Enum values are cast to int and stored as floats, since SetGlobalFloat takes floats.
            Shader.SetGlobalFloat("_CompareFunction", (int)compareFunction);
            Shader.SetGlobalFloat("_StencilOperation", (int)stencilOperation);
        }
    }

    private void OnPostRender()
    {
        if (isEnabled)
        {
            Shader.SetGlobalFloat("_CompareFunction", (int)UnityEngine.Rendering.CompareFunction.Always);
            Shader.SetGlobalFloat("_StencilOperation", (int)UnityEngine.Rendering.StencilOp.Keep);
        }
    }

    private void RenderFullscreenQuad(Material material)
    {
        GL.PushMatrix();
        material.SetPass(0);

        // LoadOrtho maps 0..1 onto the whole viewport, so these four vertices cover the screen.
        // PushMatrix and PopMatrix restore the previous matrices afterwards.
        GL.LoadOrtho();
        
        GL.Begin(GL.QUADS);
        GL.Vertex3(0, 1, 0);
        GL.Vertex3(1, 1, 0);
        GL.Vertex3(1, 0, 0);
        GL.Vertex3(0, 0, 0);

        GL.End();
        GL.PopMatrix();
    }
}
