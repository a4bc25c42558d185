// Stand-in for the Unity engine: Canvas and CanvasGroup (UI settings kept, not drawn).
namespace UnityEngine {
	public sealed class Canvas : Behaviour {
		[SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;

		public Canvas() { }

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
	}

	public sealed class CanvasGroup : Behaviour {
		[SerializeField] private float m_Alpha = 1f;

		public CanvasGroup() { }

		public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
	}
}
