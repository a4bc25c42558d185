/*
 * Mirrors skewEnabled into the global shader float _GlobalSkew as 1 or 0, in edit mode too.
 * OnEnable sets it, and Update sets it again only when the value has changed.
 */
using UnityEngine;

[ExecuteInEditMode]
class VertexOffsetConfig : MonoBehaviour
{
    public bool skewEnabled = false;

    private bool skewEnabledOld;

    private int globalSkewID;

    void OnEnable()
    {
        globalSkewID = Shader.PropertyToID("_GlobalSkew");
        Shader.SetGlobalFloat(globalSkewID, skewEnabled ? 1 : 0);
        skewEnabledOld = skewEnabled;
    }

    // Update is called once per frame
    public void Update()
    {
        if (skewEnabled != skewEnabledOld)
        {
            Shader.SetGlobalFloat(globalSkewID, skewEnabled ? 1f : 0f);
            skewEnabledOld = skewEnabled;
        }
    }
}
