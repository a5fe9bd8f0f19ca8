using UnityEngine;

// hint that asks the player and waits for the answer (dialogAnswer event)
public class HelpAssist : MonoBehaviour
{
	public enum EState
	{
		asking,
		answered
	}

	private static HelpAssist _singleton;
	public static HelpAssist instance { get { return _singleton; } }

	private EState state = EState.asking;
	public EState State
	{
		get { return state; }
		set
		{
			state = value;
			if (state == EState.answered)
			{
				gameObject.SetActiveRecursively(false);
			}
		}
	}

	void Awake()
	{
		_singleton = this;
	}

	void OnEnable()
	{
		state = EState.asking;
	}
}
