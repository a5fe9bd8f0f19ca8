/*
 * Hands a set of child transforms over from a keyframed animation to a simple hand-made physics
 * fall. Launch builds one Pice per child of picesRoot, and the owner then calls Update every
 * frame; it steps through launch, anim, phys, ending and end, returning true once end is reached.
 * During anim each piece snapshots its pose near the clip's end, and when playback stops, the
 * motion since that snapshot becomes its starting velocity. In phys the pieces fall, damp and
 * bounce until all of them settle. In ending they sink toward endY over fadeTimeout.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimToPhysic
{
    public enum eState
    {
        none,
        launch,
        anim,
        phys,
        ending,
        end,
    };

    public Animation refAni;
    public string aniName;
    public float aniHookTimeout = 0.1f;
    public Pice[] pices;
    public Transform picesRoot;
    public eState curState;
    public float posDamp = 1.5f;
    public float rotDamp = 1f;
    public float gravity = 20000f;
    public float earthJump = 2f;
    public float jumpSpeedLimit = 500f;
    public float verticalDamp = 2f;
    /// <summary>
    /// Negative means no pose snapshot has been taken yet; ToState sets it to -1 on entering anim,
    /// and afterwards it holds the clip time of the snapshot.
    /// </summary>
    public float aniHookTime;
    public float fadeTimeout = 0.5f;
    public float endY = -60f;
    private float timeleft;

    public void Launch()
    {
        if (picesRoot != null)
        {
            int l = picesRoot.GetChildCount();
            pices = new Pice[l];
            for (int i = 0; i < l; i++)
            {
                pices[i] = new Pice();
                pices[i].t = picesRoot.GetChild(i);
            }
        }
        curState = eState.none;
        ToState(eState.launch);
    }

    public bool Update()
    {
        // none is the idle state before Launch, and Update reports not finished.
        if (curState == eState.none)
            return false;

        bool res = false;
        switch (curState)
        {
            case eState.launch:
                ToState(eState.anim);
                break;
            case eState.anim:
                if (aniHookTime < 0f)
                {
                    // The snapshot is taken when the remaining clip time is at most
                    // aniHookTimeout, or when playback has already stopped; with length 1 and
                    // timeout 0.1 it happens at time 0.9 or later.
                    if (refAni[aniName].time >= (refAni[aniName].length - aniHookTimeout) || !refAni.isPlaying)
                    {
                        aniHookTime = refAni[aniName].time;
                        foreach (Pice p in pices)
                        {
                            p.Start();
                        }
                    }
                }
                else
                {
                    if (refAni == null || !refAni.isPlaying)
                    {
                        // The multiplier is the inverse of the span between snapshot and clip end,
                        // so displacement times it is a per-second speed; length 1 with hook 0.9
                        // gives 10, spans of 0.01 or less are capped at 100, and a null refAni
                        // leaves 0 and therefore zero speed.
                        float temp_frame_time = refAni == null ? 0f : refAni[aniName].length - aniHookTime;
                        if (temp_frame_time > .01f)
                        {
                            temp_frame_time = 1f / temp_frame_time;
                        }
                        else if (refAni != null)
                        {
                            temp_frame_time = 1f / .01f;
                        }
                        foreach (Pice p in pices)
                        {
                            p.UpdateInAni(temp_frame_time);
                        }
                        ToState(eState.phys);
                    }
                }
                break;
            case eState.phys:
                {
                    float frameTime = 1f / Time.deltaTime;
                    // The ending phase starts only in a frame where every piece reports settled.
                    bool readyToEnd = true;
                    foreach (Pice p in pices)
                    {
                        if (!p.UpdateInPhys(frameTime, this))
                        {
                            readyToEnd = false;
                        }
                    }
                    if (readyToEnd)
                    {
                        ToState(eState.ending);
                    }
                }
                break;
            case eState.ending:
                {
                    timeleft -= Time.deltaTime;
                    if (timeleft <= 0f)
                    {
                        ToState(eState.end);
                    }
                    // kProgress falls from 1 to 0 over fadeTimeout; with fadeTimeout 0.5 and 0.25
                    // s left it is 0.5, which places pieces halfway to endY. On the frame that
                    // switches to end, the pieces still receive a final update with 0.
                    float kProgress = Mathf.Clamp01(timeleft / fadeTimeout);
                    foreach (Pice p in pices)
                    {
                        p.UpdateEnding(kProgress, this);
                    }
                }
                break;
            case eState.end:
                // end persists, so every later call keeps returning true.
                res = true;
                break;
        }
        return res;
    }

    /// <summary>
    /// A request for the current state is ignored. Entering anim starts playback, and entering
    /// ending restarts the fade timer.
    /// </summary>
    void ToState(eState st)
    {
        if (curState == st)
            return;
        switch (st)
        {
            case eState.anim:
                if (refAni != null)
                {
                    if (string.IsNullOrEmpty(aniName))
                    {
                        refAni.Play();
                        if (refAni.clip != null)
                            aniName = refAni.clip.name;
                    }
                    else
                    {
                        refAni.Play(aniName);
                    }
                    aniHookTime = -1f;
                }
                break;
            case eState.ending:
                timeleft = fadeTimeout;
                break;
        }
        curState = st;
    }
    public void SetScale(Vector3 scale)
    {
        if (refAni != null)
        {
            refAni.transform.localScale = scale;
        }
    }
    [Serializable]
    public class Pice
    {
        public Transform t;
        Vector3 pos = Vector3.zero;
        Vector3 speed = Vector3.zero;
        Vector3 speedBase = Vector3.zero;
        Quaternion rot = Quaternion.identity;
        Quaternion rotSpeed = Quaternion.identity;
        Quaternion rotSpeedBase = Quaternion.identity;
        float physTime;
        float rotMul = 1f;

        public void Start()
        {
            pos = t.position;
            rot = t.rotation;
        }

        public void UpdateInAni(float toSpeedMul)
        {
            if (t == null)
                return;
            // Turns the displacement since Start into a per-second speed; a move of (0, 0.5, 0)
            // with multiplier 10 gives (0, 5, 0).
            speed = (t.position - pos) * toSpeedMul;
            pos = t.position;

            // Holds the rotation delta since the snapshot. rotMul keeps the same multiplier, so
            // UpdateInPhys replays that delta at the same rate.
            rotSpeed = Quaternion.Inverse(rot) * t.rotation;
            rot = t.rotation;
            rotMul = toSpeedMul;

            // The launch values are kept so that damping lerps from them instead of compounding
            // each frame.
            speedBase = speed;
            rotSpeedBase = rotSpeed;

            physTime = 0f;
        }

        public void UpdateEnding(float kProgress, AnimToPhysic owner)
        {
            // Only height is faded; x and z keep their last physics values.
            pos.y = Mathf.Lerp(owner.endY, 0f, kProgress);
            t.position = pos;
        }

        public bool UpdateInPhys(float invDeltaTime, AnimToPhysic owner)
        {
            pos += speed * Time.deltaTime;

            float lastY = speed.y;
            // Speed decays linearly from its launch value to zero over 1/posDamp seconds, about
            // 0.67 s with 1.5, and then stays fixed. The lerp also overwrites y, which the next
            // line recomputes from lastY.
            if (physTime * owner.posDamp <= 1f)
                speed = Vector3.Lerp(speedBase, Vector3.zero, physTime * owner.posDamp);
            speed.y = Mathf.Lerp(lastY, 0f, Time.deltaTime * owner.verticalDamp);


            // Gravity acts only above height 5, so pieces resting at the ground line are not
            // pulled below it each frame.
            if (pos.y > 5f)
            {
                speed -= Vector3.up * owner.gravity * Time.deltaTime;
            }
            if (pos.y < 0f)
            {
                // A ground hit scales all speed by 0.2. A downward speed still slower than
                // jumpSpeedLimit stops, and a faster one bounces upward; -3000 becomes -600 and
                // then +1200 with earthJump 2.
                speed *= .2F;
                if (speed.y > -owner.jumpSpeedLimit)
                {
                    speed.y = 0f;
                }
                else
                {
                    speed.y = owner.earthJump * Mathf.Abs(speed.y);
                }
                pos.y = 0f;
            }

            // Applies a rotMul*deltaTime fraction of the captured delta each frame, while rotSpeed
            // itself decays over 1/rotDamp seconds.
            rot = rot * Quaternion.Lerp(Quaternion.identity, rotSpeed, rotMul * Time.deltaTime);
            if (physTime * owner.rotDamp <= 1f)
                rotSpeed = Quaternion.Lerp(rotSpeedBase, Quaternion.identity, physTime * owner.rotDamp);

            t.rotation = rot;
            t.position = pos;

            physTime += Time.deltaTime;
            // After 10 s the piece counts as settled, whatever its speed.
            if (physTime > 10f)
                return true;

            // Settled means total speed under 200 (squared 40000) and vertical speed under 20.
            return speed.sqrMagnitude < 40000f && Mathf.Abs(speed.y) < 20f;
        }
    }
}
