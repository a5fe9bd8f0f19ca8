/*
 * Serializable linear formula zeroVal + linearK * x; with zeroVal 2 and linearK 5, Evaluate(3)
 * returns 17.
 */
using UnityEngine;

[System.Serializable]
public class LinearIntValue {
	public int zeroVal = 0;
	public int linearK = 1;
	
	//-------------------------
	public LinearIntValue() {
		zeroVal = 0;
		linearK = 1;
	}
	
	public LinearIntValue( int startValue, int growFactor) {
		zeroVal = startValue;
		linearK = growFactor;
	}
	
	public int Evaluate( int x) {
		return zeroVal + linearK * x;
	}
}
