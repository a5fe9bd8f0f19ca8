/*
 * Holds the buff templates set in the inspector and hands BaseBuff the one that matches a buff id.
 * The static instance is only assigned in Awake, so it is null before then.
 */
using UnityEngine;

public class BuffManager : MonoBehaviour
{
	[System.Serializable]
	public class BuffTemplate
	{
		public GameObject fxPrefab;
		public float timeout = 3.0f;
		public Vector3 fxOffset = Vector3.zero;
	};
	[System.Serializable]
	public class BuffShield : BuffTemplate
	{
	};
	[System.Serializable]
	public class BuffLiveUp : BuffTemplate
	{
		public float hpMultiply = 100.0f;
	};
	
	public BuffShield buffShield;
	public BuffLiveUp buffLiveUp;
	
	static BuffManager _singleton;
	public static BuffManager instance
	{
		get { return _singleton; }
	}
	
	void Awake()
	{
		_singleton = this;
	}
	
	public BuffTemplate GetTemplate(BaseBuff.EBuffId buffId)
	{
		BuffTemplate tpl = null;
		
		switch(buffId)
		{
		case BaseBuff.EBuffId.shield:
			tpl = buffShield;
			break;
		case BaseBuff.EBuffId.liveUp:
			tpl = buffLiveUp;
			break;
		// Ids without a template, including none, log a warning and return null.
		default:
			Debug.LogWarning(Time.time + ": Warning! Buff template unknown for buff " + buffId);
			break;
		}
		return tpl;
	}
}
