/*
 * Steps a blob through a looping list of keyframes, each holding a config and a position offset.
 * The blob blends from the current keyframe to the next over that keyframe's duration, shaped by
 * its curve. Start sets the two blend ends. Update advances time, wraps the index and writes the
 * blend factor and position.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlobAnimController : UniverseBehaviour {

	public BlobRendering blob;
	public List<KeyFrame> keyFrames;
	public List<float> keyFrameInterpolationDuration;
	public List<AnimationCurve> keyFrameCurves;

	Vector3 originalPos;

	bool isPlaying = true;
	float keyFrameTime = 0;
	int currentKeyFrameIdx = 0;

	void Start() {
		if (blob == null)
			return;

		originalPos = blob.transform.position;
		blob.configA = keyFrames[0].config;
		// With one keyframe, 1 % 1 is 0, so both blend ends are the same config.
		blob.configB = keyFrames[1 % keyFrames.Count].config;
		blob.interpolation = 0;
	}

	void Update() {
		if (blob == null || keyFrames.Count == 0 || !isPlaying)
			return;

		float dt = Time.deltaTime;
		int n = keyFrames.Count;
		int nextKeyFrameIdx = (currentKeyFrameIdx + 1) % n;
		float duration = keyFrameInterpolationDuration[currentKeyFrameIdx];

		keyFrameTime += dt;
		if (keyFrameTime > duration) {
			// Subtracting keeps the overshoot: duration 2 and time 2.1 leaves 0.1 into the next
			// segment. At most one keyframe is passed per frame.
			keyFrameTime -= duration;

			currentKeyFrameIdx = (currentKeyFrameIdx + 1) % n;
			nextKeyFrameIdx = (currentKeyFrameIdx + 1) % n;
			duration = keyFrameInterpolationDuration[currentKeyFrameIdx];

			blob.configA = keyFrames[currentKeyFrameIdx].config;
			blob.configB = keyFrames[nextKeyFrameIdx].config;
		}
		var cur = keyFrames[currentKeyFrameIdx];
		var next = keyFrames[nextKeyFrameIdx];

		float t = keyFrameTime / duration;
		float tt = keyFrameCurves[currentKeyFrameIdx].Evaluate(t);
		// Offsets are relative to the position captured in Start, so the blob moves around where
		// it began.
		var offset = originalPos + Vector3.Lerp(cur.offset, next.offset, tt);

		blob.interpolation = tt;
		blob.transform.position = offset;
	}

	/// <summary>
	/// Returns null when the three lists are non-null and equal in length, otherwise the first
	/// error found.
	/// </summary>
	[EditorValidate]
	string Validate() {
		string errorMessage = null;

		if (keyFrames == null || keyFrameInterpolationDuration == null || keyFrameCurves == null) {
			errorMessage = "keyFrames, keyFrameInterpolationDuration, and keyFrameCurves must all be non-null";
		} else if (keyFrames.Count != keyFrameInterpolationDuration.Count || keyFrames.Count != keyFrameCurves.Count) {
			errorMessage = "keyFrames, keyFrameInterpolationDuration, and keyFrameCurves must have the same number of elements";
		}

		return errorMessage;
	}

	[Button]
	void TogglePause() {
		isPlaying = !isPlaying;
	}

	[System.Serializable]
	public class KeyFrame {
		public BlobConfig config;
		public Vector3 offset;
	}
}
