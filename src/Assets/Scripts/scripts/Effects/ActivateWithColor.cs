/*
 * Each frame, after the base update, sets the material color from colors using the fade progress.
 * During fadein, timeleft 0.25 with inTimeout 1 gives 0.75. During fadeout the value is timeleft /
 * outTimeout. The loop mode leaves the color as it is.
 */
using UnityEngine;

public class ActivateWithColor : EffectByActivation
{
    public LerpedColor colors;

    protected override void Update()
    {
        base.Update();
        float ncolor = 1.0f;
        switch(curMode)
        {
        case EffectByActivation.eMode.fadein:
            ncolor = Mathf.Clamp01(1.0f - (timeleft / inTimeout));
            renderer.material.color = colors.Get(ncolor);
            break;
        case EffectByActivation.eMode.loop:
            break;
        case EffectByActivation.eMode.fadeout:
            ncolor = Mathf.Clamp01(timeleft / outTimeout);
            renderer.material.color = colors.Get(ncolor);
            break;
        }
    }
}
