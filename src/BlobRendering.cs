/*
 * Drives a blob's look each frame. Update blends configA toward configB by interpolation into a
 * private BlobConfig, or copies configA when configB is null. It then advances the animation
 * phases, aims each tentacle from the attach points stored by SetTentacle, and places the eye and
 * the portal. The results go into MaterialPropertyBlocks on the tentacle renderers and on this
 * object's MeshRenderer. SetConfig starts a timed transition by setting lerpVelocity, which Update
 * integrates and clamps to 0..1. Awake must run first because it creates conf and tentacleProps,
 * and Start caches the tentacle renderers that Update uses.
 */
using UnityEngine;

public class BlobRendering : UniverseBehaviour
{
    /// <summary>
    /// Sets the starting size of every per-tentacle array and the number of direction properties
    /// written, _TentacleDir0 to _TentacleDir3.
    /// </summary>
    public const int tentacleCount = 4;
    private const float eyeIndentation = 0.05f;
    /// <summary>
    /// The eye smoothing lerps with the factor dt * 8, so at 60 fps it closes about 13% of the
    /// remaining gap each frame. Above 0.125 s per frame, Lerp clamps the factor to 1 and the eye
    /// snaps to its target.
    /// </summary>
    private const float eyeLerpSpeed = 8.0f;

    #region Serialized

    public BlobConfig configA;
    public BlobConfig configB;
    [Range(0, 1)]
    public float interpolation;

    public GameObject blobObject;

    public GameObject eyeObject;

    public GameObject portalObject;

    public Transform eyeTarget;

    public Vector3 eyeFixedDirection = Vector3.up;

    public Transform stretchTarget;

    /// <summary>
    /// tentacleObjects and tentacleThickness must keep at least tentacleCount entries, because
    /// Update reads every slot. A null object slot is skipped.
    /// </summary>
    public GameObject[] tentacleObjects = new GameObject[tentacleCount];
    public float[] tentacleThickness = new float[tentacleCount];
    private Material[] tentacleMaterials = new Material[tentacleCount];

    public bool manualPositioning = false;

    public float animationSpeedRel = 1.0f;
    public float noiseAmountRel = 1.0f;
    public float noiseDetailRel = 1.0f;
    public float radiusRel = 1.0f;

    [Header("Debug")]
    public bool debugShowNormals = false;
    #endregion

    /// <summary>
    /// Bounds.Expand grows the size by these amounts, so the blob mesh gains 1 unit on every side
    /// and each tentacle mesh gains 10 units above and below.
    /// </summary>
    private static Vector3 boundsExpandBlob = new Vector3(2f, 2f, 2f);
    private static Vector3 boundsExpandTentacles = new Vector3(0f, 20f, 0f);

    private float animationPhase = 0f;
    private float spikeAnimationPhase = 0f;

    private float timeUntilEyeJitter;
    private Vector3 eyeJitterDir = Vector3.zero;
    private Vector3 eyeDirLerped = Vector3.zero;
    /// <summary>
    /// Change in interpolation per second, set by SetConfig; 0 means no transition is running.
    /// </summary>
    private float lerpVelocity = 0f;

    private BlobConfig conf;
    private MaterialPropertyBlock blobProps;
    private MaterialPropertyBlock tentacleProps;

    private Vector3[] tentacleAttachPosA = new Vector3[tentacleCount];
    private Vector3[] tentacleAttachPosB = new Vector3[tentacleCount];

    /// <summary>
    /// Applied after LookRotation. A 90 degree turn about X maps local +Y onto +Z, so the tentacle
    /// mesh's local +Y axis ends up pointing along the attach direction.
    /// </summary>
    private static Vector3 tentacleRelativeRotationEuler = new Vector3(90f, 0f, 0f);

    private Material[] tentacleOriginalMaterials = new Material[tentacleCount];
    private MeshRenderer[] tentacleRenderers = new MeshRenderer[tentacleCount];

    private void Awake()
    {
        conf = gameObject.AddComponent<BlobConfig>();
        tentacleProps = new MaterialPropertyBlock();
    }

