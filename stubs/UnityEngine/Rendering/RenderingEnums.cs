// Stand-in for the Unity engine: the rendering enums (camera events, stencil and compare modes, topologies, texture settings).
namespace UnityEngine.Rendering {
	public enum CameraEvent {
		BeforeDepthTexture = 0,
		AfterDepthTexture = 1,
		BeforeDepthNormalsTexture = 2,
		AfterDepthNormalsTexture = 3,
		BeforeGBuffer = 4,
		AfterGBuffer = 5,
		BeforeLighting = 6,
		AfterLighting = 7,
		BeforeFinalPass = 8,
		AfterFinalPass = 9,
		BeforeForwardOpaque = 10,
		AfterForwardOpaque = 11,
		BeforeImageEffectsOpaque = 12,
		AfterImageEffectsOpaque = 13,
		BeforeSkybox = 14,
		AfterSkybox = 15,
		BeforeForwardAlpha = 16,
		AfterForwardAlpha = 17,
		BeforeImageEffects = 18,
		AfterImageEffects = 19,
		AfterEverything = 20,
		BeforeReflections = 21,
		AfterReflections = 22,
		BeforeHaloAndLensFlares = 23,
		AfterHaloAndLensFlares = 24
	}

	/// <summary>
	/// Unlike Unity, this enum and most of the later ones declare only some members, so names such
	/// as CompareFunction.Less or IndexFormat.UInt32 are not defined here.
	/// </summary>
	public enum CompareFunction {
		Disabled = 0,
		Equal = 3,
		NotEqual = 6,
		Always = 8
	}

	public enum StencilOp {
		Keep = 0
	}

	public enum IndexFormat {
		UInt16 = 0
	}
}

namespace UnityEngine {
	public enum CameraClearFlags {
		Skybox = 1,
		Nothing = 4
	}

	public enum MeshTopology {
		Triangles = 0,
		Quads = 2
	}

	public enum TextureFormat {
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20,
		RG16 = 62,
		R8 = 63
	}

	public enum FilterMode {
		Point = 0,
		Bilinear = 1
	}

	public enum TextureWrapMode {
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}

	public enum RenderMode {
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1
	}
}
