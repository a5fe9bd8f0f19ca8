/*
 * Runs a timed fade-in, loop and fade-out cycle in real time whenever the object starts or is
 * enabled, then deactivates the object hierarchy. Subclasses can read curMode and time, which
 * restarts at zero on every mode change, to drive their visuals. Disabling sets the mode back to
 * none, so the next enable begins with a fresh fade-in.
 */
using UnityEngine;

public class EffectByActivation : MonoBehaviour
{
    /// <summary>
    /// Seconds of real time since the current mode began.
    /// </summary>
    protected float time;
    public float inTimeout = 0.2f;
    public float loopTimeout = 2.8f;
    public float outTimeout = 1.2f;

    protected float timeleft = -1f;

    protected enum eMode
    {
        none,
        fadein,
        loop,
        fadeout
    };

    protected eMode curMode = eMode.none;

    protected virtual void Awake()
    {
        timeleft = -1f;
        curMode = eMode.none;
    }

    void Start()
    {
        if (curMode == eMode.none)
            SetMode(eMode.fadein);
    }

    void OnEnable()
    {
        if (curMode == eMode.none)
            SetMode(eMode.fadein);
    }

    void OnDisable()
    {
        SetMode(eMode.none);
    }

    protected void SetMode(eMode emod)
    {
        // Setting the mode that is already active does nothing, so time and timeleft keep running.
        if (curMode == emod)
            return;
        switch (emod)
        {
            case eMode.fadein:
                timeleft = inTimeout;
                break;

            case eMode.loop:
                timeleft = loopTimeout;
                break;

            case eMode.fadeout:
                timeleft = outTimeout;
                break;

            default:
                timeleft = -1;
                break;
        }
        time = 0f;
        curMode = emod;
    }

    protected virtual void Update()
    {
        time += Timer.RealDelta;
        // timeleft is negative only in none mode, so no mode change happens from there.
        if (timeleft >= 0f)
        {
            timeleft -= Timer.RealDelta;
            if (timeleft <= 0f)
            {
                switch (curMode)
                {
                    case eMode.fadein:
                        SetMode(eMode.loop);
                        break;

                    case eMode.loop:
                        SetMode(eMode.fadeout);
                        break;

                    case eMode.fadeout:
                        // Deactivating calls OnDisable, which resets the mode to none for the next
                        // enable.
                        gameObject.SetActiveRecursively(false);
                        break;
                }
            }
        }
    }
}
