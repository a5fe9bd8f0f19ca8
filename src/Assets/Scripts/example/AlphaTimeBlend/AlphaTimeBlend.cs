/*
 * Fades the alpha of every renderer material under an animated object from maxAlpha down to
 * minAlpha over the length of its animation clip, then disables itself. InitByAnimation supplies
 * the duration and the materials that Update writes each frame.
 */
using UnityEngine;

public class AlphaTimeBlend : MonoBehaviour
{
    float time;
    float timeout = 1f;
    float timemul = 1f;
    float minAlpha;
    float maxAlpha = 1f;
    Material[] materials;

    public void InitByAnimation(Animation ani)
    {
        if (ani != null && ani.clip != null)
        {
            timeout = ani.clip.length;
            // The reciprocal lets Update map elapsed time to a 0..1 lerp factor; for a 2 s clip
            // timemul is 0.5, so the fade completes at time 2.
            timemul = 1f / timeout;
        }
        Renderer[] rens = ani == null ? null : ani.gameObject.GetComponentsInChildren<Renderer>();
        if (rens != null && rens.Length > 0)
        {
            materials = new Material[rens.Length];
            for (int i = 0; i < rens.Length; i++)
            {
                rens[i].gameObject.layer = 1;
                // Renderer.material gives this renderer its own material instance, so the fade
                // does not touch the shared asset.
                materials[i] = rens[i].material;
            }
        }
    }

    void Update()
    {
        time += Time.deltaTime;

        float alpha = minAlpha;
        if (time < timeout)
        {
            alpha = Mathf.Lerp(maxAlpha, minAlpha, time * timemul);
        } else
        {
            // On the frame that passes timeout, alpha stays minAlpha and is written once more
            // before updates stop.
            this.enabled = false;
        }

        foreach (Material m in materials)
        {
            if (m == null)
                continue;
            if (!m.HasProperty("_Color"))
                continue;
            Color clr = m.color;
            clr.a = alpha;
            m.color = clr;
        }
    }
}