    private void Start()
    {
        //Expand mesh bounds so it doesn't undergo aggressive frustum culling.
        MeshFilter blobMeshFilter = blobObject.GetComponent<MeshFilter>();
        // Bounds is a struct, so it is copied, expanded and assigned back. This changes the shared
        // mesh asset, which every object using that mesh sees.
        Bounds bounds = blobMeshFilter.sharedMesh.bounds;

        bounds.Expand(boundsExpandBlob);
        blobMeshFilter.sharedMesh.bounds = bounds;

        //Do the same for tentacles.

        for (int i = 0; i < tentacleCount; i++)
        {
            var go = tentacleObjects[i];
            if (go != null)
            {
                tentacleRenderers[i] = go.GetComponent<MeshRenderer>();
                var meshFilter = go.GetComponent<MeshFilter>();
                bounds = meshFilter.sharedMesh.bounds;

                bounds.Expand(boundsExpandTentacles);
                meshFilter.sharedMesh.bounds = bounds;
            }
        }

        animationPhase = 0f;

        if (eyeObject != null)
        {
            eyeObject.SetActive(true);
        }

        if (portalObject != null)
        {
            portalObject.SetActive(true);
        }
    }

    private void Update()
    {
        float dt = UnityEngine.Time.deltaTime;

        // Config lerping.
        if (lerpVelocity != 0)
        {
            // Example: lerpDuration 2 gives lerpVelocity 0.5. At dt 0.02, interpolation moves 0.01
            // per frame and reaches 1 after 2 seconds, where it is clamped and the velocity is
            // zeroed, ending the transition.
            interpolation += lerpVelocity * dt;

            if (interpolation < 0)
            {
                interpolation = 0;
                lerpVelocity = 0;
            }
            else if (interpolation > 1)
            {
                interpolation = 1;
                lerpVelocity = 0;
            }
        }

        Vector3 blobCenter = Vector3.zero;

        // Set properties of blob and tentacles.

        if (configB != null)
        {
            BlobConfig.Interpolate(configA, configB, interpolation, conf);
        }
        else
        {
            conf.CopyFrom(configA);
        }

        animationPhase += conf.animationSpeed * animationSpeedRel * dt;
        spikeAnimationPhase += conf.spikeAnimationSpeed * animationSpeedRel * dt;

        blobCenter = GetBlobCenter();

        Vector4[] tentacleDirs = new Vector4[tentacleCount];

        for (int i = 0; i < tentacleCount; i++)
        {
            var go = tentacleObjects[i];
            var th = tentacleThickness[i];

            Vector3 attachPosA = tentacleAttachPosA[i];
            Vector3 attachPosB = tentacleAttachPosB[i];

            if (go != null)
            {
                Vector3 offset = attachPosB - attachPosA;
                float dst = offset.magnitude;

                // A zero offset has no direction to normalize or pass to LookRotation. Such a
                // tentacle is parked at the blob center with zero length, zero radius and an
                // all-zero direction, including w.
                if (dst > 0)
                {
                    Vector3 dir = offset.normalized;
                    Quaternion relRot = Quaternion.Euler(tentacleRelativeRotationEuler);
                    Quaternion orient = Quaternion.LookRotation(dir, Vector3.up) * relRot;

                    go.transform.SetPositionAndRotation(attachPosA, orient);

                    tentacleProps.Clear();
                    tentacleProps.SetFloat("_TentacleLength", dst);
                    tentacleProps.SetFloat("_Radius", th);
                    tentacleProps.SetFloat("_AnimationPhase", animationPhase);
                    tentacleProps.SetFloat("_TentacleWobble", conf.tentacleWobble);
                    tentacleProps.SetFloat("_TentacleWobbleSpeed", conf.tentacleWobbleSpeed);
                    tentacleProps.SetFloat("_TentacleTapering", conf.tentacleTapering * 4f);
                    tentacleProps.SetColor("_Color", conf.color);

                    // xyz carry the unit direction away from the blob and w carries the attach
                    // growth, both for the blob shader.
                    tentacleDirs[i] = new Vector4(dir.x, dir.y, dir.z, conf.tentacleAttachGrowth);
                    tentacleRenderers[i].SetPropertyBlock(tentacleProps);
                }
                else
                {
                    go.transform.SetPositionAndRotation(blobCenter, Quaternion.identity);
                    tentacleProps.Clear();
                    tentacleProps.SetFloat("_TentacleLength", 0f);
                    tentacleProps.SetFloat("_Radius", 0f);
                    tentacleDirs[i] = new Vector4(0f, 0f, 0f, 0f);
                    tentacleRenderers[i].SetPropertyBlock(tentacleProps);
                }
            }
        }

        Vector3 eyePos = blobCenter;
        Vector3 eyeDir = Vector3.up;

        if (eyeObject != null)
        {
            Quaternion eyeOrient = Quaternion.identity;
            GetEyeTransform(conf, dt, true, out eyePos, out eyeDir, out eyeOrient);

            eyeObject.transform.SetPositionAndRotation(eyePos, eyeOrient);
        }

        // Portal transform.
        if (portalObject != null)
        {
            float portalScale;
            Vector3 portalPos;
            GetPortalTransform(conf, out portalPos, out portalScale);
            portalObject.transform.localScale = Vector3.one * portalScale;
            portalObject.transform.position = portalPos;
        }

        Vector4 stretchPos = Vector3.zero;

        if (stretchTarget != null)
        {
            stretchPos = stretchTarget.position;
            stretchPos.w = conf.spikeAmount;
        }

        SetProperties(blobProps, conf, eyeDir, tentacleDirs, stretchPos);
    }

