/*
 * Pulses the light's intensity on a cosine, reaching maxIntensity at each multiple of duration
 * seconds and minIntensity halfway between.
 */
using UnityEngine;

public class PulseLight : MonoBehaviour
{
	public float minIntensity;
	public float maxIntensity = 1;
	public float duration = 1;
	
	void Update()
	{
		float rad = Time.time / duration * 2 * Mathf.PI;
		float k = Mathf.Cos(rad) * 0.5f + 0.5f;
		light.intensity = Mathf.Lerp(minIntensity, maxIntensity, k);
	}
}
