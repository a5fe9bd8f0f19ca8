using UnityEngine;

// Range growing linearly by the wave number: zeroVal + linearK * wave (for min and max)
[System.Serializable]
public class RangeValueLinear {
	public RangeValue zeroVal = new RangeValue(-1.0f, -1.0f);
	public RangeValue linearK = new RangeValue(0.0f, 0.0f);
	
	//-------------------------
	public RangeValue GetRange( int waveNumber) {
		return new RangeValue( zeroVal.min + linearK.min * waveNumber, zeroVal.max + linearK.max * waveNumber);
	}
}
