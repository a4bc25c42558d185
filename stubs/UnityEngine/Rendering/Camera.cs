// Stand-in for the Unity engine: Camera (main, command buffers, render messages, perspective maths) and Ray.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
	public struct Ray {
		private Vector3 m_Origin;
		private Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) {
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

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
		[SerializeField] private Color m_BackGroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		[SerializeField] private int m_CullingMask = -1;
		[SerializeField] private float m_FieldOfView = 60f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_FarClipPlane = 1000f;
		[SerializeField] private bool m_Orthographic;
		[SerializeField] private float m_OrthographicSize = 5f;
		[SerializeField] private Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
		[NonSerialized] private float m_Aspect = -1f;
		[NonSerialized] private readonly Dictionary<CameraEvent, List<CommandBuffer>> m_CommandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		public Camera() { }

		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
		public Color backgroundColor { get { return m_BackGroundColor; } set { m_BackGroundColor = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public Rect rect { get { return m_NormalizedViewPortRect; } set { m_NormalizedViewPortRect = value; } }

		public Rect pixelRect {
			get {
				float w = Screen.width, h = Screen.height;
				var r = m_NormalizedViewPortRect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		// Width over height of the camera's part of the screen, unless set.
		public float aspect {
			get {
				if (m_Aspect > 0f) return m_Aspect;
				var r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		public void ResetAspect() { m_Aspect = -1f; }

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

		public static Camera[] allCameras { get { return Live().Where(IsRenderable).ToArray(); } }
		public static int allCamerasCount { get { return Live().Count(IsRenderable); } }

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

		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) {
			List<CommandBuffer> list;
			if (buffer != null && m_CommandBuffers.TryGetValue(evt, out list)) list.RemoveAll(b => b == buffer);
		}

		public void RemoveCommandBuffers(CameraEvent evt) { m_CommandBuffers.Remove(evt); }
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

		// Maths: camera space looks down -z (OpenGL style, as Unity's matrices); scale is ignored.
		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		public Matrix4x4 projectionMatrix {
			get {
				float n = m_NearClipPlane, f = m_FarClipPlane, a = aspect;
				var p = new Matrix4x4();
				if (m_Orthographic) {
					p.m00 = 1f / (m_OrthographicSize * a);
					p.m11 = 1f / m_OrthographicSize;
					p.m22 = -2f / (f - n);
					p.m23 = -(f + n) / (f - n);
					p.m33 = 1f;
				} else {
					float cot = 1f / (float)Math.Tan(m_FieldOfView * 0.5 * Math.PI / 180.0);
					p.m00 = cot / a;
					p.m11 = cot;
					p.m22 = -(f + n) / (f - n);
					p.m23 = -2f * f * n / (f - n);
					p.m32 = -1f;
				}
				return p;
			}
		}

		// x and y 0..1 across the camera's view, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
			return new Vector3(clip.x / clip.w * 0.5f + 0.5f, clip.y / clip.w * 0.5f + 0.5f, -c.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			return ViewportToScreen(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position) {
			var p = projectionMatrix;
			float cz = -position.z;
			float w = m_Orthographic ? 1f : position.z;
			var ndc = new Vector3(position.x * 2f - 1f, position.y * 2f - 1f, (p.m22 * cz + p.m23) / w);
			Vector3 c = p.inverse.MultiplyPoint(ndc);
			return cameraToWorldMatrix.MultiplyPoint3x4(c);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position) { return ViewportToScreen(position); }

		public Vector3 ScreenToViewportPoint(Vector3 position) {
			var r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		// From the near plane through the point.
		public Ray ViewportPointToRay(Vector3 position) {
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		private Vector3 ViewportToScreen(Vector3 v) {
			var r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}
	}
}
