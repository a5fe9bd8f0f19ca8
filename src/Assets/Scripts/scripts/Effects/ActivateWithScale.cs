/*
 * On every enable, snaps to beginScale, then eases to endScale over scaleTimeout seconds of
 * Timer.AbsoluteDelta.
 */
using UnityEngine;

public class ActivateWithScale : MonoBehaviour
{
    private float timeleft = 0;
    public Vector3 beginScale = Vector3.one;
    public Vector3 endScale = Vector3.one;
    public float scaleTimeout = 1.0f;

    private float timemul = 1.0f;

    void OnEnable()
    {
        timeleft = scaleTimeout;
        // A timeout of zero or below uses 1 to avoid dividing by zero.
        timemul = scaleTimeout <= 0.0f ? 1.0f : 1.0f / scaleTimeout;
        transform.localScale = beginScale;
    }

    void Update()
    {
        if(timeleft >= 0)
        {
            timeleft -= Timer.AbsoluteDelta;
            if(timeleft <= 0)
            {
                // The -1 stops further updates until the next enable.
                timeleft = -1;
                transform.localScale = endScale;
            }
            else
            {
                // t is the fraction of time remaining. With timeout 2 and timeleft 0.5, t is 0.25,
                // so the scale is 75% of the way to endScale.
                float t = Mathf.Clamp01(timeleft * timemul);
                transform.localScale = Vector3.Lerp(endScale, beginScale, t);
            }
        }
    }
}
