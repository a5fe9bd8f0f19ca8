// Part of the stand-in for the Unity engine: AudioRolloffMode.
namespace UnityEngine
{
	/// <summary>
	/// Unity also has Custom; this stub lacks it.
	/// </summary>
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
	}
}
