using UnityEngine;

[System.Serializable]
public class StampObjWithDelay
{
	public float		delay;
	public StampObject	stamp = new StampObject();

	public void Start()
	{
		stamp.Launch(delay);
	}

	public void Update()
	{
		stamp.Update();
	}

	// the stamp goes to its end at once
	public void Finish()
	{
		stamp.StampEnd();
	}
}
