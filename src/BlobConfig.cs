/*
 * Holds one tunable blob appearance as inspector fields, grouped by shape, eye, portal, spike,
 * tentacle, attraction and shading. Interpolate blends two configs into a third, and CopyFrom
 * copies the same tunables. The two Write methods push values into a MaterialPropertyBlock under
 * shader property names, either from the config or zeroed. BlobAnimController assigns configs of
 * this type to a BlobRendering as its two blend ends.
 */
using UnityEngine;

public class BlobConfig : UniverseBehaviour {

	/// <summary>
	/// Neither Interpolate nor CopyFrom touches this, so each config keeps its own reference.
	/// </summary>
	public BlobRendering blobRendering;

	[Header("Shape")]
	[Range(0f, 10f)]
	public float radius = 1;
	[Range(0f, 10f)]
	public float animationSpeed = 1;
	[Range(0f, 10f)]
	public float noiseDetail = 1;
	[Range(0f, 10f)]
	public float noiseAmount = 1;
	[Range(0f, 10f)]
	public float animationPhaseOffset = 0;
	[Range(0f, 1f)]
	public float removeNoiseAtSingularity = 0;
	[Range(0f, 1f)]
	public float flatten = 0;
	[Range(-10f, 10f)]
	public float yOffset = 0;

	[Header("Eye")]
	[Range(-4f, 4f)]
	public float eyeRadiusOffset = 0;
	[Range(0.05f, 0.4f)]
	public float eyeSocketSize = 0.26f;
	[Range(0f, 5f)]
	public float eyeIndentation = 0;
	[Range(0f, 1f)]
	public float eyeTrackTargetWeight = 0;
	[Range(0.1f, 5f)]
	public float eyeJitterFrequency = 1;
	[Range(0f, 1f)]
	public float eyeJitterWeight = 0;

	[Header("Portal")]
	[Range(0f, 1f)]
	public float portalScale = 0;
	[Range(0f, 1f)]
	public float portalYOffset = 0;

	[Header("Spikes")]
	[Range(0f, 30f)]
	public float spikeAmount = 2;
	[Range(0f, 1f)]
	public float spikeArea = 0.26f;
	[Range(0f, 10f)]
	public float spikeAnimationSpeed = 0.1f;

	[Header("Tentacles")]
	[Range(0f, 1f)]
	public float tentacleTapering = 0.8f;
	[Range(0f, 2f)]
	public float tentacleWobble = 1;
	[Range(-2f, 2f)]
	public float tentacleWobbleSpeed = 1;
	[Range(0f, 2f)]
	public float tentacleAttachGrowth = 0.2f;

	[Header("Attraction")]
	[Range(0f, 120f)]
	public float attractionSlope = 0;
	[Range(0f, 10f)]
	public float attractionDistance = 0;

	[Header("Shading")]
	public Color color;

	/// <summary>
	/// Per field, result equals a at t = 0 and b at t = 1; radius 1 and 3 at t = 0.25 gives 1.5.
	/// The float fields use unclamped t, so values outside 0..1 extrapolate past the slider ranges.
	/// Color.Lerp clamps t, so color stays between the two. result may be a or b itself, because
	/// each line reads both inputs before writing that field.
	/// </summary>
	public static void Interpolate(BlobConfig a, BlobConfig b, float t, BlobConfig result) {
		result.radius = t * b.radius + (1 - t) * a.radius;
		result.animationSpeed = t * b.animationSpeed + (1 - t) * a.animationSpeed;
		result.animationPhaseOffset = t * b.animationPhaseOffset + (1 - t) * a.animationPhaseOffset;
		result.noiseDetail = t * b.noiseDetail + (1 - t) * a.noiseDetail;
		result.noiseAmount = t * b.noiseAmount + (1 - t) * a.noiseAmount;
		result.removeNoiseAtSingularity = t * b.removeNoiseAtSingularity + (1 - t) * a.removeNoiseAtSingularity;
		result.flatten = t * b.flatten + (1 - t) * a.flatten;
		result.yOffset = t * b.yOffset + (1 - t) * a.yOffset;

		result.eyeRadiusOffset = t * b.eyeRadiusOffset + (1 - t) * a.eyeRadiusOffset;
		result.eyeSocketSize = t * b.eyeSocketSize + (1 - t) * a.eyeSocketSize;
		result.eyeIndentation = t * b.eyeIndentation + (1 - t) * a.eyeIndentation;
		result.eyeTrackTargetWeight = t * b.eyeTrackTargetWeight + (1 - t) * a.eyeTrackTargetWeight;
		result.eyeJitterWeight = t * b.eyeJitterWeight + (1 - t) * a.eyeJitterWeight;
		result.eyeJitterFrequency = t * b.eyeJitterFrequency + (1 - t) * a.eyeJitterFrequency;

		result.portalScale = t * b.portalScale + (1 - t) * a.portalScale;
		result.portalYOffset = t * b.portalYOffset + (1 - t) * a.portalYOffset;

		result.attractionSlope = t * b.attractionSlope + (1 - t) * a.attractionSlope;
		result.attractionDistance = t * b.attractionDistance + (1 - t) * a.attractionDistance;

		result.spikeAmount = t * b.spikeAmount + (1 - t) * a.spikeAmount;
		result.spikeArea = t * b.spikeArea + (1 - t) * a.spikeArea;
		result.spikeAnimationSpeed = t * b.spikeAnimationSpeed + (1 - t) * a.spikeAnimationSpeed;

		result.tentacleTapering = t * b.tentacleTapering + (1 - t) * a.tentacleTapering;
		result.tentacleWobble = t * b.tentacleWobble + (1 - t) * a.tentacleWobble;
		result.tentacleWobbleSpeed = t * b.tentacleWobbleSpeed + (1 - t) * a.tentacleWobbleSpeed;
		result.tentacleAttachGrowth = t * b.tentacleAttachGrowth + (1 - t) * a.tentacleAttachGrowth;

		result.color = Color.Lerp(a.color, b.color, t);
	}

