/*
 * Applies one step of scene setup: on launch it writes profile values, toggles GUI, buys listed
 * upgrades that are not yet owned and moves the camera. Update then waits for any delayed
 * viewpoint change, camera movement and zero-speed rotation to finish before the finish pipe
 * fires. A nonzero rotation speed is applied only when the step finishes.
 */
using System;

public class LWaveSetuper : LLogicItem
{
    [Serializable]
    public class DescrCommandPipes
    {
        public LCommandPipe finish;
        public LCommandPipe start;
    }
    
    public enum eGuiFlag
    {
        none,
        HideGui,
        ShowGui,
        chargeEnable,
        chargeDisable,
        magicEnable,
        magicDisable
    }
    
    [Serializable]
    public class CameraDescr
    {
        public CamViewpoint fromCamera;
        public CamViewpoint toCamera;
        public bool camRotate;
        public float rotateSpeed;
        public bool waitBounusCollection;
        public bool enemyRotate = true;
        
        /// <summary>
        /// Delay before moving to toCamera, used only when waitBounusCollection is set and the
        /// value is positive.
        /// </summary>
        public float delayTimeout = 1f;
        /// <summary>
        /// Runtime countdown; -1 means no delayed viewpoint change is pending.
        /// </summary>
        [NonSerialized]
        public float delayTimeleft = -1f;
    }
    
    [Serializable]
    public class ProfileSet
    {
        public ProfileData.eDataId id;
        public bool isNumber;
        public string val;
    }
    
    public DescrCommandPipes pipes;
    public CameraDescr cameraSetup;
    public eGuiFlag[] guiFlags;
    public string[] addUpgrades;
    public ProfileSet[] profileSets;
    
	public override void Launch()
	{
		ToState(eState.processed);
        
        if (profileSets != null)
        {
            foreach (ProfileSet ps in profileSets)
            {
                // A numeric entry is parsed with int.Parse, so a val that is not an integer throws
                // and stops the rest of Launch.
                if (ps.isNumber)
                {
                    ProfileData.instance.SetData(ps.id, int.Parse(ps.val));
                } else
                {
                    ProfileData.instance.SetData(ps.id, ps.val);
                }
            }
        }
        
        if (guiFlags != null)
        {
            foreach (eGuiFlag fl in guiFlags)
            {
                SetGuiFlag(fl);
            }
        }
        
        if (addUpgrades != null)
        {
            foreach (string id in addUpgrades)
            {
                UpgradeService.ItemDescribe item = UpgradeService.instance.FindItem(id);
                // Items already owned or not found are skipped, so relaunching does not buy twice.
                if (item != null && item.quantity == 0)
                {
                    UpgradeService.BuyItem(id);
                }
            }
        }

        // Camera control
        if (cameraSetup.camRotate && cameraSetup.rotateSpeed == 0f)
        {
            // Start camera rotate before change viewpoint
            CameraMoveControl.instance.SetCamRotation(0f, cameraSetup.enemyRotate);
        }
        
        // The move to fromCamera uses false and the later move to toCamera uses true.
        if (cameraSetup.fromCamera != null)
        {
            if (!CameraMoveControl.instance.IsCurrentViewpoint(cameraSetup.fromCamera))
            {
                CameraMoveControl.instance.ChangeToViewpoint(cameraSetup.fromCamera, false, 1f);
            }
        }
        
        // Reset so a delay from an earlier launch cannot carry over.
        cameraSetup.delayTimeleft = -1f;
        if (cameraSetup.toCamera != null)
        {
            if (!CameraMoveControl.instance.IsCurrentViewpoint(cameraSetup.toCamera))
            {
                if (cameraSetup.delayTimeout > 0f 
                    && cameraSetup.waitBounusCollection)
                {
                    cameraSetup.delayTimeleft = cameraSetup.delayTimeout;
                } else
                {
                    CameraMoveControl.instance.ChangeToViewpoint(cameraSetup.toCamera, true, 1f);
                }
            }
        }
        
        if (pipes.start != null)
        {
            pipes.start.InEvent(eLogicEventType.none, this);
        }
	}
    
	public override void ForceFinish()
	{
        FinishSetuper();
	}
	
	public override void EventIn(eLogicEventType evtype, ILogicItem fromItem)
	{
        switch (evtype)
        {
        case eLogicEventType.launch:
            Launch();
            break;
        case eLogicEventType.finish:
            FinishSetuper();
            break;
        }
	}
	
	private void Update()
	{
        switch (curState)
        {
        case eState.processed:
            
            // Camera delay logic
            if (cameraSetup.delayTimeleft >= 0f)
            {
                // When no bonuses remain the delay is cut to -1 and the viewpoint changes on this
                // frame.
                cameraSetup.delayTimeleft -= Timer.RealDelta;
                if (!BaseBonus.IsHaveBonuses)
                {
                    cameraSetup.delayTimeleft = -1f;
                }
                if (cameraSetup.delayTimeleft <= 0f)
                {
                    cameraSetup.delayTimeleft = -1f;
                    CameraMoveControl.instance.ChangeToViewpoint(cameraSetup.toCamera, true, 1f);
                }
            }
            
            // Finishes once no delay is pending and the camera is idle; a zero-speed rotation step
            // also waits for the rotation to stop.
            if (cameraSetup.delayTimeleft < 0f && !CameraMoveControl.IsBusy)
            {
                if (!cameraSetup.camRotate || cameraSetup.rotateSpeed != 0f
                    || !CameraMoveControl.instance.CamIsRotation)
                {
                    FinishSetuper();
                }
            }
            break;
        case eState.finishing:
            ToState(eState.end);
            break;
        }
	}
    
    /// <summary>
    /// The finish pipe fires before the state change, and a nonzero rotation speed is applied only
    /// here.
    /// </summary>
    private void FinishSetuper()
    {
        if (pipes.finish != null)
        {
            pipes.finish.InEvent(eLogicEventType.finish, this);
        }
        ToState(eState.finishing);
        
        if (cameraSetup.camRotate && cameraSetup.rotateSpeed != 0f)
        {
            CameraMoveControl.instance.SetCamRotation(cameraSetup.rotateSpeed, cameraSetup.enemyRotate);
        }
    }
    
    /// <summary>
    /// Only HideGui and ShowGui change anything here, by toggling the GUI manager; other flag
    /// values leave it as it is.
    /// </summary>
    private void SetGuiFlag(eGuiFlag fl)
    {
        switch (fl)
        {
        case eGuiFlag.HideGui:
            GuiManager.instance.ActivateManager(false);
            break;
        case eGuiFlag.ShowGui:
            GuiManager.instance.ActivateManager(true);
            break;
        }
    }
}
