/*
 * Cutscene logic item that shows a dialog. On launch, optionally after startDelay, it instantiates
 * dialogPrefab under CutScenesRoot, gives the dialog a back reference, starts it, and then watches
 * it every frame. When the dialog reports finished, or a finish event arrives, the item does
 * several things in turn. It stops and destroys the dialog instance, fires the finish pipe,
 * launches the waiting items, and finishes the items that are still active. It then reaches the
 * end state one frame later.
 */
using System;
using UnityEngine;

//-----------------------------------------------------------------------------
public class LDialogScene : LLogicItem 
{
    [Serializable]
    public class DescrCommandPipes
    {
        public LCommandPipe     finish; 
        public LCommandPipe     start; 
    }
    //==============================================================
    public DescrCommandPipes        pipes;
    //==============================================================

    //-------
    public GameObject               dialogPrefab;
    //-------

    
    //--------------------------
    private DialogScene       curDialog;
    public  float             startDelay;
    private float             timeleft;
    
    public LLogicItem[] innerStartedItems;
    public LLogicItem[] needToStartItems; // items что будут запущены после завершения диалога  
    public LLogicItem[] needToFinishItems; // items что будут наудительно завершены после завершения диалога  
    
    //==============================================================
    public override void Launch()
    {
        ToState(LLogicItem.eState.processed);

        curDialog = null;
        if(dialogPrefab != null)
        {
            GameObject go = Instantiate(dialogPrefab) as GameObject;
            if(go == null) Debug.LogWarning(Time.time + " Warning: Cant instantiate dialog " + dialogPrefab);
            else 
            {
                go.transform.rotation = Quaternion.identity;
                go.transform.position = Vector3.zero;
                // The pose is reset before parenting, and setting transform.parent keeps the world
                // pose, so the instance sits at the world origin with identity rotation.
                go.transform.parent   = CutScenesRoot.instance.transform;
                curDialog             = go.GetComponent<DialogScene>();

                if(curDialog == null)
                {
                    Debug.LogWarning(Time.time +" Warning: Dialog "+dialogPrefab+" have not DialogScene script");
                    // A prefab without DialogScene is destroyed and curDialog stays null, so
                    // Update finishes the item on its next processed frame.
                    Destroy(go);
                }
                else
                {
                    curDialog.dialogLogicItem = this;
                    curDialog.Launch();
                }
            }
        }

        if(pipes.start != null) 
        {
            // The start pipe is sent none, so its out items receive none unless the pipe's
            // outCommand replaces it.
            pipes.start.InEvent(eLogicEventType.none, this);
        }
    }
    //==============================================================
    public override void ForceFinish()
    {
        FinishDialog();
    }

    //==============================================================
    public override void EventIn(eLogicEventType evtype, ILogicItem fromItem)
    {
        switch(evtype)
        {
            case eLogicEventType.launch:
                // A positive startDelay parks the item in delay, and Update calls Launch when the
                // timer runs out.
                if(startDelay <= 0f) Launch();
                else 
                {
                    timeleft = startDelay;
                    ToState(LLogicItem.eState.delay);
                }
                break;
            
            case eLogicEventType.finish:
                if(curState == eState.processed || curState == eState.delay)
                    FinishDialog();
            break;
        }
    }

    //==============================================================
    void Update() 
    {
        switch(curState)
        {
            case eState.delay:
            {
                // This delay counts down with Timer.RealDelta, not the Time.deltaTime used by the
                // other items here.
                timeleft -= Timer.RealDelta;
                if(timeleft <= 0f) 
                {
                    Launch();
                }
            }
            break;

            case eState.processed:
                // A null dialog, from no prefab or a failed instantiate, also ends the item, so it
                // does not stay in processed forever.
                if(curDialog == null || curDialog.IsFinished)
                {
                    FinishDialog();
                }
            break;
            case eState.finishing:
                ToState(LLogicItem.eState.end);
            break;
        }
    }

    //==============================================================
    private void FinishDialog()
    {   
        // curDialog is null when finishing from delay, so only the pipe and item lists are
        // handled.
        if(curDialog != null) 
        {
            curDialog.StopDialog();
            GameObject.Destroy(curDialog.gameObject);
            curDialog = null;
        }

        if(pipes.finish != null) 
        {
            pipes.finish.InEvent(eLogicEventType.finish, this);
        }

        if(needToStartItems != null) 
        {
            foreach(LLogicItem li in needToStartItems)
            {
                // Only items still in prepared are launched, so running or ended items are not
                // restarted.
                if(li.curState == eState.prepared)
                   li.EventIn(eLogicEventType.launch, this);
            }
        }
        
        if(needToFinishItems != null) 
        {
            foreach(LLogicItem li in needToFinishItems)
            {
                // Items in delay, prepared or processed get a finish event; items already
                // finishing or ended are left alone.
                if(li.curState == eState.delay || li.curState == eState.prepared || 
                   li.curState == eState.processed)
                {
                    li.EventIn(eLogicEventType.finish, this);
                }
            }
        }
        
        ToState(LLogicItem.eState.finishing);
    }
    //==============================================================
    protected void OnDestroy()
    {
        // Destroying the item mid-dialog stops and destroys the dialog instance without firing any
        // pipe.
        if(curDialog != null) 
        {
            curDialog.StopDialog();
            GameObject.Destroy(curDialog.gameObject);
            curDialog = null;
        }
    }
}
