/*
 * Holds an int range; GetRandom adds one because Unity's int Random.Range excludes its upper
 * bound.
 */
using UnityEngine;

[System.Serializable]
public class RangeValueInt {
	public int min = 0;
	public int max = 0;
	
	//-------------------------
	public RangeValueInt( int minVal, int maxVal) {
		min = minVal;
		max = maxVal;
	}
	
	// max is included
	public int GetRandom() {
		return Random.Range( min, max + 1);
	}
}
