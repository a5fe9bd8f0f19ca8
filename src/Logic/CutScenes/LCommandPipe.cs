/*
 * Event relay between logic items. InEvent passes an incoming event to a chained pipe, can wait
 * until enough inputs arrive, can replace the event type, and then delivers it to every item in
 * outItems. The nested ProgressPipe ties a progress threshold to a pipe and launches that pipe
 * once when reported progress reaches the threshold.
 */
using System;
using UnityEngine;

public class LCommandPipe : MonoBehaviour, ICommandPipe 
{
    [Serializable] public class ProgressPipe 
    {
        public float progressBound;
        public LCommandPipe  pipe;

        //==============================================================
        public void ProgressUpdate(float newProgress)
        {
            if(newProgress >= progressBound)
            {
                if(pipe != null)
                {
                    pipe.InEvent(eLogicEventType.launch, null);
                }
                // Raising the bound to 2 makes the pipe fire once, because the progress reported
                // in this code stays at or below 1. It also stops FindByProgress from matching
                // this entry again.
                progressBound = 2f;
            }
        }

        //==============================================================
        static public LCommandPipe FindByProgress(float progress, ProgressPipe[] list)
        {
            if(list == null) return null;

            foreach(var p in list)
            {
                if(Mathf.Approximately(p.progressBound, progress))
                  return p.pipe;
            }
            return null;
        }

        //==============================================================
        static public void ProgressUpdate(float progress, ProgressPipe[] list)
        {
            if(list == null) return;
            
            foreach(var p in list)
            {
                p.ProgressUpdate(progress);
            }
        }

        //==============================================================
        static public LCommandPipe AddProgressPipe(float progressVal, GameObject go, ref ProgressPipe[] list)
        {
            // The array is rebuilt one element longer and written back through ref. The new pipe
            // is added as a component on go and is set to send launch.
            int n = (list != null) ? list.Length : 0;
            ProgressPipe[] newlist = new ProgressPipe[n+1];
            for(int i = 0; i < n; i++)
                newlist[i] = list[i]; 

            newlist[n] = new ProgressPipe();
            newlist[n].progressBound = progressVal;
            newlist[n].pipe = go.AddComponent<LCommandPipe>();
            newlist[n].pipe.outCommand = eLogicEventType.launch; 
            newlist[n].pipe.condition  = eCondition.none;
            list = newlist;

            return newlist[n].pipe;
        }
    }


    public enum eCondition 
    {
        none,
        or,
        and
    }


    public eLogicEventType                 outCommand;
    public LLogicItem[]                    outItems;
    public eCondition                      condition  = eCondition.none;
    public int                             inputQuantity = 1;
    /// <summary>
    /// Counts inputs received under the and condition. It is never reset, so once the threshold is
    /// reached every later input passes straight through.
    /// </summary>
    private int                            activeInputQ  = 0;

    public LCommandPipe                    chainedPipe;
    
    private void Awake()
    {
        activeInputQ = 0;
    }

    public virtual void InEvent(eLogicEventType evtype, ILogicItem fromItem)
    {
        if(chainedPipe != null)
        {
            // The chained pipe gets the original event type, before the and check and before
            // outCommand replaces it.
            chainedPipe.InEvent(evtype, fromItem);
        }

        if(inputQuantity > 1 && condition == eCondition.and)
        {
            // For example, with inputQuantity 3 the first two inputs return here and the third
            // passes with activeInputQ at 3. The or and none conditions let every input pass.
            if(++activeInputQ < inputQuantity)
              return;
        }

        // An outCommand of none keeps the incoming type; any other value overrides it, so one pipe
        // can turn a finish into a launch.
        if(outCommand!= eLogicEventType.none)
        {
            evtype = outCommand;
        }

        if(outItems != null)
            foreach(var item in outItems) 
            {
                item.EventIn(evtype, fromItem);
            }
        else
        {
            Debug.LogWarning(Time.time +": CommandPipe have not out items. " + this);
        }
    }

    //===================================================================
    public virtual void RegistryOut(ILogicItem toItem)
    {
        int n = (outItems != null) ? outItems.Length : 0;
        var newOutArray = new LLogicItem[n+1];
        for(int i = 0; i < n; i++)
            newOutArray[i] = outItems[i];
        newOutArray[n] = toItem as LLogicItem;
        outItems = newOutArray;
    }


}