    public Vector3 GetBlobCenter()
    {
        return blobObject.transform.position + Vector3.up * conf.yOffset;
    }

    /// <summary>
    /// tentacleIdx must be 0 to tentacleCount - 1, or the array access throws. The values persist,
    /// and Update rebuilds the tentacle from them every frame.
    /// </summary>
    public void SetTentacle(int tentacleIdx, Vector3 attachPosA, Vector3 attachPosB, float thickness)
    {
        this.tentacleAttachPosA[tentacleIdx] = attachPosA;
        this.tentacleAttachPosB[tentacleIdx] = attachPosB;
        this.tentacleThickness[tentacleIdx] = thickness;
    }

    public void GetPortalTransform(BlobConfig conf, out Vector3 pos, out float scale)
    {
        Vector3 center = blobObject.transform.position + Vector3.up * conf.yOffset;
        scale = conf.portalScale;
        pos = center + Vector3.up * conf.portalYOffset;
    }

    public void GetEyeTransform(BlobConfig conf, float dt, bool animated, out Vector3 eyePos, out Vector3 eyeDir, out Quaternion eyeOrientation)
    {
        if (eyeObject != null)
        {
            // Eye transform.

            Vector3 center = blobObject.transform.position + Vector3.up * conf.yOffset;

            Vector3 eyeTargetPos;
            Vector3 eyeTargetDir;

            if (animated)
            {
                timeUntilEyeJitter -= dt;

                if (timeUntilEyeJitter < 0)
                {
                    // theta is uniform between 0 and eyeJitterWeight * 45 degrees, so with weight
                    // 1 the jitter tilts at most 45 degrees.
                    float theta = UnityEngine.Random.Range(0, conf.eyeJitterWeight * 45f) * Mathf.Deg2Rad;

                    Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized;
                    dir *= Mathf.Sin(theta);

                    // A unit vector tilted theta away from +Z, with sin theta sideways and cos
                    // theta forward.
                    eyeJitterDir = new Vector3(dir.x, dir.y, Mathf.Cos(theta));

                    // Adds rather than sets, so any overshoot carries over. With
                    // eyeJitterFrequency 2, the next jitter comes 0.15 to 1.15 seconds later.
                    timeUntilEyeJitter += (1f / conf.eyeJitterFrequency) * (0.3f + UnityEngine.Random.value * 2f);
                }
            }

            eyeTargetPos = Vector3.zero;

            if (eyeTarget != null)
            {
                // Holds a direction from the blob center, not a position, and stays zero when
                // there is no target.
                eyeTargetPos = (eyeTarget.position - center).normalized;
            }

            eyeTargetDir = eyeFixedDirection;

            if (animated)
            {
                // Slerp by eyeTrackTargetWeight blends the fixed and target directions. The jitter
                // is then expressed in a frame whose +Z is that blend, so theta 0 leaves the blend
                // unchanged and a larger theta tilts it by exactly theta.
                eyeTargetDir = Vector3.Slerp(eyeFixedDirection, eyeTargetPos, conf.eyeTrackTargetWeight);
                eyeTargetDir = Quaternion.LookRotation(eyeTargetDir) * eyeJitterDir;
            }

            if (animated)
            {
                // Lerp between unit vectors yields a shorter vector, hence the Normalize below.
                eyeDirLerped = Vector3.Lerp(eyeDirLerped, eyeTargetDir, dt * eyeLerpSpeed);
            }
            else
            {
                eyeDirLerped = eyeTargetDir;
            }

            eyeOrientation = Quaternion.LookRotation(eyeDirLerped);

            eyeDirLerped.Normalize();

            // AngleAxis(-90, right) turns +Z into +Y, so at flatten 1 the eye faces straight up,
            // matching the top position chosen on the next line.
            eyeOrientation = Quaternion.Lerp(eyeOrientation, Quaternion.AngleAxis(-90, Vector3.right), conf.flatten);

            // Example: radius 1, eyeRadiusOffset 0.1 and flatten 0.5 give the midpoint between the
            // point 1.1 along eyeDirLerped and the point 1.1 above the center.
            Vector3 eyeSpacePos = Vector3.Lerp(center + (conf.radius + conf.eyeRadiusOffset) * eyeDirLerped,
                center + (conf.radius + conf.eyeRadiusOffset) * Vector3.up, conf.flatten);

            eyePos = eyeSpacePos;
            eyeDir = eyeDirLerped;
        }
        else
        {
            eyePos = Vector3.zero;
            eyeOrientation = Quaternion.identity;
            eyeDir = Vector3.up;
        }
    }

