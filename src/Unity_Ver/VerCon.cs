/*
 * Static helper that sets an Animation to always animate and ignores null.
 */
using UnityEngine;


public class VerCon
{
    public static void SetAnimationAlwaysPlaying(Animation ani)
    {
        if (ani != null)
        {
            ani.cullingType     = AnimationCullingType.AlwaysAnimate;
        }
    }
}
