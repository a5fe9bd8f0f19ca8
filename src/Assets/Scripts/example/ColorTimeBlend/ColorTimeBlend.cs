/*
 * Cycles a renderer's material colour and a light's colour, whichever are set, over blendPeriod
 * seconds, using scaled or real time.
 */
using UnityEngine;

public class ColorTimeBlend : MonoBehaviour
{
    public Renderer refRender;
    public Light refLight;
    public Color minColor = Color.white;
    public Color maxColor = Color.white;
    public float blendPeriod = 1f;
    public bool realTime = false;

    float curTime;

    void Awake()
    {
        curTime = 0f;
    }

    void Update()
    {
        curTime += !realTime ? Timer.Delta : Timer.RealDelta;

        if (curTime >= blendPeriod)
            curTime -= blendPeriod;

        float s = curTime / blendPeriod - .5f;
        // Parabola over the period: at curTime 0 s is 1 (maxColor), at half the period it is 0
        // (minColor), and at a quarter it is 0.25.
        s = Mathf.Clamp01(4f * s * s);
        Color c = Color.Lerp(minColor, maxColor, s);

        if (refRender != null)
        {
            refRender.material.color = c;
        }
        if (refLight != null)
        {
            refLight.color = c;
        }
    }

    public void SetBlendPeriod(float fNewBlendPeriod)
    {
        blendPeriod = fNewBlendPeriod;
        // Clamps the phase so that a shorter period does not leave curTime past its end.
        if (curTime > blendPeriod)
            curTime = blendPeriod;
    }
}
