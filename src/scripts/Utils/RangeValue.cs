/*
 * Holds a float range; GetRandom uses Unity's float Random.Range, which can return either end.
 */
using UnityEngine;

[System.Serializable]
public class RangeValue {
	public float min = 0.0f;
	public float max = 0.0f;
	
	//-------------------------
	public RangeValue( float minVal, float maxVal) {
		min = minVal;
		max = maxVal;
	}
	
	public float GetRandom() {
		return Random.Range( min, max);
	}
}
