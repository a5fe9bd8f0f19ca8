using UnityEngine;

// Animation of the player model in the cut scenes and dialogs.
public class PlayerAnimation : MonoBehaviour
{
	private static PlayerAnimation _singleton = null;
	public static PlayerAnimation instance { get { return _singleton; } }

	public Animation refAni;
	public float crossFadeTime = 0.3f;

	private string curAniName = null;

	// the clip last asked for still plays
	public bool isPlaying
	{
		get { return curAniName != null && refAni.IsPlaying(curAniName); }
	}

	void Awake()
	{
		_singleton = this;
	}

	public void PlayAnimation(string aniName, bool crossFade)
	{
		curAniName = aniName;
		if (crossFade)
		{
			refAni.CrossFade(aniName, crossFadeTime);
		}
		else
		{
			refAni.Play(aniName);
		}
	}
}
