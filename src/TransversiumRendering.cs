/*
 * Scatters the children of objectParent and slides them as the main camera looks around. Start
 * randomizes each child's scale and height, and stores its position relative to the minimum corner
 * of the box around all of them. Update takes the point MathUtils.LineXZPlaneIntersection finds
 * from the main camera's position and forward vector, and scales it into an offset. Each child is
 * placed at its stored position plus that offset, passed through MathUtils.ModWrap over the box's
 * width and depth. Its rotation comes from a three-sine oscillator driven by time and its new
 * position.
 */
using UnityEngine;

public class TransversiumRendering : MonoBehaviour
{
    public Transform objectParent;
    public Camera camera;


    public float cameraMovementScaleX = 0.16f;
    public float cameraMovementScaleZ = 0.25f;
    public bool invertMovement = false;

    public float rotationSpeedFromPositionX = 0.3f;
    public float rotationSpeedFromPositionZ = 0.16f;
    public float rotationSpeed = 0;
    public float randomizeScale = 0.3f;
    public float randomYOffset = 0.8f;

    private float cameraPosY;
    private Vector3 mainCamTargetOld;

    /// <summary>
    /// Integer multiples of a full turn, so phase 0 and phase 1 give the same vector and the % 1f
    /// wrap in Update causes no jump.
    /// </summary>
    public int oscillatorXScale = 3;
    public int oscillatorYScale = 4;
    public int oscillatorZScale = 5;

    public float oscillatorXOffset = 0.69f;
    public float oscillatorYOffset = 1.92f;
    public float oscillatorZOffset = 4.62f;

    private Transform[] objects;
    private Vector3[] objectOriginalRelativePos;
    private int objectCount;

    private Vector3 boundsMin;
    private float boundsMaxX;
    private float boundsMaxZ;
    private Vector3 boundsSize;
    private Camera mainCamera;

    // Start is called before the first frame update
    void Start()
    {
        // A default Bounds sits at the origin with zero size, so the first point goes in through
        // SetMinMax to keep the origin out of the box.
        Bounds bounds = new Bounds();

        objectCount = objectParent.childCount;
        objects = new Transform[objectCount];
        objectOriginalRelativePos = new Vector3[objectCount];

        for (int i = 0; i < objectCount; i++)
        {
            objects[i] = objectParent.GetChild(i);

           Vector3 scale = objects[i].localScale;

            scale += new Vector3(Random.Range(-randomizeScale, randomizeScale), Random.Range(-randomizeScale, randomizeScale), Random.Range(-randomizeScale, randomizeScale));
            objects[i].localScale = scale;

            // Only stored here; the random height takes effect when Update first places the
            // objects.
            Vector3 posCache = objects[i].position + Vector3.up * UnityEngine.Random.Range(-randomYOffset, randomYOffset);

            objectOriginalRelativePos[i] = posCache;

            if (i == 0)
            {
                bounds.SetMinMax(posCache, posCache);
            }
            else
            {
                bounds.Encapsulate(posCache);
            }
        }

        boundsMin = bounds.min;
        boundsMaxX = bounds.max.x;
        boundsMaxZ = bounds.max.z;
        boundsSize = bounds.size;

        for (int i = 0; i < objectCount; i++)
        {
            // After this, each stored position lies between zero and the box size on every axis.
            objectOriginalRelativePos[i] -= boundsMin;
        }

        mainCamera = Camera.main;

        MathUtils.LineXZPlaneIntersection(ref mainCamTargetOld, mainCamera.transform.position, mainCamera.transform.forward, true, 0f);
    }

    public void OrientationOscillator(ref Vector3 result, float phase01)
    {
        result.x = Mathf.Sin(phase01 * oscillatorXScale * Mathf.PI*2 + oscillatorXOffset);
        result.y = Mathf.Sin(phase01 * oscillatorYScale * Mathf.PI*2 + oscillatorYOffset);
        result.z = Mathf.Sin(phase01 * oscillatorZScale * Mathf.PI*2 + oscillatorZOffset);

        result.Normalize();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 targetPos = Vector3.zero;
        // Camera position.

        MathUtils.LineXZPlaneIntersection(ref targetPos, mainCamera.transform.position, mainCamera.transform.forward, true, 0f);

        float moveX;
        float moveZ;

        if (invertMovement)
        {
            // Example: targetPos.x 10 with cameraMovementScaleX 0.16 gives moveX -1.6 when
            // inverted, or 1.6 otherwise.
            moveX = -targetPos.x * cameraMovementScaleX;
            moveZ = -targetPos.z * cameraMovementScaleZ;

        }
        else
        {
            moveX = targetPos.x * cameraMovementScaleX;
            moveZ = targetPos.z * cameraMovementScaleZ;

        }

        for (int i = 0; i < objectCount; i++)
        {
            float x = MathUtils.ModWrap(objectOriginalRelativePos[i].x + moveX, 0, boundsSize.x) + boundsMin.x;
            float z = MathUtils.ModWrap(objectOriginalRelativePos[i].z + moveZ, 0, boundsSize.z) + boundsMin.z;
            float y = objectOriginalRelativePos[i].y + boundsMin.y;
            objects[i].position = new Vector3(x, y, z);

            float rotateOffset1 = Time.time * rotationSpeed + x * rotationSpeedFromPositionX + z * rotationSpeedFromPositionZ;

            Vector3 desiredOrientation = Vector3.zero;

            // C# % keeps the sign, so a phase of -0.3 stays -0.3 rather than 0.7. With integer
            // oscillator scales, both give the same angles.
            OrientationOscillator(ref desiredOrientation, rotateOffset1 % 1f);
            // Turns local up onto the oscillator vector, relative to the parent.
            objects[i].localRotation = Quaternion.FromToRotation(Vector3.up, desiredOrientation);
        }

        mainCamTargetOld = targetPos;
    }
}
