using System;
using UnityEngine;

// Each test starts and ends with a clean engine stand-in.
public abstract class EngineTest : IDisposable
{
	protected EngineTest() { Engine.Reset(); }

	public void Dispose() { Engine.Reset(); }

	/// <summary>Runs frames until the condition holds; fails after the limit.</summary>
	protected static int RunUntil(Func<bool> condition, int maxFrames = 600)
	{
		for (int frames = 0; frames < maxFrames; frames++)
		{
			if (condition()) return frames;
			Engine.RunFrame();
		}
		throw new TimeoutException("condition not met after " + maxFrames + " frames");
	}

	/// <summary>Sets a component's private serialised fields, as a scene file does.</summary>
	protected static void SetFields(UnityEngine.Object target, string json) { JsonUtility.FromJsonOverwrite(json, target); }

	protected static string Ref(UnityEngine.Object o) { return "{\"instanceID\":" + o.GetInstanceID() + "}"; }
}
