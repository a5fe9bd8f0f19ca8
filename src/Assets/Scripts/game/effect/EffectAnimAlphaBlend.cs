/*
 * An effect entity that ties material alpha to an animation state's normalized time. SetupBlend
 * picks the state and a normalized-time window and gathers the renderer materials, and each Update
 * maps the playback position within that window to an alpha between minAlpha and maxAlpha.
 * turnedOff stays true unless setup reaches its end, so Update does nothing after a failed setup.
 * RemoveBlending leaves the materials at maxAlpha and clears the caller's reference.
 */
using System;
using UnityEngine;

[Serializable]
public class EffectAnimAlphaBlend : EffectEntity
{
    Animation refAnim; // reference
    AnimationState refAnimState;   // animation state
    Material[] materials;     //  renderer material container
    public float minAlpha;    //  start alpha
    public float maxAlpha = 1f;    //  final alpha
    public float timeMin;     //  enddless value for start animation state time
    public float timeMax = 1f;     //  enddless value for end animation state time
    float timeMul = 1f;     //  animation state norm
    public string colorName = "_Color";

    public void SetupBlend(GameObject renderObj, Animation ani, string aniName, float timeStart, float timeEnd, float minA, float maxA)
    {
        turnedOff = true;
        refAnim = ani;
        minAlpha = minA;
        maxAlpha = maxA;

        // quick return
        if (ani == null || renderObj == null)
        {
            Debug.LogWarning(Time.time + ": Warning! SetupBlend with null ani and render object");
            return;
        }
        if (aniName == null)
        {
            if (ani.clip == null)
            {
                Debug.LogWarning(Time.time + ": Warning! animation " + ani + " have not default clip, but use this for SetupBlend");
                return;
            }
            aniName = ani.clip.name;
        }

        if (ani[aniName] == null)
        {
            Debug.LogWarning(Time.time + ": Warning! animation " + ani + " have not clip " + aniName);
            return;
        }
        refAnimState = ani[aniName];
        // A start at or past 1 is narrowed to the window 0.99..1. Otherwise an end past 1 is
        // replaced by timeMax.
        if (timeStart >= 1f)
        {
            timeEnd = 1f;
            timeStart = 0.99f;
        }
        else if (timeEnd > 1f)
        {
            timeEnd = timeMax;
        }
        timeMin = timeStart;
        // Scales the window to 0..1; start 0.2 and end 0.6 give 2.5, so normalized time 0.4 maps
        // to s 0.5.
        timeMul = 1f / (timeEnd - timeStart);

        Renderer[] rens = renderObj.GetComponentsInChildren<Renderer>();
        if (rens == null || rens.Length == 0)
        {
            materials = null;
            return;
        }

        materials = new Material[rens.Length];
        for (int i = 0; i < rens.Length; i++)
        {
            materials[i] = rens[i].material;
        }
        turnedOff = false;
    }

    public override void Update()
    {
        if (turnedOff)
            return;
        float t = refAnimState.normalizedTime;
        // A stopped animation counts as finished, so alpha lands on maxAlpha.
        if (!refAnim.isPlaying)
            t = 1f;

        float s = Mathf.Clamp01((t - timeMin) * timeMul);

        float alpha = minAlpha;
        // The endpoints are assigned exactly, and only values in between are interpolated.
        if (s == 1f)
            alpha = maxAlpha;
        else if (s > 0f)
            alpha = Mathf.Lerp(minAlpha, maxAlpha, s);

        SetAlpha(alpha);
    }

    public void SetMaxAlpha()
    {
        if (materials != null)
            SetAlpha(maxAlpha);
    }

    void SetAlpha(float alpha)
    {
        foreach (Material m in materials)
        {
            if (m == null)
                continue;
            // Materials without the configured color property are skipped.
            if (!m.HasProperty(colorName))
                continue;
            Color clr = m.GetColor(colorName);
            clr.a = alpha;
            m.SetColor(colorName, clr);
        }
    }

    public static void RemoveBlending(ref EffectAnimAlphaBlend aniAlphaBlend)
    {
        if (aniAlphaBlend != null)
        {
            aniAlphaBlend.SetMaxAlpha();
            // The caller's variable is cleared through the ref parameter after the materials are
            // restored.
            aniAlphaBlend = null;
        }
    }
};
