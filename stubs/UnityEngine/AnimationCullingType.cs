// Part of the stand-in for the Unity engine: AnimationCullingType.
namespace UnityEngine
{
	/// <summary>
	/// Unity has further culling types; only these two exist here.
	/// </summary>
	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
	}
}
