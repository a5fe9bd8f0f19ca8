/*
 * Configures the attached EffectAnimAlphaBlend once in Awake with this object's animation and the
 * blender's own time and alpha limits, then ticks it each frame.
 */
using UnityEngine;

public class AnimAlphaBlend : MonoBehaviour
{
    public EffectAnimAlphaBlend alphaBlender;
    public string aniName;

    void Awake()
    {
        alphaBlender.SetupBlend(gameObject, animation, aniName, alphaBlender.timeMin, alphaBlender.timeMax, alphaBlender.minAlpha,
            alphaBlender.maxAlpha);
    }

    void Update()
    {
        alphaBlender.Update();
    }
}
