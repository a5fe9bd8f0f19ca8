/*
 * Acts as the scene-wide game flow controller: a single instance, reachable through instance after
 * Awake, turns event types into screen changes, session setup and teardown, camera moves and pause
 * state. Start sends startMainScreen to itself, so the game opens on the main menu with the arena
 * cleared. Starting play goes through EnemesLaunch, which prepares the session and then switches
 * on player, GUI and wave generator. Going to the main menu, store or death screen goes through
 * EnemesReset and DeathCamera. Events can also be delayed: ResendEvent queues them in a linked
 * list that Update counts down each frame and delivers to the given listener.
 */
using UnityEngine;

public class MainEventProcessor : BaseEvent {
    /// <summary>
    /// Set in Awake to the instance that awoke last; null before any Awake has run.
    /// </summary>
    private static MainEventProcessor _singleton = null;
    public static MainEventProcessor instance { get { return MainEventProcessor._singleton;}}

    /// <summary>
    /// Ссылка на экран стартового меню.
    /// </summary>
    public BaseScreen mainMenuScreen = null;
    /// <summary>
    /// Ссылка на экран смерти играющего.
    /// </summary>
    public BaseScreen dieMenuScreen = null;
    /// <summary>
    /// Ссылка на экран паузы.
    /// </summary>
    public BaseScreen pauseScreen = null;

    //  ResendingList
    class ResendingEvent {
        /// <summary>
        /// One delayed event in a singly linked list whose head is owned by the caller and passed
        /// by ref; evtype and evparam are delivered unchanged to listener once timeout, in seconds,
        /// runs out.
        /// </summary>
        eBaseEventType evtype;
        string         evparam;
        BaseEvent      listener;
        float          timeout;

        public ResendingEvent next;

        /// <summary>
        /// Pushes the new node onto the front of the list, so the newest event is always the head.
        /// </summary>
        public ResendingEvent(eBaseEventType etype, string param, BaseEvent toListener, float time, ref ResendingEvent rootList) {
            evtype = etype;
            evparam = param;
            listener = toListener;
            timeout = time;
            next = rootList;
            rootList = this;
        }

        /// <summary>
        /// Unlinks the first node equal to removedE and clears its next; if the node is not in the
        /// list, nothing changes.
        /// </summary>
        public static void RemoveEvent(ResendingEvent removedE, ref ResendingEvent rootList) {
            ResendingEvent prevE = null;
            for (ResendingEvent e = rootList; e != null; e = e.next) {
                if(e == removedE) {
                    if (prevE == null) {
                        rootList = e.next;
                    } else {
                        prevE.next = e.next;
                    }
                    removedE.next = null;
                    break;
                } else {
                    prevE = e;
                }
            }
        }

