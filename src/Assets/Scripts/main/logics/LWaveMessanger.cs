/*
 * Shows one localized message as a logic step: Launch sends it to the message system and fires the
 * start pipe, Update waits until the message system is no longer busy, then the finish pipe is
 * fired and the state moves to finishing and, on the next frame, end.
 */
using System;

public class LWaveMessanger : LLogicItem
{
    [Serializable]
    public class DescrCommandPipes
    {
        public LCommandPipe finish;
        public LCommandPipe start;
    }

    public DescrCommandPipes pipes;
    
    public string msgParam;
    public string msgStr = "Wave index";
    public MessageSystem.eMessage msgType = MessageSystem.eMessage.wave;
    
	public override void Launch()
	{
		ToState(eState.processed);
        
        // The default key "Wave index" is filled with the current wave number as its parameter.
        if (!string.IsNullOrEmpty(msgStr) &&
            string.Compare(msgStr, "Wave index") == 0)
        {
            msgParam = string.Empty + WaveGenerator.instance.curWaveNum;
        }
        string msg = string.IsNullOrEmpty(msgParam)? LocService.GetLocString(msgStr): LocService.GetLocString(msgStr, msgParam);
        MessageSystem.instance.LaunchMessage(msg, msgType);
        
        if (pipes.start != null)
        {
            pipes.start.InEvent(eLogicEventType.none, this);
        }
	}
    
	public override void ForceFinish()
	{
        FinishMessanger();
	}
	
	public override void EventIn(eLogicEventType evtype, ILogicItem fromItem)
	{
        switch (evtype)
        {
        case eLogicEventType.launch:
            Launch();
            break;
        case eLogicEventType.finish:
            // External finish is ignored unless the message is still showing, so the finish pipe
            // fires only once.
            if (curState == eState.processed)
            {
                FinishMessanger();
            }
            break;
        }
	}
	
	private void Update()
	{		
        switch (curState)
        {
        case eState.processed:
            if (!MessageSystem.isBusy)
            {
                 FinishMessanger();
            }
            break;
        // Finishing lasts one frame before end.
        case eState.finishing:
            ToState(eState.end);
            break;
        }
	}
    
    private void FinishMessanger()
    {
        if (pipes.finish != null)
        {
            pipes.finish.InEvent(eLogicEventType.finish, this);
        }
        ToState(eState.finishing);
    }
}
