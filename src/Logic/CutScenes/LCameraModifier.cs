/*
 * Cutscene logic item that adds camera modifiers to CameraMoveControl while it runs and removes
 * them when it finishes. Launch puts the item into the processed state and resets the delay of
 * every entry in enemyMod and trackMod. Update ticks each entry every frame, but only while the
 * item is processed. An enemy entry waits out its delay, then searches for an enemy of its id
 * until one is found, and then inserts a distance modifier. A track entry inserts an animation
 * modifier after its delay and removes it once the clip has stopped for finishTimeout seconds.
 * Finishing removes every inserted modifier, fires the finish pipe, and reaches the end state one
 * frame later.
 */
using System;
using UnityEngine;

public class LCameraModifier : LLogicItem
{
    [Serializable]
    public class DescrCommandPipes
    {
        /// <summary>
        /// Receives a finish event, with this item as sender, when the item finishes.
        /// </summary>
        public LCommandPipe     finish; 
    }

    [Serializable] 
    public class EnemyModifier
    {
        public float startDelay      = 0f;

        public AnimationClip aniclip = null;
        //-----

        public BaseEnemy.eEnemyID enemyId        = BaseEnemy.eEnemyID.undefined;
        public Vector3            targetPoint    = Vector3.zero;
        /// <summary>
        /// Distance bounds passed unchanged to EnemyDistModifier together with targetPoint.
        /// </summary>
        public float              minDistance    = 600.0f;
        public float              maxDistance    = 1700.0f;
       

        //-------------------------
        private BaseEnemy     refEnemy     = null;
        private EnemyDistModifier modifier = null;
        private float         delay        = 0f;
        //------------------------------------------------------------------
        public void Start()
        {
            delay = startDelay;
        }

        //------------------------------------------------------------------
        public void Update()
        {
            if(refEnemy != null)
              return;
            
            if(delay > 0f)
            {
                delay -= Time.deltaTime;
            }
            
            // Once delay is at or below zero, the search runs every frame until an enemy with
            // enemyId is found.
            if(delay <= 0f)
              refEnemy = EnemesManager.instance.FindEnemyById(enemyId, null);

            if(refEnemy != null)
            {
                modifier  = new EnemyDistModifier(refEnemy, targetPoint, minDistance, maxDistance);
                // The modifier is registered with the camera before Launch. It then gets the clip
                // forward at speed 1, with its animation progress set straight to 1 instead of
                // playing from the start.
                CameraMoveControl.instance.modifiers.Insert(modifier);
                modifier.Launch();
                modifier.ChangeAniclip(aniclip, true, 1f);
                modifier.SetAniProgress(1f);
            }
        }

        //------------------------------------------------------------------
        public void Stop()
        {
            if(modifier != null)
            {
                // Clearing the reference after removing it from the camera list makes a second
                // Stop do nothing.
                CameraMoveControl.instance.modifiers.Delete(modifier);
                modifier = null;
            }
        }

    }

    //---------------------------------------------------------
    [Serializable] 
    public class TrackModifier
    {
        public float startDelay      = 0f;

        public AnimationClip aniclip = null;
        public float speed           = 1f;
        public bool  forward         = true;
        /// <summary>
        /// Seconds the modifier stays in the camera list after its clip stops playing. For example,
        /// 0.5 removes it half a second later, and 0 removes it on the first frame it is seen not
        /// playing.
        /// </summary>
        public float finishTimeout   = 0f;
        //-----

        //-------------------------
        private TrackAniModifier modifier = null;
        private float            delay    = 0f;
        private float            finishDelay = 0f;
        //------------------------------------------------------------------
        public void Start()
        {
            delay       = startDelay;
            finishDelay = finishTimeout;
        }

        //------------------------------------------------------------------
        public void Update()
        {
            // delay doubles as a flag: a non-negative value means waiting, and -1 marks the
            // modifier as created so this block never runs again. A startDelay of 0 creates the
            // modifier on the first Update, while a negative startDelay skips the block and no
            // modifier is ever created.
            if(delay >= 0f)
            {
                delay -= Time.deltaTime;
                if(delay <= 0f)
                {
                    delay = -1f;
                    modifier  = new TrackAniModifier(false);
                    CameraMoveControl.instance.modifiers.Insert(modifier);
                    modifier.Launch();
                    modifier.ChangeAniclip(aniclip, forward, speed);
                }
            }
            // finishDelay counts down only while the clip is not playing. After Stop, the null
            // modifier ends this check, and delay stays -1 so the modifier is not recreated.
            if(modifier != null && !modifier.IsPlaying)
            {
                finishDelay -= Time.deltaTime;
                if(finishDelay <= 0f)
                {
                    Stop();
                }
            }
        }

        //------------------------------------------------------------------
        public void Stop()
        {
            if(modifier != null)
            {
                CameraMoveControl.instance.modifiers.Delete(modifier);
                modifier = null;
            }            
        }
    }

    //==============================================================
    //==============================================================
    public DescrCommandPipes        pipes;

    public EnemyModifier[]          enemyMod;
    public TrackModifier[]          trackMod;
    //----------------

    //==============================================================
    public override void Launch()
    {
        ToState(LLogicItem.eState.processed);

        if(enemyMod != null)
        {
            foreach(var em in enemyMod)
            {
                em.Start();
            }
        }
        
        if(trackMod != null)
        {
            foreach(var em in trackMod)
            {
                em.Start();
            }
        }
    }

    //==============================================================
    public override void ForceFinish()
    {
        FinishModifier();
    }

    //==============================================================
    public override void EventIn(eLogicEventType evtype, ILogicItem fromItem)
    {
        switch(evtype)
        {
            case eLogicEventType.launch:
                Launch();
                break;
            
            case eLogicEventType.finish:
                // Finish is honoured only from processed, delay or prepared, so a repeated finish
                // during finishing or end does not fire the finish pipe again.
                if(curState == eState.processed || curState == eState.delay || curState == eState.prepared)
                {
                    FinishModifier();
                }
            break;
        }
    }

    //==============================================================
    void Update() 
    {
        switch(curState)
        {
            case eState.processed:
                if(enemyMod != null)
                {
                    foreach(var em in enemyMod)
                    {
                        em.Update();
                    }
                }
                if(trackMod != null)
                {
                    foreach(var em in trackMod)
                    {
                        em.Update();
                    }
                }
            break;
        // The finishing state lasts a single frame before becoming end.
        case eState.finishing:
            ToState(LLogicItem.eState.end);
            break;
        }
    }

    //==============================================================
    private void FinishModifier()
    {
        // Camera modifiers are removed before the finish pipe fires, so items launched by that
        // pipe start without this item's modifiers.
        ReleaseModificators();
        if(pipes.finish != null) 
        {     
            pipes.finish.InEvent(eLogicEventType.finish, this);
        }

        ToState(LLogicItem.eState.finishing);
    }

    //==============================================================
    private void ReleaseModificators()
    {
        if(enemyMod != null)
        {
          foreach(var em in enemyMod)
          {
            em.Stop();
          }
        }   
        if(trackMod != null)
        {
          foreach(var em in trackMod)
          {
            em.Stop();
          }
        }   
    }

    //==============================================================
    protected void OnDestroy()
    {
        // Releasing here removes the modifiers from CameraMoveControl even when the object is
        // destroyed without finishing.
        ReleaseModificators();
    }

}