    public void SetConfig(BlobConfig newConfig, float lerpDuration)
    {
        if (newConfig == null)
        {
            return;
        }

        if (lerpDuration == 0)
        {
            configA = newConfig;
            interpolation = 0f;
            lerpVelocity = 0f;
        }
        else
        {
            // The new config always becomes the destination. Below 0.5 the blend snaps to 0 and
            // heads toward configB; otherwise it snaps to 1 and heads toward configA. Example: a
            // transition interrupted at 0.3 jumps back to configA before moving on.
            if (interpolation < 0.5f)
            {
                interpolation = 0f;
                lerpVelocity = 1 / lerpDuration;
                configB = newConfig;
            }
            else
            {
                interpolation = 1f;
                lerpVelocity = -1 / lerpDuration;
                configA = newConfig;
            }
        }
    }

    private void SetProperties(MaterialPropertyBlock blobProps, BlobConfig conf, Vector3 eyeDir, Vector4[] tentacleDirs, Vector4 stretchPos)
    {
        MeshRenderer smr = GetComponent<MeshRenderer>();

        if (smr != null)
        {
            if (blobProps == null)
            {
                blobProps = new MaterialPropertyBlock();
            }

            blobProps.Clear();

            conf.WriteBlobConfigProps(blobProps, animationPhase, debugShowNormals,
                radiusRel, noiseDetailRel, noiseAmountRel);
            WriteDirectionProps(blobProps, eyeDir, tentacleDirs, stretchPos);

            smr.SetPropertyBlock(blobProps);
        }
    }

    /// <summary>
    /// tentacleDirs may be null, which skips the tentacle entries; otherwise it needs tentacleCount
    /// entries. eyeDir is stored with w 0.
    /// </summary>
    public void WriteDirectionProps(MaterialPropertyBlock blobProps, Vector3 eyeDir, Vector4[] tentacleDirs, Vector4 stretchPos)
    {
        blobProps.SetVector("_EyeDir", eyeDir);
        if (tentacleDirs != null)
        {
            for (int i = 0; i < tentacleCount; i++)
            {
                blobProps.SetVector("_TentacleDir" + i, tentacleDirs[i]);
            }
        }
        blobProps.SetVector("_StretchPos", stretchPos);
    }

    [EditorInfo]
    private string EditorInfo()
    {
        return $"animationPhase: {animationPhase}";
    }
}
