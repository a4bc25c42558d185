/*
 * Component that attaches one tag from a fixed list, plus a free-text note, to its GameObject; it
 * has no behavior of its own.
 */
using System;
using UnityEngine;

[RemoveForBuild]
public class Annotation : MonoBehaviour
{
	public enum Type
	{
		Unknown,
		DeactivatedOnPurpose,
		NegativeScaleAccepted,
		ResetStateAllowed,
		PrimitiveAllowed,
		GuidComponentAllowed,
		CullingObjectSkipVerification,
		FogVolumeException,
		SpotLightException,
		SafeToRemoveComponents,
		CameraBlendBoxException
	}

	public Type type;
	public string note;
}