	/// <summary>
	/// Copies the same fields Interpolate writes, so the result matches Interpolate with a = o at t
	/// = 0.
	/// </summary>
	public void CopyFrom(BlobConfig o) {
		this.radius = o.radius;
		this.animationSpeed = o.animationSpeed;
		this.animationPhaseOffset = o.animationPhaseOffset;
		this.noiseDetail = o.noiseDetail;
		this.noiseAmount = o.noiseAmount;
		this.removeNoiseAtSingularity = o.removeNoiseAtSingularity;
		this.flatten = o.flatten;
		this.yOffset = o.yOffset;

		this.eyeRadiusOffset = o.eyeRadiusOffset;
		this.eyeSocketSize = o.eyeSocketSize;
		this.eyeIndentation = o.eyeIndentation;
		this.eyeTrackTargetWeight = o.eyeTrackTargetWeight;
		this.eyeJitterFrequency = o.eyeJitterFrequency;
		this.eyeJitterWeight = o.eyeJitterWeight;

		this.portalScale = o.portalScale;
		this.portalYOffset = o.portalYOffset;

		this.attractionSlope = o.attractionSlope;
		this.attractionDistance = o.attractionDistance;

		this.spikeAmount = o.spikeAmount;
		this.spikeArea = o.spikeArea;
		this.spikeAnimationSpeed = o.spikeAnimationSpeed;

		this.tentacleTapering = o.tentacleTapering;
		this.tentacleWobble = o.tentacleWobble;
		this.tentacleWobbleSpeed = o.tentacleWobbleSpeed;
		this.tentacleAttachGrowth = o.tentacleAttachGrowth;

		this.color = o.color;
	}

	/// <summary>
	/// The relative multipliers scale only radius, noise detail and noise amount; radius 2 with
	/// radiusRel 0.5 writes 1. Portal, tentacle, spike amount and speed, eye radius offset,
	/// tracking and jitter values are not written here.
	/// </summary>
	public void WriteBlobConfigProps(MaterialPropertyBlock props, float animationPhase, bool showNormals, float radiusRel = 1, float noiseDetailRel = 1, float noiseAmountRel = 1) {
		props.SetFloat("_Radius", radius * radiusRel);
		// The offset shifts only the main animation phase, because the spike phase on the next
		// line takes the raw animationPhase.
		props.SetFloat("_AnimationPhase", animationPhase + animationPhaseOffset);
		props.SetFloat("_SpikeAnimationPhase", animationPhase);
		props.SetFloat("_NoiseDetail", noiseDetail * noiseDetailRel);
		props.SetFloat("_NoiseAmount", noiseAmount * noiseAmountRel);
		props.SetFloat("_ShowNormals", showNormals ? 1 : 0);
		props.SetFloat("_RemoveNoiseAtSingularity", removeNoiseAtSingularity);
		props.SetFloat("_AttractionSlope", attractionSlope);
		props.SetFloat("_AttractionDistance", attractionDistance);
		props.SetFloat("_EyeSocketSize", eyeSocketSize);
		props.SetFloat("_EyeIndentation", eyeIndentation);
		// Scaling by 0.999 keeps the written value below 1 even at the slider maximum, so 1
		// becomes 0.999.
		props.SetFloat("_Flatten", flatten * 0.999f);
		props.SetColor("_Color", color);
		// spikeArea is sent under the shader name _StretchArea.
		props.SetFloat("_StretchArea", spikeArea);
		props.SetFloat("_YOffset", yOffset);
	}

	/// <summary>
	/// Writes the same property names as WriteBlobConfigProps but with zero values. A block reused
	/// between the two methods therefore keeps no value left over from the visible state.
	/// </summary>
	public void WritePropertyBlockInvisible(MaterialPropertyBlock props) {
		props.SetFloat("_Radius", 0);
		props.SetFloat("_AnimationPhase", 0);
		props.SetFloat("_SpikeAnimationPhase", 0);
		props.SetFloat("_NoiseDetail", 0);
		props.SetFloat("_NoiseAmount", 0);
		props.SetFloat("_ShowNormals", 0);
		props.SetFloat("_RemoveNoiseAtSingularity", 0);
		props.SetFloat("_AttractionSlope", 0);
		props.SetFloat("_AttractionDistance", 0);
		props.SetFloat("_EyeSocketSize", 0);
		props.SetFloat("_EyeIndentation", 0);
		props.SetFloat("_Flatten", 0);
		// Color is the one value taken from the config rather than zeroed.
		props.SetColor("_Color", color);
		props.SetFloat("_StretchArea", 0);
		props.SetFloat("_YOffset", 0);
	}
}
