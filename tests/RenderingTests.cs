/*
 * Checks the rendering components by building small scenes of plain GameObjects, running Engine
 * frames and reading back what the components wrote: property blocks, transforms, global shader
 * values, camera command buffers and the render log. The blob facts trace how BlobRendering blends
 * configA towards configB by interpolation on each frame and places its eye, portal and tentacles.
 * They also trace how SetConfig and BlobAnimController drive that blend over time. The remaining
 * facts cover the camera-following object field, command-buffer drawing, stencil cameras, render
 * queues, global skew, mesh sharing and path drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class RenderingTests : EngineTest
{
	static void Near(Vector4 expected, Vector4 actual)
	{
		// Vector3 and Color arguments convert to Vector4, so one tolerance check serves positions,
		// directions and colours.
		Assert.True((expected - actual).magnitude < 1e-4f, "expected " + expected + ", got " + actual);
	}

	static MaterialPropertyBlock Block(Renderer r)
	{
		var block = new MaterialPropertyBlock();
		// Copies the renderer's current block into a new one, so the values a component set can be
		// read back.
		r.GetPropertyBlock(block);
		return block;
	}

	static MeshRenderer Part(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		return go.AddComponent<MeshRenderer>();
	}

	static BlobConfig Config(float radius, Color color)
	{
		var c = new GameObject("config").AddComponent<BlobConfig>();
		c.radius = radius;
		c.color = color;
		return c;
	}

	// The blob's own object carries its mesh and renderer; Start runs on the first frame.
	static BlobRendering Blob(BlobConfig a, BlobConfig b, float interpolation)
	{
		var blob = Part("blob").gameObject.AddComponent<BlobRendering>();
		blob.blobObject = blob.gameObject;
		blob.configA = a;
		blob.configB = b;
		blob.interpolation = interpolation;
		return blob;
	}

	static Camera MainCamera(Vector3 position, float pitch)
	{
		// The MainCamera tag lets Camera.main find this camera.
		var go = new GameObject("camera") { tag = "MainCamera" };
		// Pitch turns about x: 90 looks straight down, 45 looks down and forward.
		go.transform.SetPositionAndRotation(position, Quaternion.Euler(pitch, 0, 0));
		return go.AddComponent<Camera>();
	}

	[Fact]
	public void BlobWritesBlendedConfigAndTentacleEachFrame()
	{
		var b = Config(3f, Color.blue);
		b.tentacleAttachGrowth = 0.6f;
		var blob = Blob(Config(1f, Color.red), b, 0.25f);
		var tentacle = Part("tentacle");
		blob.tentacleObjects[0] = tentacle.gameObject;
		blob.SetTentacle(0, new Vector3(1, 2, 3), new Vector3(4, 2, 7), 0.5f);

		Engine.RunFrame();

		var props = Block(blob.GetComponent<MeshRenderer>());
		// Radius lerps from 1 to 3 at 0.25, giving 1 + 2 * 0.25 = 1.5; the colour gives 0.75 red
		// and 0.25 blue in the same way.
		Assert.Equal(1.5f, props.GetFloat("_Radius"), 5);
		Near(new Color(0.75f, 0f, 0.25f, 1f), props.GetColor("_Color"));
		// xyz is the tentacle's unit direction: (4,2,7) - (1,2,3) = (3,0,4), length 5, which gives
		// (0.6, 0, 0.8).
		Near(new Vector4(0.6f, 0f, 0.8f, 0.3f), props.GetVector("_TentacleDir0"));
		Assert.Equal(Vector4.zero, props.GetVector("_TentacleDir1"));
		var tentacleProps = Block(tentacle);
		// The tentacle object gets the full length 5 and the radius passed to SetTentacle, sits at
		// the start point and points its up axis along the direction.
		Assert.Equal(5f, tentacleProps.GetFloat("_TentacleLength"), 5);
		Assert.Equal(0.5f, tentacleProps.GetFloat("_Radius"));
		Near(new Vector3(1, 2, 3), tentacle.transform.position);
		Near(new Vector3(0.6f, 0f, 0.8f), tentacle.transform.rotation * Vector3.up);
	}

	[Fact]
	public void BlobPlacesEyePortalAndStretchAndCollapsesZeroLengthTentacle()
	{
		var a = Config(2f, Color.white);
		a.yOffset = 1f;
		a.eyeRadiusOffset = 0.5f;
		a.portalScale = 0.5f;
		a.portalYOffset = 0.25f;
		a.spikeAmount = 7f;
		// Without configB, configA is copied and the interpolation is ignored.
		var blob = Blob(a, null, 0.9f);
		blob.transform.position = new Vector3(10, 0, 0);
		blob.eyeFixedDirection = Vector3.forward;
		blob.eyeObject = new GameObject("eye");
		blob.portalObject = new GameObject("portal");
		blob.eyeObject.SetActive(false);
		blob.portalObject.SetActive(false);
		blob.stretchTarget = new GameObject("stretch").transform;
		blob.stretchTarget.position = new Vector3(3, 4, 5);
		var tentacle = Part("tentacle");
		blob.tentacleObjects[2] = tentacle.gameObject;
		blob.SetTentacle(2, Vector3.one, Vector3.one, 0.3f);

		Engine.RunFrame();

		Assert.True(blob.eyeObject.activeSelf && blob.portalObject.activeSelf);
		// The centre is the position plus yOffset, (10,1,0); the eye sits at centre +
		// eyeFixedDirection * (radius 2 + eyeRadiusOffset 0.5) and faces that direction.
		Near(new Vector3(10, 1, 2.5f), blob.eyeObject.transform.position);
		Near(Vector3.forward, blob.eyeObject.transform.rotation * Vector3.forward);
		// The portal sits at the centre raised by portalYOffset and takes portalScale as its
		// uniform local scale.
		Near(new Vector3(10, 1.25f, 0), blob.portalObject.transform.position);
		Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), blob.portalObject.transform.localScale);
		var props = Block(blob.GetComponent<MeshRenderer>());
		Assert.Equal(2f, props.GetFloat("_Radius"));
		Near(new Vector4(0, 0, 1, 0), props.GetVector("_EyeDir"));
		Assert.Equal(new Vector4(3, 4, 5, 7), props.GetVector("_StretchPos"));
		// With start equal to end there is no direction: the shader slot stays zero, and the
		// tentacle is parked at the blob's centre (10,1,0) instead of its given start, with zero
		// length and radius.
		Assert.Equal(Vector4.zero, props.GetVector("_TentacleDir2"));
		Near(new Vector3(10, 1, 0), tentacle.transform.position);
		Assert.Equal(0f, Block(tentacle).GetFloat("_TentacleLength"));
		Assert.Equal(0f, Block(tentacle).GetFloat("_Radius"));

		// Flattened, the eye sits on top of the surface: center + (radius + offset) * up.
		a.flatten = 1f;
		// The config is read again on each frame, so editing it takes effect on the next one.
		Engine.RunFrame();
		Near(new Vector3(10, 3.5f, 0), blob.eyeObject.transform.position);
	}

	[Fact]
	public void SetConfigBlendsOverItsDurationFromTheNearerEnd()
	{
		var a = Config(1f, Color.white);
		var b = Config(3f, Color.white);
		var c = Config(5f, Color.white);
		var blob = Blob(a, null, 0f);
		Func<float> radius = () => Block(blob.GetComponent<MeshRenderer>()).GetFloat("_Radius");

		blob.SetConfig(null, 1f);
		// Interpolation starts at 0, below halfway, so b goes into configB and the blend climbs
		// over the 1 s duration.
		blob.SetConfig(b, 1f);
		Engine.RunFrame(0.25f);
		Assert.Same(b, blob.configB);
		Assert.Equal(0.25f, blob.interpolation, 5);
		Assert.Equal(1.5f, radius(), 5);
		Engine.RunFrame(0.5f);
		Engine.RunFrame(0.5f);
		// The two half-second frames overshoot the duration, and interpolation clamps at 1.
		Assert.Equal(1f, blob.interpolation);
		Assert.Equal(3f, radius(), 5);

		// From halfway on, the new config replaces configA and the blend runs back to 0.
		blob.SetConfig(c, 0.5f);
		Assert.Same(c, blob.configA);
		Engine.RunFrame(0.125f);
		// Counting down from 1 over 0.5 s, 0.125 s gives 0.75, and the radius lerps from c's 5
		// toward b's 3: 5 - 2 * 0.75 = 3.5.
		Assert.Equal(0.75f, blob.interpolation, 5);
		Assert.Equal(3.5f, radius(), 5);
		Engine.RunFrame(1f);
		Assert.Equal(0f, blob.interpolation);
		Assert.Equal(5f, radius(), 5);

		blob.SetConfig(a, 0f);
		// With zero duration, one frame completes the switch, leaving a in configA and its radius
		// 1.
		Engine.RunFrame();
		Assert.Same(a, blob.configA);
		Assert.Equal(1f, radius(), 5);
	}

	[Fact]
	public void AnimControllerLoopsKeyFramesThroughTheirCurvesCarryingOvershoot()
	{
		var k0 = Config(1f, Color.white);
		var k1 = Config(3f, Color.white);
		// The controller replaces this starting config and interpolation on its first frame; the
		// starting position is the base that key-frame offsets are added to.
		var blob = Blob(k1, null, 0.7f);
		blob.transform.position = new Vector3(0, 10, 0);
		var anim = new GameObject("anim").AddComponent<BlobAnimController>();
		anim.blob = blob;
		anim.keyFrames.Add(new BlobAnimController.KeyFrame { config = k0, offset = Vector3.zero });
		anim.keyFrames.Add(new BlobAnimController.KeyFrame { config = k1, offset = new Vector3(4, 0, 0) });
		anim.keyFrameInterpolationDuration.AddRange(new[] { 1f, 2f });
		anim.keyFrameCurves.Add(AnimationCurve.EaseInOut(0, 0, 1, 1));
		anim.keyFrameCurves.Add(AnimationCurve.Linear(0, 0, 2, 1));

		Engine.RunFrame(0.25f);
		Assert.Same(k0, blob.configA);
		Assert.Same(k1, blob.configB);
		// Segment 0 runs 1 s from k0 to k1, and EaseInOut at 0.25 gives 3t^2 - 2t^3 = 0.15625; the
		// x offset is 4 * 0.15625 = 0.625.
		Assert.Equal(0.15625f, blob.interpolation, 4);
		Near(new Vector3(0.625f, 10, 0), blob.transform.position);
		Engine.RunFrame(0.75f);
		Assert.Equal(1f, blob.interpolation, 4);
		Near(new Vector3(4, 10, 0), blob.transform.position);

		// 1.5 s is 0.5 s into the 2 s second segment, which blends back towards key frame 0.
		Engine.RunFrame(0.5f);
		Assert.Same(k1, blob.configA);
		Assert.Same(k0, blob.configB);
		// Each curve is sampled at the segment's fraction rather than its seconds: Linear(0,0,2,1)
		// at 0.25 gives 0.125, and x runs back from 4 by 4 * 0.125 to 3.5.
		Assert.Equal(0.125f, blob.interpolation, 4);
		Near(new Vector3(3.5f, 10, 0), blob.transform.position);
		// The loop lasts 1 + 2 = 3 s, so 3.5 s wraps to 0.5 s into segment 0, where EaseInOut(0.5)
		// = 0.5 and x = 2.
		Engine.RunFrame(2f);
		Assert.Same(k0, blob.configA);
		Assert.Same(k1, blob.configB);
		Assert.Equal(0.5f, blob.interpolation, 4);
		Near(new Vector3(2, 10, 0), blob.transform.position);
	}

	static TransversiumRendering Field(params Vector3[] positions)
	{
		var parent = new GameObject("objects").transform;
		foreach (var p in positions)
		{
			var child = new GameObject("object").transform;
			child.SetParent(parent);
			child.position = p;
		}
		var field = new GameObject("transversium").AddComponent<TransversiumRendering>();
		field.objectParent = parent;
		// With both random amounts zero, the expected positions below can be exact.
		field.randomizeScale = 0f;
		field.randomYOffset = 0f;
		return field;
	}

	[Fact]
	public void TransversiumWrapsChildBackAfterABoundsSizeMove()
	{
		var cam = MainCamera(new Vector3(0, 10, 0), 90f);
		var field = Field(new Vector3(1, 0, 1), new Vector3(5, 0, 3), new Vector3(3, 0, 2));
		field.cameraMovementScaleX = field.cameraMovementScaleZ = 1f;
		var child = field.objectParent.GetChild(2);

		Engine.RunFrame();
		// Looking straight down from (0,10,0), the camera sees the origin, so nothing moves yet.
		Near(new Vector3(3, 0, 2), child.position);
		cam.transform.position = new Vector3(1.5f, 10, 0.5f);
		Engine.RunFrame();
		// The camera's ground point moved by (1.5, 0.5), and the child moves by the same amount,
		// from (3,2) to (4.5,2.5).
		Near(new Vector3(4.5f, 0, 2.5f), child.position);
		cam.transform.position = new Vector3(4, 10, 2);
		Engine.RunFrame();
		// Moving on to (4,2) would put the child at (7,0,4), past the children's extent of x 1..5
		// and z 1..3, so it wraps back by the extent's sizes 4 and 2 to (3,0,2).
		Near(new Vector3(3, 0, 2), child.position);
	}

	[Fact]
	public void TransversiumScalesInvertsWrapsBelowAndTurnsWithTime()
	{
		// Pitched 45 degrees from (2, 10, -8), the camera looks at the ground point (2, 0, 2).
		MainCamera(new Vector3(2, 10, -8), 45f);
		var field = Field(Vector3.zero, new Vector3(8, 0, 4), new Vector3(0.5f, 0, 1));
		field.invertMovement = true;
		field.cameraMovementScaleX = 0.5f;
		field.cameraMovementScaleZ = 0.25f;
		field.rotationSpeed = 0.25f;
		field.rotationSpeedFromPositionX = field.rotationSpeedFromPositionZ = 0f;
		var child = field.objectParent.GetChild(2);

		Engine.RunFrame(1f);
		// Inverted and scaled, the ground point (2,2) shifts the child by (-1, -0.5) to (-0.5, 0,
		// 0.5); x falls below the 0..8 extent and wraps by 8 to 7.5.
		Near(new Vector3(7.5f, 0, 0.5f), child.position);
		// Phase 0.25 of the oscillator: whole sine cycles 3, 4, 5 plus their offsets.
		var up = new Vector3(-Mathf.Cos(0.69f), Mathf.Sin(1.92f), Mathf.Cos(4.62f)).normalized;
		Near(up, child.localRotation * Vector3.up);
		Engine.RunFrame(1f);
		Assert.True((child.localRotation * Vector3.up - up).magnitude > 0.1f);
		// At 5 s the turn is one full 4 s period, 1 / rotationSpeed, past the 1 s mark, so the up
		// axis repeats.
		for (int i = 0; i < 3; i++) Engine.RunFrame(1f);
		Near(up, child.localRotation * Vector3.up);
	}

	[Fact]
	public void CmdBufConfigDrawsEachRegisteredRendererPerListedEvent()
	{
		var cam = MainCamera(Vector3.zero, 0f);
		var replacement = new Material(Shader.Find("Outline"));
		var config = new GameObject("cmdbuf").AddComponent<CmdBufConfig>();
		config.replacementMaterial = replacement;
		config.renderPassCameraEvents.AddRange(new[] { CameraEvent.AfterForwardAlpha, CameraEvent.BeforeForwardOpaque });
		config.renderPassShaderPasses.AddRange(new[] { 2, 0 });
		var renderers = new List<Renderer>();
		for (int i = 0; i < 2; i++)
		{
			var go = new GameObject("drawn" + i);
			go.SetActive(false);
			renderers.Add(go.AddComponent<MeshRenderer>());
			// The object is still inactive while config is assigned, so enabling it already finds
			// the config set.
			go.AddComponent<AddToCmdBuf>().config = config;
			go.SetActive(true);
		}
		// Adding the same component again does not duplicate it: each buffer below draws exactly
		// the two renderers.
		config.Add(renderers[0].GetComponent<AddToCmdBuf>());

		Engine.RunFrame();
		Engine.RunFrame();

		// The registered renderers are switched off and drawn only through the command buffers.
		Assert.All(renderers, r => Assert.False(r.enabled));
		Assert.Equal(2, cam.commandBufferCount);
		for (int i = 0; i < 2; i++)
		{
			// There is one buffer per listed event; each draws every renderer in registration
			// order, using the replacement material and the shader pass at the same list index.
			var commands = cam.GetCommandBuffers(config.renderPassCameraEvents[i]).Single().commands;
			Assert.Equal(renderers, commands.Select(c => c.renderer));
			Assert.All(commands, c => Assert.Same(replacement, c.material));
			Assert.All(commands, c => Assert.Equal(config.renderPassShaderPasses[i], c.shaderPass));
		}
		// Execution follows the camera's render order rather than the list order, so
		// BeforeForwardOpaque runs before AfterForwardAlpha.
		Assert.Equal(new CameraEvent?[] { CameraEvent.BeforeForwardOpaque, CameraEvent.AfterForwardAlpha },
			RenderLog.executed.Where(e => e.camera == cam).Select(e => e.cameraEvent));
		config.enabled = false;
		Assert.Equal(0, cam.commandBufferCount);
	}

	public class RenderProbe : MonoBehaviour
	{
		public static List<string> seen = new List<string>();

		void OnPreRender()
		{
			// Records the camera's name with the stencil globals as they stand just before that
			// camera renders.
			seen.Add(name + " " + Shader.GetGlobalFloat("_StencilLayer") + " " + Shader.GetGlobalFloat("_CompareFunction"));
		}
	}

	[Fact]
	public void StencilCamerasSetStencilWhileRenderingAndMainClearsDepth()
	{
		RenderProbe.seen.Clear();
		var main = MainCamera(Vector3.zero, 0f);
		var mainStencil = main.gameObject.AddComponent<StencilCamera>();
		main.gameObject.AddComponent<RenderProbe>();
		var other = new GameObject("other").AddComponent<Camera>();
		var otherStencil = other.gameObject.AddComponent<StencilCamera>();
		other.gameObject.AddComponent<RenderProbe>();
		Camera.onPreRender += c => RenderProbe.seen.Add("before " + Shader.GetGlobalFloat("_CompareFunction"));

		Engine.RunFrame();

		// other renders first, at depth -1. The global callback runs ahead of each camera's own
		// OnPreRender, so it sees the leftover value: 0 at the start, then 8, the value the frame
		// ends with. The probes, added after each StencilCamera, already see that camera's values.
		Assert.Equal(new[] { "before 0", "other 1 3", "before 8", "camera 1 6" }, RenderProbe.seen);
		Assert.Equal(8f, Shader.GetGlobalFloat("_CompareFunction"));
		Assert.Equal(0f, Shader.GetGlobalFloat("_StencilOperation"));
		// The main camera clears nothing itself; its depth is cleared by one quad covering
		// viewport coordinates 0..1, drawn with the ClearDepthBuffer shader.
		Assert.Equal(CameraClearFlags.Nothing, main.clearFlags);
		Assert.Equal(-1f, other.depth);
		var quad = Assert.Single(RenderLog.glBatches);
		Assert.Equal(GL.QUADS, quad.mode);
		Assert.Equal("Utility/ClearDepthBuffer", quad.material.shader.name);
		Assert.Equal(new[] { new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0), Vector3.zero }, quad.vertices);

		mainStencil.isEnabled = otherStencil.isEnabled = false;
		Shader.SetGlobalFloat("_CompareFunction", 3f);
		Engine.RunFrame();
		Assert.Empty(RenderLog.glBatches);
		// Disabled stencil cameras draw no quad and leave the global values as they were.
		Assert.Equal(3f, Shader.GetGlobalFloat("_CompareFunction"));
	}

	[Fact]
	public void SetRenderQueueChangesOnlyTheConfiguredMaterialInstances()
	{
		var shared = new Material(Shader.Find("Standard"));
		Func<string, Transform, int, MeshRenderer> make = (name, parent, slots) =>
		{
			var r = new GameObject(name).AddComponent<MeshRenderer>();
			r.transform.SetParent(parent);
			r.sharedMaterials = Enumerable.Repeat(shared, slots).ToArray();
			return r;
		};
		var single = make("single", null, 2);
		single.gameObject.AddComponent<SetRenderQueue>().renderQueue = 3000;
		var root = make("root", null, 1);
		var child = make("child", root.transform, 1);
		var recursive = root.gameObject.AddComponent<SetRenderQueue>();
		recursive.recursive = true;
		recursive.renderQueue = 2500;
		var picked = make("picked", null, 3);
		var setter = make("setter", null, 1);
		var specified = setter.gameObject.AddComponent<SetRenderQueue>();
		specified.onlySpecifiedMaterials = specified.recursive = true;
		specified.specifiedRenderer = picked;
		specified.specifiedMaterialIndices = new[] { 2 };
		specified.renderQueue = 4000;

		Engine.RunFrame();

		// A non-recursive component changes every material slot on its own renderer.
		Assert.Equal(new[] { 3000, 3000 }, single.sharedMaterials.Select(m => m.renderQueue));
		Assert.Equal(2500, child.sharedMaterial.renderQueue);
		Assert.Equal(2500, root.sharedMaterial.renderQueue);
		// Only slot 2 of the specified renderer changes, and the setter's own material keeps 2000.
		Assert.Equal(new[] { 2000, 2000, 4000 }, picked.sharedMaterials.Select(m => m.renderQueue));
		Assert.Equal(2000, setter.sharedMaterial.renderQueue);
		// The shared material is untouched, so each changed slot got its own material instance.
		Assert.Equal(2000, shared.renderQueue);
	}

	[Fact]
	public void VertexOffsetConfigWritesGlobalSkewOnEnableAndOnFlagChange()
	{
		// The class is internal to the game's assembly.
		var type = typeof(BlobRendering).Assembly.GetType("VertexOffsetConfig");
		var flag = type.GetField("skewEnabled");
		Shader.SetGlobalFloat("_GlobalSkew", 5f);
		var config = new GameObject("skew").AddComponent(type);
		// Enabling the component writes the flag's value at once, and false gives 0.
		Assert.Equal(0f, Shader.GetGlobalFloat("_GlobalSkew"));
		Shader.SetGlobalFloat("_GlobalSkew", 0.5f);
		Engine.RunFrame();
		// An unchanged flag writes nothing, so the value set from outside survives the frame.
		Assert.Equal(0.5f, Shader.GetGlobalFloat("_GlobalSkew"));
		flag.SetValue(config, true);
		Engine.RunFrame();
		Assert.Equal(1f, Shader.GetGlobalFloat("_GlobalSkew"));
		flag.SetValue(config, false);
		Engine.RunFrame();
		Assert.Equal(0f, Shader.GetGlobalFloat("_GlobalSkew"));
	}

	[Fact]
	public void CopyMeshFromObjectSharesTheSourcesMeshInstance()
	{
		var mesh = new Mesh();
		var source = new GameObject("source").AddComponent<MeshFilter>();
		source.sharedMesh = mesh;
		var target = new GameObject("target").AddComponent<MeshFilter>();
		target.gameObject.AddComponent<CopyMeshFromObject>().copyFrom = source;

		Engine.RunFrame();

		// Reading source.mesh makes a copy of the shared mesh and assigns it to the source filter,
		// and the target then shares that copy.
		Assert.NotSame(mesh, target.sharedMesh);
		Assert.Same(source.sharedMesh, target.sharedMesh);
		Assert.Same(target.sharedMesh, source.mesh);
	}

	[Fact]
	public void DebugDrawPathDrawsItsLatestPointsEachFrame()
	{
		var path = new GameObject("mover").AddComponent<DebugDrawPath>();
		path.pathCount = 3;
		path.color = Color.red;
		for (int i = 0; i < 4; i++)
		{
			path.transform.position = new Vector3(i, 0, 0);
			// Each step adds a point, and only the latest pathCount of 3 are kept, so x = 1, 2 and
			// 3 remain.
			Engine.RunFrame(0.1f);
		}
		// Shorter than stepDuration after the last point: no new point, the trail is redrawn.
		path.transform.position = new Vector3(9, 0, 0);
		Engine.RunFrame(0.02f);

		var lines = Debug.DrawnLines.Where(l => l.frame == Time.frameCount).ToList();
		// The 3 kept points give 2 segments, 1 to 2 and 2 to 3; the position 9, reached after only
		// 0.02 s, is not among them.
		Assert.Equal(new[] { 1f, 2f }, lines.Select(l => l.start.x));
		Assert.Equal(new[] { 2f, 3f }, lines.Select(l => l.end.x));
		Assert.All(lines, l => Assert.Equal(Color.red, l.color));
	}
}
