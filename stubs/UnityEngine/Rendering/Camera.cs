// Stand-in for the Unity engine: Camera (main, command buffers, render messages).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
	public sealed class Camera : Behaviour {
		public delegate void CameraCallback(Camera cam);

		public static CameraCallback onPreCull;
		public static CameraCallback onPreRender;
		public static CameraCallback onPostRender;

		private static readonly List<Camera> s_Rendered = new List<Camera>();

		// The order the built-in pipeline reaches each event in a frame.
		private static readonly CameraEvent[] s_EventOrder = {
			CameraEvent.BeforeDepthTexture, CameraEvent.AfterDepthTexture,
			CameraEvent.BeforeDepthNormalsTexture, CameraEvent.AfterDepthNormalsTexture,
			CameraEvent.BeforeGBuffer, CameraEvent.AfterGBuffer,
			CameraEvent.BeforeReflections, CameraEvent.AfterReflections,
			CameraEvent.BeforeLighting, CameraEvent.AfterLighting,
			CameraEvent.BeforeFinalPass, CameraEvent.AfterFinalPass,
			CameraEvent.BeforeForwardOpaque, CameraEvent.AfterForwardOpaque,
			CameraEvent.BeforeImageEffectsOpaque, CameraEvent.AfterImageEffectsOpaque,
			CameraEvent.BeforeSkybox, CameraEvent.AfterSkybox,
			CameraEvent.BeforeForwardAlpha, CameraEvent.AfterForwardAlpha,
			CameraEvent.BeforeHaloAndLensFlares, CameraEvent.AfterHaloAndLensFlares,
			CameraEvent.BeforeImageEffects, CameraEvent.AfterImageEffects,
			CameraEvent.AfterEverything
		};

		[SerializeField] private float m_Depth;
		[SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
		[NonSerialized] private readonly Dictionary<CameraEvent, List<CommandBuffer>> m_CommandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		public Camera() { }

		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

		// The first enabled camera tagged "MainCamera" on an active object in a loaded scene.
		public static Camera main {
			get {
				foreach (var c in Live()) {
					if (IsRenderable(c) && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		// Set while a camera renders.
		public static Camera current { get; private set; }

		private static List<Camera> Live() {
			return Object.AllLive().OfType<Camera>().ToList();
		}

		private static bool IsRenderable(Camera c) {
			return c != null && c.isActiveAndEnabled && c.gameObject.scene.isLoaded;
		}

		// Command buffers.
		public int commandBufferCount { get { return m_CommandBuffers.Values.Sum(l => l.Count); } }

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) {
			if (buffer == null) throw new ArgumentNullException(nameof(buffer));
			List<CommandBuffer> list;
			if (!m_CommandBuffers.TryGetValue(evt, out list)) m_CommandBuffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}

		public void RemoveAllCommandBuffers() { m_CommandBuffers.Clear(); }

		public CommandBuffer[] GetCommandBuffers(CameraEvent evt) {
			List<CommandBuffer> list;
			return m_CommandBuffers.TryGetValue(evt, out list) ? list.ToArray() : new CommandBuffer[0];
		}

		// Renders every enabled camera of the loaded scenes by depth (ties keep the order objects are listed in):
		// pre-render callbacks and messages, its command buffers executed event by event, then
		// the post-render ones. Called by Engine.RunFrame.
		internal static void RenderCameras() {
			RenderLog.BeginFrame();
			s_Rendered.Clear();
			var cams = Live().Where(IsRenderable).OrderBy(c => c.m_Depth).ToList();
			foreach (var cam in cams) {
				if (!IsRenderable(cam)) continue;
				current = cam;
				try {
					Raise(onPreCull, cam);
					Raise(onPreRender, cam);
					Engine.SendMessage(cam.gameObject, "OnPreRender");
					if (cam != null) {
						foreach (var evt in s_EventOrder) {
							List<CommandBuffer> list;
							if (!cam.m_CommandBuffers.TryGetValue(evt, out list)) continue;
							foreach (var cb in list.ToArray()) RenderLog.Execute(cb, cam, evt);
						}
						s_Rendered.Add(cam);
						RenderLog.AddCamera(cam);
						Engine.SendMessage(cam.gameObject, "OnPostRender");
						Raise(onPostRender, cam);
					}
				} finally {
					current = null;
				}
			}
		}

		// A callback that throws is logged and the rest still run, as in Unity.
		private static void Raise(CameraCallback callback, Camera cam) {
			if (callback == null) return;
			foreach (var d in callback.GetInvocationList()) {
				try {
					((CameraCallback)d)(cam);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		internal static Camera[] renderedThisFrame { get { return s_Rendered.Where(c => c != null).ToArray(); } }

		internal static void ResetState() {
			s_Rendered.Clear();
			onPreCull = null;
			onPreRender = null;
			onPostRender = null;
			current = null;
		}
	}
}
