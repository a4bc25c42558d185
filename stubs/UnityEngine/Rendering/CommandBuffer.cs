// Stand-in for the Unity engine: CommandBuffer, ScriptableRenderContext, RenderPipelineManager, and RenderLog (what was drawn, kept to be read back).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering {
	public enum RenderCommandType {
		DrawMesh,
		DrawRenderer,
		SetViewProjectionMatrices,
		SetGlobalFloat,
		SetGlobalVector
	}

	// One recorded command (stand-in only); which fields matter depends on type.
	public sealed class RenderCommand {
		public RenderCommandType type { get; internal set; }
		public Mesh mesh { get; internal set; }
		public Renderer renderer { get; internal set; }
		public Material material { get; internal set; }
		public Matrix4x4 matrix { get; internal set; }
		public int submeshIndex { get; internal set; }
		public int shaderPass { get; internal set; }
		public MaterialPropertyBlock properties { get; internal set; }
		public Matrix4x4 view { get; internal set; }
		public Matrix4x4 projection { get; internal set; }
		public int nameID { get; internal set; }
		public float floatValue { get; internal set; }
		public Vector4 vectorValue { get; internal set; }
	}

	public class CommandBuffer : IDisposable {
		private readonly List<RenderCommand> m_Commands = new List<RenderCommand>();

		public CommandBuffer() {
			name = "";
		}

		public string name { get; set; }

		// Stand-in only: the commands recorded so far, oldest first.
		public IReadOnlyList<RenderCommand> commands { get { return m_Commands; } }

		public void Clear() { m_Commands.Clear(); }
		public void Release() { m_Commands.Clear(); }
		public void Dispose() { Release(); }

		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) {
			if (mesh == null) throw new ArgumentNullException(nameof(mesh));
			if (submeshIndex < 0 || submeshIndex >= mesh.subMeshCount) {
				submeshIndex = Math.Clamp(submeshIndex, 0, mesh.subMeshCount - 1);
				Debug.LogWarning("DrawMesh submesh index out of bounds");
			}
			if (material == null) throw new ArgumentNullException(nameof(material));
			m_Commands.Add(new RenderCommand {
				type = RenderCommandType.DrawMesh, mesh = mesh, matrix = matrix, material = material,
				submeshIndex = submeshIndex, shaderPass = shaderPass, properties = properties?.Copy()
			});
		}

		public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) {
			if (renderer == null) throw new ArgumentNullException(nameof(renderer));
			if (submeshIndex < 0) {
				submeshIndex = 0;
				Debug.LogWarning("DrawRenderer submesh index out of bounds");
			}
			m_Commands.Add(new RenderCommand {
				type = RenderCommandType.DrawRenderer, renderer = renderer, material = material,
				submeshIndex = submeshIndex, shaderPass = shaderPass
			});
		}

		public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) {
			m_Commands.Add(new RenderCommand { type = RenderCommandType.SetViewProjectionMatrices, view = view, projection = proj });
		}

		internal RenderCommand[] Snapshot() { return m_Commands.ToArray(); }
	}

	// A command buffer as it was when executed (stand-in only).
	public sealed class ExecutedCommandBuffer {
		public CommandBuffer buffer { get; internal set; }
		public string name { get; internal set; }
		public IReadOnlyList<RenderCommand> commands { get; internal set; }
		// The camera and event it ran at; null for a render context's buffers.
		public Camera camera { get; internal set; }
		public CameraEvent? cameraEvent { get; internal set; }
		public int frame { get; internal set; }
	}

	// GL immediate-mode vertices between one Begin and End (stand-in only).
	public sealed class GLBatch {
		public int mode { get; internal set; }
		public Material material { get; internal set; }
		public int pass { get; internal set; }
		public Matrix4x4 modelView { get; internal set; }
		public Matrix4x4 projection { get; internal set; }
		public IReadOnlyList<Vector3> vertices { get; internal set; }
		public IReadOnlyList<Color> colors { get; internal set; }
		public IReadOnlyList<Vector3> texCoords { get; internal set; }
		public int frame { get; internal set; }
	}

	// Stand-in only: what the last frame's rendering did. Cleared when a frame's cameras start
	// rendering, so after Engine.RunFrame it holds that frame's cameras, executed command buffers
	// and GL batches (plus anything drawn since).
	public static class RenderLog {
		private static readonly List<Camera> s_Cameras = new List<Camera>();
		private static readonly List<ExecutedCommandBuffer> s_Executed = new List<ExecutedCommandBuffer>();
		private static readonly List<GLBatch> s_GL = new List<GLBatch>();

		public static IReadOnlyList<ExecutedCommandBuffer> executed { get { return s_Executed; } }
		public static IReadOnlyList<GLBatch> glBatches { get { return s_GL; } }
		public static int totalExecuted { get; private set; }

		internal static void BeginFrame() {
			s_Cameras.Clear();
			s_Executed.Clear();
			s_GL.Clear();
		}

		internal static void AddCamera(Camera cam) { s_Cameras.Add(cam); }
		internal static void AddGL(GLBatch batch) { s_GL.Add(batch); }

		internal static void Execute(CommandBuffer cb, Camera cam, CameraEvent? evt) {
			Execute(cb, cb.Snapshot(), cam, evt);
		}

		// Runs the commands: global settings take effect, draws are recorded.
		internal static void Execute(CommandBuffer cb, RenderCommand[] commands, Camera cam, CameraEvent? evt) {
			foreach (var c in commands) {
				if (c.type == RenderCommandType.SetGlobalFloat) Shader.SetGlobalFloat(c.nameID, c.floatValue);
				else if (c.type == RenderCommandType.SetGlobalVector) Shader.SetGlobalVector(c.nameID, c.vectorValue);
			}
			s_Executed.Add(new ExecutedCommandBuffer {
				buffer = cb, name = cb.name, commands = commands, camera = cam, cameraEvent = evt, frame = Time.frameCount
			});
			totalExecuted++;
		}

		internal static void ResetState() {
			BeginFrame();
			totalExecuted = 0;
		}
	}

	public struct ScriptableRenderContext {
		internal sealed class State {
			internal readonly List<KeyValuePair<CommandBuffer, RenderCommand[]>> pending = new List<KeyValuePair<CommandBuffer, RenderCommand[]>>();
			internal bool valid = true;
		}

		private readonly State m_State;

		internal ScriptableRenderContext(State state) { m_State = state; }

		private State Valid() {
			if (m_State == null || !m_State.valid) throw new InvalidOperationException("The ScriptableRenderContext is not valid.");
			return m_State;
		}

		// Copies the buffer's commands now; they run on Submit.
		public void ExecuteCommandBuffer(CommandBuffer commandBuffer) {
			if (commandBuffer == null) throw new ArgumentNullException(nameof(commandBuffer));
			Valid().pending.Add(new KeyValuePair<CommandBuffer, RenderCommand[]>(commandBuffer, commandBuffer.Snapshot()));
		}

		public void Submit() {
			var s = Valid();
			foreach (var p in s.pending) RenderLog.Execute(p.Key, p.Value, null, null);
			s.pending.Clear();
		}
	}

	public static class RenderPipelineManager {
		public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;

		// Called by Engine.RunFrame after OnGUI, with the cameras rendered this frame.
		internal static void EndFrame() {
			var state = new ScriptableRenderContext.State();
			var ctx = new ScriptableRenderContext(state);
			var cams = Camera.renderedThisFrame;
			// A handler that throws is logged and the rest still run, as Unity logs it and goes on.
			foreach (var handler in endFrameRendering?.GetInvocationList() ?? new Delegate[0]) {
				try {
					((Action<ScriptableRenderContext, Camera[]>)handler)(ctx, cams);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			state.valid = false;
		}

		internal static void ResetState() {
			endFrameRendering = null;
		}
	}
}
