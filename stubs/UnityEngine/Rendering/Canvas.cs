// Stand-in for the Unity engine: Canvas and CanvasGroup (UI settings kept, not drawn).
namespace UnityEngine {
	public sealed class Canvas : Behaviour {
		[SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
		[SerializeField] private Camera m_Camera;
		[SerializeField] private float m_PlaneDistance = 100f;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private float m_ScaleFactor = 1f;

		public Canvas() { }

		public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
	}

	public sealed class CanvasGroup : Behaviour {
		[SerializeField] private float m_Alpha = 1f;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;
		[SerializeField] private bool m_IgnoreParentGroups;

		public CanvasGroup() { }

		public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
	}
}
