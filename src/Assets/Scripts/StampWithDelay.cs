using UnityEngine;

[System.Serializable]
public class StampWithDelay
{
	public float		delay;
	public StampObject	stamp = new StampObject();

	public void Start()
	{
		// Each call restarts from the full delay.
		stamp.Launch(delay);
	}

	public void Update()
	{
		stamp.Update();
	}
}
