/*
 * Holds inspector settings for a blob's shape, eye, stretching, tentacles and shading, but has no
 * methods, so it does nothing at run time. The Obsolete attribute makes any code that references
 * the type produce a compiler warning. The Range attributes only limit the inspector sliders, not
 * values set from code.
 */
using UnityEngine;

[System.Obsolete]
public class FerroBallRendering : UniverseBehaviour
{
    public const int tentacleCount = 4;

    [Header("Shape")]
    public GameObject blobObject;
    [Range(0, 10)]
    public float radius = 1;
    [Range(0, 10)]
    public float animationSpeed = 1;
    [Range(0, 10)]
    public float stretchAnimationSpeed = 0.1f;
    [Range(0, 10)]
    public float noiseDetail = 1;
    [Range(0, 10)]
    public float noiseAmount = 1;
    [Range(0, 2)]
    public float eyeSocketSize = 0.26f;
    [Range(0, 30)]
    public float stretchAmount = 2f;
    [Range(0, 1)]
    public float stretchArea = 0.26f;
    [Range(0, 1)]
    public float removeSpikesAtSingularity = 0;
    [Range(0, 1)]
    public float flatten = 0;

    [Header("Eye")]
    public GameObject eyeObject;
    public Transform eyeTarget;
    [Range(-4, 4)]
    public float eyeRadiusOffset = 0;
    [Range(0, 100)]
    public float eyeIndentation;

    [Header("Stretching")]
    public Transform stretchTarget;

    [Header("Tentacles")]
    public GameObject[] tentacleObjects = new GameObject[tentacleCount];
    public GameObject[] tentacleAttachPoints = new GameObject[tentacleCount];
    public float[] tentacleThickness = new float[tentacleCount];
    [Range(0, 1)]
    public float tentacleTapering = 0.8f;
    [Range(0, 2)]
    public float tentacleWobble = 1;
    [Range(-2, 2)]
    public float tentacleWobbleSpeed = 1;
    [Range(0, 2)]
    public float tentacleAttachGrowth = .2f;

    [Header("Shading")]
    public Color color;

    [Header("Debug")]
    public bool debugShowNormals = false;
}
