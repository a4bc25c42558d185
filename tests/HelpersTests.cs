/*
 * Checks the game's helper code against exact expected values, inside the Engine that EngineTest
 * resets around each fact. Each fact builds plain objects or components, calls a helper directly
 * and compares its result, so the expected numbers serve as traced examples of each helper's
 * rounding, clamping and capacity rules. The debug fact also registers a scene-building callback,
 * loads that scene additively and reads back what the Engine recorded: log entries, drawn lines
 * and GUI draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HelpersTests : EngineTest
{
	// Records what each of its handlers receives.
	public class Listener : MonoBehaviour
	{
		/// <summary>
		/// Appended to in call order, so a test can check both what each listener received and how
		/// often.
		/// </summary>
		public List<string> got = new List<string>();
		public void Handle(UnityEngine.Object source, UnityEngine.Object evtId) { got.Add(source.name + ">" + evtId.name); }
	}

	[Fact]
	public void MathsAndGeometryHelpersGiveTheirDocumentedResults()
	{
		// A cubic Bezier at t = 0.5 weighs the four points 1:3:3:1 over 8, so x = (0 + 0 + 24 + 8)
		// / 8 = 4 and y = (0 + 24 + 24 + 0) / 8 = 6.
		Assert.Equal(new Vector3(4f, 6f, 0f), Mathfx.Bezierp(Vector3.zero, new Vector3(0f, 8f, 0f), new Vector3(8f, 8f, 0f), new Vector3(8f, 0f, 0f), 0.5f));
		Assert.Equal(5f, Mathfx.Hermite(0f, 10f, 0.5f));
		// From 350 to 10 is a 20 degree step across 360, so halfway is 350 + 10 = 360, and the
		// result is not wrapped back to 0.
		Assert.Equal(360f, Mathfx.Clerp(350f, 10f, 0.5f));
		// The projection of (6,3,0) onto the line falls beyond the segment's end, so the strict
		// version clamps it to the end point (4,0,0).
		Assert.Equal(new Vector3(4f, 0f, 0f), Mathfx.NearestPointStrict(Vector3.zero, new Vector3(4f, 0f, 0f), new Vector3(6f, 3f, 0f)));
		// Flat distance drops y: dx 3 and dz 4 give 5, despite the 12-unit height gap.
		Assert.Equal(5f, new Vector3(1f, 5f, 2f).DistanceFlat(new Vector3(4f, -7f, 6f)));
		// The result is this vector minus the argument with y zeroed and no normalising: (1 - 4,
		// 0, 2 - 6).
		Assert.Equal(new Vector3(-3f, 0f, -4f), new Vector3(1f, 5f, 2f).DirectionFlat(new Vector3(4f, 9f, 6f)));

		var footprint = new GridObjectFootprint();
		footprint.Reset(0.2f, 0f, 2.9f, 1.4f, false);
		// Sizes round to whole units about the unchanged centre: 2.7 becomes 3 about 1.55, giving
		// 0.05..3.05, and 1.4 becomes 1 about 0.7, giving 0.2..1.2.
		footprint.SnapScale();
		Assert.Equal(0.05f, footprint.min0, 5);
		Assert.Equal(3.05f, footprint.max0, 5);
		Assert.Equal(0.2f, footprint.min1, 5);
		Assert.Equal(1.2f, footprint.max1, 5);
		Vector3 offset = footprint.GetGridOffsetXZ();
		Assert.Equal(0.05f, offset.x, 5);
		Assert.Equal(0.2f, offset.z, 5);
		Assert.True(footprint.IntersectsWith(footprint.max0, footprint.max1, 5f, 5f));

		var analyzer = new DistanceAnalyzer();
		var far = new GameObject("Far").transform;
		var edge = new GameObject("Edge").transform;
		var near = new GameObject("Near").transform;
		far.position = new Vector3(10f, 0f, 0f);
		edge.position = new Vector3(0f, 0f, 3f);
		near.position = new Vector3(1f, 0f, 0f);
		analyzer.Register(far);
		analyzer.Register(edge);
		analyzer.Register(near);
		// Edge lies exactly at the 3-unit radius and still counts; Far at 10 is outside, so 2 are
		// found, nearest first.
		Assert.Equal(2, analyzer.Analyze2Closest(Vector3.zero, 3f, out Transform closest, out Transform second));
		Assert.Same(near, closest);
		Assert.Same(edge, second);
	}

	[Fact]
	public void UniverseEventKeepsEightHandlersAndDropsDestroyedOnes()
	{
		var evt = new GameObject("Evt").AddComponent<UniverseEvent>();
		evt.evtId = new GameObject("OwnId");
		var given = new GameObject("GivenId");
		var listeners = Enumerable.Range(0, 8).Select(i => new GameObject("L" + i).AddComponent<Listener>()).ToArray();
		// Seven listeners take seven of the eight slots; adding a delegate that is already present
		// takes a slot of its own.
		foreach (var l in listeners.Take(7)) evt.TryAddHandler(l.Handle);
		evt.TryAddHandler(listeners[1].Handle); // a duplicate fills the eighth slot
		evt.TryAddHandler(listeners[7].Handle); // a ninth is not added

		UniverseEvent.Trigger(evt, listeners[0]);
		UniverseEvent.TriggerWithId(evt, given, listeners[1]);
		Assert.Equal(new[] { "L0>OwnId", "L1>GivenId" }, listeners[2].got);
		// Two triggers times L1's two slots give 4 calls.
		Assert.Equal(4, listeners[1].got.Count);
		Assert.Empty(listeners[7].got);

		// A destroyed listener's slot is freed on the next trigger, so L7 fits in.
		UnityEngine.Object.DestroyImmediate(listeners[0].gameObject);
		// This trigger frees L0's slot, leaving seven filled (L1 twice, L2 to L6), so L7 becomes
		// the eighth.
		UniverseEvent.Trigger(evt, evt);
		evt.TryAddHandler(listeners[7].Handle);
		// RemoveHandler clears every slot holding that delegate: L1 ends at 6, its 4 earlier calls
		// plus 2 from the trigger above, and gets nothing afterwards.
		evt.RemoveHandler(listeners[1].Handle);
		evt.TryAddHandler(listeners[2].Handle);
		evt.TryAddHandler(listeners[2].Handle);
		// This removes L2's two new slots and its original one, so L2 stays at 3 while L3 gets a
		// fourth call.
		evt.RemoveAllHandlersOnBehaviour(listeners[2]);
		UniverseEvent.Trigger(evt, evt);
		Assert.Equal(new[] { "Evt>OwnId" }, listeners[7].got);
		Assert.Equal(new[] { 6, 3, 4 }, new[] { listeners[1].got.Count, listeners[2].got.Count, listeners[3].got.Count });
	}

	[Fact]
	public void DebugHelpersReportDrawAndDescribe()
	{
		string logged = null;
		DebugUtils.Timer timer;
		// Disposing the timer sends 'label: elapsed ms' to the given callback.
		using (timer = DebugUtils.GetTimerWithCustomLog("load", m => logged = m)) { }
		Assert.Equal("load: " + timer.elapsedMilliseconds + " ms", logged);
		using (timer = DebugUtils.GetTimerWithLog("boot")) { }
		Assert.Equal("boot: " + timer.elapsedMilliseconds + " ms", Debug.Logged.Last().message);
		Assert.Equal("[null]|[empty]|x", DebugUtils.GetStringNullCheck(null) + "|" + DebugUtils.GetStringNullCheck("") + "|" + DebugUtils.GetStringNullCheck("x"));
		Assert.Equal(Application.persistentDataPath + "/stats.csv", DebugUtils.GetConsoleLogPath("stats.csv"));

		DebugUtils.DrawCross(new Vector3(1f, 2f, 3f), Color.red, 2f);
		Assert.Equal(2, Debug.DrawnLines.Count);
		foreach (var line in Debug.DrawnLines)
		{
			// Each arm of the cross is one unit long, horizontal and centred on the point; the dot
			// check below shows the two arms are perpendicular.
			Assert.Equal(1f, (line.end - line.start).magnitude, 5);
			Assert.Equal(0f, (line.end - line.start).y, 5);
			Assert.Equal(new Vector3(1f, 2f, 3f).ToString(), ((line.start + line.end) * 0.5f).ToString());
			Assert.Equal((Color.red, 2f), (line.color, line.duration));
		}
		Assert.Equal(0f, Vector3.Dot(Debug.DrawnLines[0].end - Debug.DrawnLines[0].start, Debug.DrawnLines[1].end - Debug.DrawnLines[1].start), 5);

		// DebugDump: one row per scene, one per collider under the sphere cast.
		Engine.AddSceneToBuild("Assets/Scenes/Ground.unity", () =>
		{
			var ground = new GameObject("Ground").transform;
			foreach (var (name, pos) in new[] { ("Floor", new Vector3(0f, -2f, 0f)), ("Cellar", new Vector3(0f, -6f, 0f)), ("Aside", new Vector3(9f, -2f, 0f)) })
			{
				var box = new GameObject(name, typeof(BoxCollider)).transform;
				box.SetParent(ground, false);
				box.localPosition = pos;
			}
		});
		SceneManager.LoadScene("Ground", LoadSceneMode.Additive);
		// Hits are reported on the top faces: a unit box centred at y -2 is hit at -1.5, the one
		// at -6 is hit at -5.5, and Aside, 9 units to the side, is missed.
		string dump = DebugPhysics.DebugDump(Vector3.zero);
		Assert.Contains($"   -  1: {"Ground",38}: isLoaded True  isDirty: False physics.IsValid: True  physics.IsEmpty: False\n", dump);
		Assert.Contains("    - (0.00, -1.50, 0.00) 'Ground/Floor'\n", dump);
		Assert.Contains("    - (0.00, -5.50, 0.00) 'Ground/Cellar'\n", dump);
		Assert.Equal(SceneManager.sceneCount + 2, dump.Split('\n').Count(s => s.StartsWith("   - ") || s.StartsWith("    - ")));

		var info = new GameObject("Build").AddComponent<BuildInfo>();
		info.version = "1.2";
		info.compileFlags = "A;B;C;D";
		// A newline followed by 25 spaces, the indent given to continuation lines of the flag
		// list.
		string pad = "\n".PadRight(26);
		Assert.StartsWith("UNIVERSE_BUILD_VERSION : 1.2\n", info.GetBuildInfoString());
		// The four flags wrap onto indented lines as 'A;B' and 'C;D' after the platform define.
		Assert.EndsWith(": UNITY_STANDALONE_WIN" + pad + "A;B" + pad + "C;D\n", info.GetBuildInfoString());
		string sys = BuildInfo.GetSystemInfoString();
		Assert.Contains("\n  deviceName            : " + Environment.MachineName + "\n", sys);
		Assert.Contains("\n  processorCount        : " + Environment.ProcessorCount + "\n", sys);
		Assert.Equal(11, sys.Split('\n').Length);

		Assert.Equal(Color.blue, GuiUtils.GenerateSolidColorTexture(Color.blue).GetPixel(0, 0));
		var bar = new Texture2D(10, 1);
		GuiUtils.DrawProgressBar(new Rect(5f, 5f, 100f, 8f), bar, 0.4f);
		// A fill of 0.4 on a 10-pixel bar colours 4 pixels red at alpha 0.6; the other 6 are still
		// drawn, but in a colour that fails that test.
		Assert.Equal("1111000000", string.Concat(bar.GetPixels().Select(c => c.r == 1f && Mathf.Approximately(c.a, 0.6f) ? "1" : c.a > 0f ? "0" : "?")));
		Assert.Same(bar, GUI.Drawn.Last().texture);
		var canvas = new Texture2D(8, 8);
		GuiUtils.DrawLine(canvas, 0, 0, 4, 2, Color.green);
		// Indices are y * 8 + x: pixels (0,0), (1,0), (2,1), (3,1) and (4,2), one per x step with
		// both ends drawn.
		Assert.Equal(new[] { 0, 1, 10, 11, 20 }, Enumerable.Range(0, 64).Where(i => canvas.GetPixels()[i] == Color.green).ToArray());
	}
}
