using UnityEngine;

[System.Serializable]
public class StampObjWithDelay : StampWithDelay
{
	// the stamp goes to its end at once
	public void Finish()
	{
		// Jumps to the final scale with no effect or sound.
		stamp.StampEnd();
	}
}
