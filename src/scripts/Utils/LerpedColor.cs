/*
 * Serializable color pair; Get blends fromColor toward toColor by a fraction clamped to 0..1.
 */
using UnityEngine;

[System.Serializable]
public class LerpedColor {		
	public Color fromColor = Color.white;
	public Color toColor = Color.white;
	
	//------------------------
	public Color Get( float fLerp) {
		return Color.Lerp( fromColor, toColor, fLerp);
	}
}