        /// <summary>
        /// Counts timeout down by the frame time and fires once it reaches zero or less, returning
        /// true so the caller drops the node. Example: timeout 0.5 with frames of 0.2 gives 0.3,
        /// then 0.1, then -0.1, firing on the third call; a timeout of zero or below fires on the
        /// first call.
        /// </summary>
        public bool UpdateEvent() {
            timeout -= Time.deltaTime;
            if (timeout <= 0) {
                listener.Execute(this.evtype, this.evparam);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the list once per call, firing due events and unlinking them; prevE tracks the
        /// predecessor of the current node, so a fired node can be cut out while the walk goes on
        /// through its next, which is left intact.
        /// </summary>
        public static void UpdateList(ref ResendingEvent rootList) {
            ResendingEvent prevE = null;
            for (ResendingEvent e = rootList; e != null; e = e.next) {
                if (e.UpdateEvent()) {
                    // events queued by the listener were put before e
                    for (ResendingEvent q = rootList; q != e; q = q.next) {
                        // Rescanning from the head is needed because nodes pushed during Execute
                        // sit ahead of e and make the cached prevE stale; those new nodes are not
                        // visited in this pass.
                        prevE = q;
                    }
                    if (prevE == null) {
                        rootList = e.next;
                    } else {
                        prevE.next = e.next;
                    }
                } else { 
                    prevE = e;
                }
            }
        }
    }
    /// <summary>
    /// Head of the pending delayed-event list; null when nothing is queued.
    /// </summary>
    ResendingEvent rootResending = null;
    
    #region Unity flow
    void Awake() {
        _singleton = this;
        // Any delayed events queued before Awake are dropped.
        rootResending = null;
    }

	void Start() {
        Execute(eBaseEventType.startMainScreen);
	}
	
	void Update() {
        // Resending events processing:
        if (rootResending != null) {
            // Passed by ref so UpdateList can replace the head when the first node fires.
            ResendingEvent.UpdateList(ref rootResending); 
        }
	}
    #endregion

    /// <summary>
    /// Puts the arena into play. Session state is reset first via PrepareGameSession, menus are
    /// hidden, and the camera stops rotating. Player, GUI and waves are then switched on, leftover
    /// waves and enemies are released, and touch input goes to attack mode.
    /// </summary>
    void EnemesLaunch() {
		PrepareGameSession();
        if (mainMenuScreen != null) mainMenuScreen.ActivateScreen(false);
        if (dieMenuScreen != null) dieMenuScreen.ActivateScreen(false);
        
        CameraMoveControl.instance.SetCamRotation(0);
        PlayerController.instance.gameObject.SetActiveRecursively(true);
        GuiManager.instance.ActivateManager(true);
        WaveGenerator.instance.gameObject.SetActiveRecursively(true);
        WaveGenerator.instance.ReleaseAllWaves();
        EnemesManager.instance.ReleaseAllEnemes();
        TouchController.instance.SetState(TouchController.eState.attack);
    }

	void PrepareGameSession() {
		PlayerController.instance.StartSession();
		MagicManager.instance.PrepareToWork();
		GuiManager.instance.StartSession();
		GameStats.instance.StartSession();
	}

    /// <summary>
    /// Сброс всех врагов на арене и окружающие их действия.
    /// </summary>
    void EnemesReset(bool clearWave) {
        // true drops all waves, as startMainScreen and enterToStore pass; false calls WaveReset
        // instead, which is what startDieScreen passes.
        if (clearWave) {
            WaveGenerator.instance.ReleaseAllWaves();
        } else {
            WaveGenerator.instance.WaveReset();
        }
        WaveGenerator.instance.gameObject.SetActiveRecursively(false);
        MessageSystem.ResetAllMessages();
        EnemesManager.instance.ReleaseAllEnemes();
        if(GuiManager.instance != null) GuiManager.instance.ActivateManager(false);
        BaseBonus.RemoveAllBonuses();
    }

    /// <summary>
    /// Реакция игрока на входные запросы.
    /// </summary>
    public override void Execute(eBaseEventType etype, string param = null) {
        // Handles the event here first, then always forwards it to base.Execute. Cases that chain
        // to another type, such as endSingleLevel and restartLevel, call Execute recursively, so
        // base.Execute runs for both the inner and the outer type.
        switch(etype) {
        case eBaseEventType.startGame:
            WaveGenerator.instance.automaticWave = true;
            PlayerController.instance.isTapGiveGem = false;
            // When an offer is needed, only the offer screen opens here and EnemesLaunch is not
            // called; continueStartGame launches without that check.
            if (OfferScreen.IsNeedOffer) {
                OfferScreen.instance.ActivateScreen();
            } else {
                EnemesLaunch();
            }
            break;
        case eBaseEventType.continueStartGame:
            EnemesLaunch();
            break;
        case eBaseEventType.endSingleLevel:
            Execute(eBaseEventType.startDieScreen);
            break;

        case eBaseEventType.startMainScreen:
            // Все экраны на места
            EnemesReset(true);
            DeathCamera(true);
            Timer.GamePause = false;
            if (dieMenuScreen != null) dieMenuScreen.ActivateScreen(false);
            if (mainMenuScreen != null) mainMenuScreen.ActivateScreen(true);
            PlayerController.instance.gameObject.SetActiveRecursively(false);
            CameraMoveControl.instance.SetCamRotation(StartScreen.instance.backRotateSpeed);
            break;
        case eBaseEventType.enterToStore:
            // Same teardown as startMainScreen, except the main menu is left as it is and the
            // store screen, if present, opens instead.
            Timer.GamePause = false;
            EnemesReset(true);
            DeathCamera(true);
            if (dieMenuScreen != null) dieMenuScreen.ActivateScreen(false);
            PlayerController.instance.gameObject.SetActiveRecursively(false);
            CameraMoveControl.instance.SetCamRotation(StartScreen.instance.backRotateSpeed);
            if (StoreScreen.instance != null) StoreScreen.instance.ActivateScreen();
            break;
        case eBaseEventType.startDieScreen:
            // Passes false, so waves are reset rather than released, before the camera moves to a
            // death viewpoint and the task screen is shown.
            EnemesReset(false);
            DeathCamera(true);
            CameraMoveControl.instance.SetCamRotation(StartScreen.instance.backRotateSpeed);
            TaskScreen.ShowBeforeComplete();
            break;
        case eBaseEventType.restartLevel:
            // Stops camera rotation, then reruns the whole startGame path, including its offer
            // check.
            CameraMoveControl.instance.SetCamRotation(0);
            Execute(eBaseEventType.startGame);
            break;
        case eBaseEventType.cameraIncrement:
            CameraMoveControl.instance.CameraIndexStep(true);
            break;
        case eBaseEventType.cameraDecrement:
            CameraMoveControl.instance.CameraIndexStep(false);
            break;

        // These event types have no handling here and only reach base.Execute.
        case eBaseEventType.levelIncrement:
            break;
        case eBaseEventType.levelDecrement:
            break;
        case eBaseEventType.chargePowerUp:
            PlayerController.instance.OnPowerUp();
            break;
        case eBaseEventType.chargeFreeze:
            break;
        case eBaseEventType.chargeCast:
            GuiManager.instance.ChangeState(GuiManager.eState.cast);
            TouchController.instance.StartDrawSymbol(0);
            break;

        case eBaseEventType.chitTurnon:
            ChitMenu.DoActive(true);
            break;
        case eBaseEventType.chitTurnoff:
            ChitMenu.DoActive(false);
            break;

        case eBaseEventType.dialogAnswer:
            HelpAssist.instance.State = HelpAssist.EState.answered;
            break;

        case eBaseEventType.toNextLevel:
            break;

        case eBaseEventType.pauseStart:
            Timer.GamePause = true;
            // The pause screen is activated only if it is not already the active screen, so a
            // repeated pauseStart leaves it as it is; time is paused either way.
            if (pauseScreen != null && InterfaceManager.instance.curActiveScreen != pauseScreen) {
                pauseScreen.ActivateScreen();
            }
            break;
        case eBaseEventType.pauseContinue:
            Timer.GamePause = false;
            if (pauseScreen != null) {
                pauseScreen.ActivateScreen(false);
            }
            break;
        }
        base.Execute(etype, param);
    }

    public void ResendEvent(eBaseEventType etype, string param, BaseEvent toListener, float timeout) {
        // Queues etype and param for toListener. Delivery only happens inside this object's
        // Update, with timeout counted down by frame time.
        new ResendingEvent(etype, param, toListener, timeout, ref rootResending);
    }

    public void PostSession() {
        // Forwards the end of a session to the wave generator, stats, GUI and tutorial managers,
        // in that order.
        WaveGenerator.instance.PostSession();
        GameStats.instance.PostSession();
        GuiManager.instance.PostSession();
        TutorialManager.instance.PostSession();
    }

    /// <summary>
    /// Only isOn true does anything. If the current viewpoint is not 0, 2, 5, 6 or 7, one of those
    /// five is picked at random and the camera is sent there; otherwise the camera stays where it
    /// is.
    /// </summary>
    public void DeathCamera(bool isOn) {
        if (isOn) {
            int viewpointIndex = CameraMoveControl.instance.CurViewpointIndex;
            if (viewpointIndex != 0 && viewpointIndex != 2 && viewpointIndex != 5 && viewpointIndex != 6 && viewpointIndex != 7) {
                // Random.Range with int bounds excludes 5, giving 0 to 4, and 0 falls to default,
                // so each of the five viewpoints has an equal chance. Example: a roll of 3 picks
                // viewpoint 6.
                switch (Random.Range(0, 5)) {
                    case 1: viewpointIndex = 2; break;
                    case 2: viewpointIndex = 5; break;
                    case 3: viewpointIndex = 6; break;
                    case 4: viewpointIndex = 7; break;
                    default: viewpointIndex = 0; break;
                }
                CameraMoveControl.instance.ChangeToViewpoint(CameraMoveControl.instance.viewPoints[viewpointIndex], true, 5);

            }
        }
        
    }
}
