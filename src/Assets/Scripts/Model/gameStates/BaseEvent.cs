/*
 * Event handlers are linked into a chain. Each BaseEvent does its own work in Execute and then
 * passes the same event on to nextEvent until the chain ends. HitWaitingEvent records that a hit
 * has happened. LevelChoose is a singleton screen that starts a survival game or returns to the
 * menu.
 */
using UnityEngine;

public class BaseEvent : MonoBehaviour, IBaseEvent
{
	public BaseEvent			nextEvent;

	public virtual void Execute(eBaseEventType etype, string param)
	{
		if (this.nextEvent != null)
			this.nextEvent.Execute(etype, param);
	}
}

public class HitWaitingEvent : BaseEvent
{
	/// <summary>
	/// Set by hit events and cleared only in Start, so it stays true after the first hit.
	/// </summary>
	public bool					isHited;

	private void Start()
	{
		isHited = false;
	}

	public override void Execute(eBaseEventType etype, string param)
	{
		switch(etype)
		{
		case eBaseEventType.hit:
			this.isHited = true;
			break;
		}
		base.Execute(etype, param);
	}
}

public class LevelChoose : BaseEvent
{
	/// <summary>
	/// Assigned in Awake, so the most recently awakened LevelChoose becomes the instance.
	/// </summary>
	static private LevelChoose	_singleton;
	public GameObject		nodeWave;
	public GameObject		nodeStart;
	public GameObject		nodeBack;

	static public LevelChoose instance
	{
		get
		{ 
			return _singleton;
		}
	}

	void Awake()
	{
		_singleton = this;
	}

	public override void Execute(eBaseEventType etype, string param)
	{
		switch(etype)
		{
		case eBaseEventType.startGame:
			// The screen is hidden before the game starts. The base call that follows still
			// forwards the original event down this object's chain.
			this.Finish();
			MainEventProcessor.instance.Execute(eBaseEventType.startGame, "survive");
			break;

		case eBaseEventType.buttonActivate:
			this.OnPressButton(param);
			break;
		}
		base.Execute(etype, param);
	}

	public void Launch()
	{
		this.gameObject.SetActiveRecursively(true);
		this.SetupNodes();
		TaskGui.instance.Activate(true);
	}

	private void SetupNodes()
	{
		this.nodeWave.SetActiveRecursively(true);
		this.nodeStart.SetActiveRecursively(true);
		this.nodeBack.SetActiveRecursively(true);
	}

	//hide elemets and nodes
	public void Finish()
	{
		this.gameObject.SetActiveRecursively(false);
		TaskGui.instance.Activate(false);
	}

	private void OnPressButton(string btnName)
	{
		switch (btnName)
		{
		// Only an "exit" button is handled; other names do nothing here.
		case "exit":			this.Finish(); MenuManager.instance.Launch(); break;
		}
	}
}
