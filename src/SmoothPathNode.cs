/*
 * Holds a reference to a SmoothPath on this GameObject.
 */
using UnityEngine;

public class SmoothPathNode : MonoBehaviour
{
    public SmoothPath path;
}
