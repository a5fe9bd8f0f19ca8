/*
 * Turns raw Unity touches into one tracked touch per frame and acts on it according to the
 * controller state: slicing and tapping enemies in attack, drawing spell symbols in drawSymbol,
 * and driving a fatality marker. Update first calls TouchDataStartFrame to pick the followed
 * finger and set its phase, then runs the branch for curState, then TouchDataEndFrame moves the
 * phase on. Hittable entities and tap zones register into two intrusive linked lists through the
 * static Registry methods, and MakeSlice, MakeTouching and CheckForTraceSkip walk those lists.
 * SetState pairs ExitStateTo for the old state with entry work for the new one, such as the time
 * scale added for symbol drawing.
 */
using System;
using UnityEngine;

public class TouchController : MonoBehaviour
{
    #region SUBSTRUCTURE
    /// <summary>
    /// Top-level mode read by Update; only attack, drawSymbol and fatality get per-frame handling
    /// there, while the other values only track the touch phase.
    /// </summary>
    public enum eState
    {
        none        = 0,
        disabled    = 1,
        inInterface = 2,
        attack      = 3,
        drawSymbol  = 4,
        fatality    = 5
    }

    /// <summary>
    /// Restricts which slices and taps reach entities; it is checked by ValidateFilter and reset to
    /// none whenever the controller enters attack.
    /// </summary>
    public enum eHitFilter
    {
        none          = 0,
        onlyCharge    = 1,
        disableHit    = 2,
        onlyTap       = 3,
    }

    /// <summary>
    /// Single tracked touch kept across frames; its phase goes from start through move frames to
    /// end, and TouchDataEndFrame then sets it back to none.
    /// </summary>
    public class TouchData
    {
        public enum TouchState
        {
            none  = 0,
            start = 1,
            move  = 2,
            end   = 3
        }

        /// <summary>
        /// Counts finished attack touches; incremented at the end of EndAttackTouch.
        /// </summary>
        public int        touchNumber  = 0;
        /// <summary>
        /// Bumped at each touch start and each time a move opens a new slice segment, so an entity
        /// already hit in one segment is skipped until the number changes.
        /// </summary>
        public int        sliceNumber  = 0;
        public TouchState state        = TouchState.none;
        public Vector2    prevPos      = Vector2.zero;
        public Vector2    curPos       = Vector2.zero;
        /// <summary>
        /// Vector of the segment that last opened a new slice number, in screen pixels and not
        /// normalized; zero at touch start.
        /// </summary>
        public Vector2    prevDir      = Vector2.zero;
        /// <summary>
        /// Becomes true once one frame's movement exceeds minSlideDistance and stays true until the
        /// next start.
        /// </summary>
        public bool       isSliced     = false;
        /// <summary>
        /// False when the touch began on a tap zone, and in that case no slice or trail is made for
        /// the touch.
        /// </summary>
        public bool       showTrail    = false;
    }

    /// <summary>
    /// When hitProxy is set, entities hit by slices or taps are passed to HitOn instead of
    /// receiving HitEvent.
    /// </summary>
    public interface IHitProxy
    {
        bool HitOn(ITouchEntity touchEntity);
    }
    #endregion
    #region EXTERNAL_DATA
    /// <summary>
    /// Distance in screen pixels from the touch start that must be covered before the overall slice
    /// direction is fixed.
    /// </summary>
    private const float generalSliceDist = 30.0f;
    public EffectManager.FxDescribe tapFx;
    public DarkenScreen darkScreen;
    #endregion
    #region STATIC_PROPERTIES
    /// <summary>
    /// Set in Awake; while it is null the static registration methods only log a warning.
    /// </summary>
    private static TouchController _singleton = null;
    public  static TouchController instance  { get { return _singleton; } }
    #endregion
    #region COMPONENT_CASH
    /// <summary>
    /// Head of a singly linked list chained through ITouchEntity.next, with the newest registration
    /// first.
    /// </summary>
    private ITouchEntity rootEntity    = null;
    /// <summary>
    /// Head of the tap zone list; StartTouch is called only on this head, with rays for both
    /// cameras.
    /// </summary>
    private ITouchZone   rootTapZone   = null;
    /// <summary>
    /// Zone that captured the current touch, if any; it receives MoveTouch on each move frame and
    /// EndTouch when the touch ends or leaves it.
    /// </summary>
    private ITouchZone   curTouchedZone = null;
    #endregion
    #region PARAMETERS
    private eHitFilter   curHitFilter  = eHitFilter.none;
    private IHitProxy    curHitProxy   = null;
    private TouchData    touchData     = null;
    /// <summary>
    /// Assigning this directly skips the ExitStateTo and entry steps that SetState performs.
    /// </summary>
    public  eState       curState      = eState.disabled;

    /// <summary>
    /// Enemy that auto-tap keeps hitting while no finger is down; cleared at each touch start, by a
    /// long slice, or once the enemy is gone, dead or not vulnerable.
    /// </summary>
    [NonSerialized]
    public BaseEnemy     lastTapEnemy  = null;
    //slicing params
    public  float        minChangeDistance  = 1.0f;
    /// <summary>
    /// Screen pixels a touch must move in one frame to count as sliced; scaled once in Start by
    /// screen height.
    /// </summary>
    public  float        minSlideDistance   = 10.0f;
    //general directed slicing
    private bool         generalSliceDefined = false;
    /// <summary>
    /// The start position of the touch and, once fixed, the normalized overall slice direction read
    /// through GeneralSliceDir.
    /// </summary>
    private Vector2      generalStartPos    = Vector2.zero;
    private Vector2      generalSliceDir    = Vector2.zero;
    //try to identify symbol
    private bool         symbolIsDrawing    = false;
    private Vector2      lastDrawPoint      = Vector2.zero;
    public  float        drawMinLength      = 20.0f;
    public  float        interSymbolDelay   = 0.5f;
    /// <summary>
    /// Id returned by Timer.AddTimeScale on entering drawSymbol; ExitStateTo removes the time scale
    /// with it.
    /// </summary>
    private int          symbolSlowMoId     = -1;
    /// <summary>
    /// Seconds of real time left before leaving drawSymbol after a cast was recognised; -1 means no
    /// countdown.
    /// </summary>
    private float        nextSymbolDelay    = -1;
    /// <summary>
    /// Incremented for each shown symbol and stepped back when the chain fails validation.
    /// </summary>
    private int          symbolIndex        = 0; //index for symbol array
    private MagicManager.eSpell  magicCastId = MagicManager.eSpell.none;
    //slice repeat action
    private int          lastTouchIndex     = -1;
    /// <summary>
    /// A held, unsliced touch repeats taps: first after touchRepeatDelay, then at
    /// touchRepeatPeriod, shrinking by touchRepeatDecrement per repeat down to
    /// touchRepeatPeriodMin.
    /// </summary>
    public  float        touchRepeatPeriod  = 0.2f;
    public  float        touchRepeatDelay   = 0.4f;
    public  float        touchRepeatDecrement = 0.01f;
    public  float        touchRepeatPeriodMin = 0.1f;
    /// <summary>
    /// Time left until the next repeat tap, and the interval the following repeat will use; both
    /// stay -1 until a touch starts.
    /// </summary>
    private float        touchRepeatTimeleft = -1;
    private float        touchRepeatTimeout  = -1;
    //autoTapOn
    public  float        autoTapPeriod      = 0.16f;
    /// <summary>
    /// Viewport-space length above which an ending slice cancels auto-tap on lastTapEnemy.
    /// </summary>
    public  float        minLenForAutoTap   = 0.1f;
    private float        autoTapTimeleft    = -1;
    
    //fatality ssections
    private FatalityMarker _fatalityMarker          = null;
    /// <summary>
    /// Only one marker exists at a time; it is checked at each attack touch start and cleared once
    /// its final mode completes.
    /// </summary>
    public  FatalityMarker fatalityMarker           { get { return _fatalityMarker; } }

    public float fatTouchFactor = 0.05f;

    //tap invalidate
    public  float tapDisableTimeout = 0.16f;
    /// <summary>
    /// -1 when no tap block is active; otherwise counts down with Timer.AbsoluteDelta in Update.
    /// </summary>
    private float tapDisableTimeleft  = -1;
    #endregion
    #region EXTERNAL_INTERFACES
    public eState       State      { get { return curState; } }

    public eHitFilter   hitFilter
    {
        get { return curHitFilter; }
        set { curHitFilter = value; }
    }

    public IHitProxy    hitProxy
    {
        get { return curHitProxy; }
        set { curHitProxy = value; }
    }

    /// <summary>
    /// True only while the finger is moving and has passed the slide threshold, so it is false on
    /// the end frame.
    /// </summary>
    public bool         IsSliced             { get { return touchData.state == TouchData.TouchState.move && touchData.isSliced; } }
    public int          SliceNumber          { get { return touchData.sliceNumber; } }
    public int          TouchNumber          { get { return touchData.touchNumber; } }
    public bool         IsGeneralSlice       { get { return IsSliced && generalSliceDefined; } }
    /// <summary>
    /// Zero until the touch has moved generalSliceDist pixels from where it started.
    /// </summary>
    public Vector2      GeneralSliceDir      { get { return IsGeneralSlice ? generalSliceDir : (Vector2)Vector3.zero; } }
    #endregion
    #region METHODS
    /// <summary>
    /// Sets the singleton before any Start runs, since the static registration methods drop entries
    /// while it is null.
    /// </summary>
    private void Awake()
    {
        _singleton        = this;
        touchData         = new TouchData();
        touchData.sliceNumber = 0;
        touchData.state = TouchData.TouchState.none;
    }

    private void Start()
    {
        // Scales the threshold to screen height against a 768-pixel reference, e.g. 10 becomes 20
        // on a 1536-pixel-high camera.
        minSlideDistance *= ExorcCamera.instance.camera.pixelHeight / 768.0f;
    }

    /// <summary>
    /// Closes an attack touch: an unsliced touch becomes one tap unless a tap block is running, a
    /// sliced touch longer than minLenForAutoTap in viewport units drops auto-tap, and the captured
    /// zone, trail, combo and stats are finished. Does nothing outside attack.
    /// </summary>
    private void EndAttackTouch()
    {
        if(curState == eState.attack)
        {
            if(!touchData.isSliced)
            {
                // not allow tap touches whith no slice
                if(tapDisableTimeleft < 0.0f)
                {
                    // Blocks further taps for tapDisableTimeout seconds, so with the default 0.16
                    // two tap endings 0.1 s apart produce a single tap.
                    tapDisableTimeleft = tapDisableTimeout;
                    MakeTouching(touchData.curPos);
                }
            }
            else
            {
                // Viewport coordinates run from 0 to 1, so with minLenForAutoTap at 0.1 a slice
                // covering more than a tenth of the view (squared length above 0.01) ends
                // auto-tap.
                float len = (ExorcCamera.instance.refDefaultCamera.ScreenToViewportPoint(generalStartPos) - ExorcCamera.instance.refDefaultCamera.ScreenToViewportPoint(touchData.curPos)).sqrMagnitude;
                if(len > minLenForAutoTap * minLenForAutoTap)
                {
                    lastTapEnemy = null;
                }
            }

            if(curTouchedZone != null)
            {
                curTouchedZone.EndTouch();
                curTouchedZone = null;
            }
            ComboSystem.instance.RegistrateDirection();
            
            TrailManager.MarkFinish(0);
            GameStats.instance.EndSlice();
            PlayerController.instance.ResetWoundTimeout();
            touchData.touchNumber += 1;
        }
    }

    /// <summary>
    /// While input is disabled the touch is reset to none every frame and nothing else runs, so a
    /// touch in progress gets no end handling.
    /// </summary>
    private void Update()
    {
        if(InterfaceManager.instance == null||InterfaceManager.instance.disableInput)
        {
            touchData.state = TouchData.TouchState.none;
            return;
        }

        // Must run first: it fixes this frame's phase and position, which every state branch
        // reads.
        TouchDataStartFrame(touchData);
        if(tapDisableTimeleft >= 0.0f)
        {
            tapDisableTimeleft -= Timer.AbsoluteDelta;
            if(tapDisableTimeleft <= 0.0f) tapDisableTimeleft = -1.0f;
        }
        switch(curState)
        {
        case eState.attack:
            // The marker is updated on every attack frame; once Update reports done in its final
            // mode, the marker is finished and released.
            if(_fatalityMarker != null)
            {
                if(_fatalityMarker.Update())
                {
                    if(_fatalityMarker.IsFinalMod)
                    {
                        _fatalityMarker.FinishMarker();
                        _fatalityMarker = null;
                    }
                }
            }

            if(touchData.state == TouchData.TouchState.start)
            {
                if(darkScreen != null)
                {
                    darkScreen.StartNewTouch();
                }
                GameStats.instance.StartSlice();

                generalSliceDefined = false;
                generalStartPos = touchData.curPos;

                // A touch that starts on a tap zone hands the touch to the zone and shows no
                // trail, which also keeps slicing off for this touch.
                touchData.showTrail = !CheckForTraceSkip();

                if(_fatalityMarker != null)
                {
                        _fatalityMarker.CheckHit(touchData);
                }

                // Arms the repeat-tap timer; with the defaults the first repeat comes 0.4 s after
                // touch start.
                touchRepeatTimeleft  = touchRepeatDelay;
                touchRepeatTimeout   = touchRepeatPeriod;
            }
            else if(touchData.state == TouchData.TouchState.move)
            {
                if(curTouchedZone != null)
                {
                    // Zones on the interface layer are ray-cast through the interface camera, all
                    // others through the main camera.
                    Ray currentRay = ((MonoBehaviour)curTouchedZone).gameObject.layer != BaseTapZone.interfaceLayer ? ExorcCamera.instance.camera.ScreenPointToRay(touchData.curPos) : ExorcCamera.instance.interfaceCamera.ScreenPointToRay(touchData.curPos);
                    // A zone returning false has lost the touch and is released at once.
                    if(!curTouchedZone.MoveTouch(currentRay))
                    {
                        curTouchedZone.EndTouch();
                        curTouchedZone = null;
                    }
                }
                
                // Slices and trails come only from touches not captured by a zone; a still or slow
                // finger falls through to repeat taps.
                if(touchData.isSliced && touchData.showTrail)
                {
                    MakeSlice(touchData.prevPos, touchData.curPos);
                    TrailManager.AddTrail(touchData.prevPos, touchData.curPos, 0);
                }
                else if(touchRepeatTimeleft >= 0.0f)
                {
                    // With the defaults, taps come at 0.4 s, then after 0.2, 0.19, 0.18 and so on
                    // down to 0.1; this timer uses scaled Time.deltaTime, unlike the others here.
                    touchRepeatTimeleft -= Time.deltaTime;
                    
                    if(touchRepeatTimeleft <= 0.0f)
                    {
                        touchRepeatTimeleft = touchRepeatTimeout;
                        touchRepeatTimeout -= touchRepeatDecrement;
                        if(touchRepeatTimeout < touchRepeatPeriodMin) touchRepeatTimeout = touchRepeatPeriodMin;
                        MakeTouching(touchData.curPos);
                    }
                }


                //general slice dir computing
                if(!generalSliceDefined)
                {
                    // Re-measured from the start point on each move frame until the finger is 30
                    // pixels away, then normalized and kept for the rest of the touch.
                    generalSliceDir = touchData.curPos - generalStartPos;
                    if(generalSliceDir.sqrMagnitude >= generalSliceDist * generalSliceDist)
                    {
                        generalSliceDefined = true;
                        generalSliceDir.Normalize();
                    }
                }                
            }
            else if(touchData.state == TouchData.TouchState.end)
            {
                EndAttackTouch();
            }
            break;

        case eState.drawSymbol:
            // While a zone holds the touch, symbol drawing is paused and only the zone's end is
            // handled.
            if(curTouchedZone == null)
            {
                if(touchData.state == TouchData.TouchState.start)
                {
                    // A stroke starting on a zone gives the zone the touch, ends that touch at
                    // once and returns to attack.
                    if(CheckForTraceSkip())
                    {
                        curTouchedZone.EndTouch();
                        curTouchedZone = null;
                        SetState(eState.attack);
                    }
                    else
                        DrawSymbolUpdate();
                }            
                else
                {
                    DrawSymbolUpdate();
                }

                if(touchData.state == TouchData.TouchState.move)
                {
                    TrailManager.AddTrail(touchData.prevPos, touchData.curPos, 0);
                }
                else if(touchData.state == TouchData.TouchState.end)
                {
                    TrailManager.ClearTrail(); 
                }
            }
            else if(touchData.state == TouchData.TouchState.end)
            {
                curTouchedZone.EndTouch();
                curTouchedZone = null;
            }
            break;

        case eState.fatality:
            // With no marker, fatality has nothing to drive and falls back to attack in this
            // frame.
            if(_fatalityMarker == null)
            {
                SetState(eState.attack);
            }
            else if(_fatalityMarker.UpdateIn())
            {
                if(_fatalityMarker.IsFinalMod)
                {
                    _fatalityMarker.FinishMarker();
                    _fatalityMarker = null;
                }
            }
            break;
        }

        // Runs after the state branch so that end frames are seen as end before becoming none.
        TouchDataEndFrame(touchData);
    }

    /// <summary>
    /// Advances symbol drawing by one frame: the countdown and any pending cast decide forceExit, a
    /// lifted finger forces identification, strokes add points to the current symbol, and
    /// identification either extends the chain toward a cast or marks the last symbol as rejected.
    /// </summary>
    private void DrawSymbolUpdate()
    {
        bool forceExit = false;
        bool forceIdentify = false;
        #region SLOWMO_TEMPORIZATOR_UPDATE
        if(nextSymbolDelay >= 0.0f)
        {
            // Once the delay after a recognised cast runs out the mode exits, and ExitStateTo then
            // makes the cast.
            nextSymbolDelay -= Timer.RealDelta;
            if(nextSymbolDelay <= 0.0f)
            {
                nextSymbolDelay = -1.0f;
                if(magicCastId != MagicManager.eSpell.none)
                    forceExit = true;
            }
        }
        else if(!symbolIsDrawing && magicCastId != MagicManager.eSpell.none)
        {
            // A pending cast with no stroke in progress leads to identification and exit in this
            // frame.
            forceExit = true;
            forceIdentify = true;
        }
        
        if(touchData.state == TouchData.TouchState.end)
        {
            if(symbolIsDrawing) 
                forceIdentify = true;
        }
        #endregion
        #region TOUCH_PROCESS
        switch(touchData.state)
        {
	        case TouchData.TouchState.start:
                // A new stroke cancels the countdown, so the chain can still be extended after a
                // cast was recognised.
                nextSymbolDelay = -1;
	            if(!symbolIsDrawing)
                {
                    symbolIsDrawing = true;
                    SymbolBase.instance.ClearCurrentSymbol();
                    lastDrawPoint = touchData.curPos;
	            }
	            break;

	        case TouchData.TouchState.move:
	        case TouchData.TouchState.end:
	            if(symbolIsDrawing)
                {
                    float len = (touchData.curPos - lastDrawPoint).sqrMagnitude;
                    // Points are stored only once the finger is at least drawMinLength pixels from
                    // the last stored point; with 20, a 15-pixel move adds nothing until the
                    // finger gets 5 pixels further.
                    if(len >= drawMinLength * drawMinLength)
                    {
	                    SymbolBase.instance.AddPointToSimbol(lastDrawPoint, touchData.curPos);
	                    lastDrawPoint = touchData.curPos;
                    }

                    if(touchData.state == TouchData.TouchState.end)
                    {
                        symbolIsDrawing = false;
                    }
	            }
	            break;
        }
        #endregion
        #region SYMBOL_IDENTIFICATION
        if(forceIdentify)
        {
            SymbolBase.instance.FinalizeSymbol();
	        string sid = SymbolBase.instance.IdentifySymbol();
            if(!SymbolBase.instance.IsEmptySymbol)
            {
                // Shows the symbol in the next slot; a true result ends the mode.
                if(SymbolBase.instance.ShowDrawingSymbol(symbolIndex++, sid, 20.0f))
                    forceExit = true;
                SymbolBase.instance.ClearCurrentSymbol();
                SymbolBase.instance.ArrangeSymbols(symbolIndex);
                //append symbol to combo-chain
                if(sid != null && ValidateSymbol())
                {
                    // A valid chain may still name no spell; only a real spell starts the exit
                    // countdown.
                    magicCastId = SymbolBase.instance.IdentifyCast();
                    if(magicCastId != MagicManager.eSpell.none)
                        nextSymbolDelay = interSymbolDelay;
                }
                else
                {
                    // A rejected symbol gives back its slot index and is tinted yellow, so the
                    // next shown symbol reuses that slot.
                    symbolIndex--;
                    SymbolBase.instance.userSymbols[symbolIndex].SetColor(new Color(1.0f, 1.0f, 0.2f));
                }
            }
        }
        #endregion

        if(forceExit)
            SetState(eState.attack);
    }

    /// <summary>
    /// Joins the ids of the shown symbols with "+", stopping at the first inactive slot and
    /// skipping slots with no id, so ids A and B give "A+B", then asks MagicManager whether that
    /// chain is allowed; with no ids it returns false.
    /// </summary>
    private bool ValidateSymbol()
    {
        string symbols = string.Empty;
        for( int i = 0; i < SymbolBase.instance.userSymbols.Length; ++i )
        {
            if( !SymbolBase.instance.userSymbols[i].gameObject.active )
                break;
            
            if( SymbolBase.instance.userSymbols[i].symbolId != null )
            {
                if( symbols.Length > 0)
                    symbols += "+";
                symbols += SymbolBase.instance.userSymbols[i].symbolId;
            }
        }
        
        if(symbols.Length == 0)
            return false;
        
        return MagicManager.instance.ValidateSymbolChain(symbols);
    }

    /// <summary>
    /// Chooses which finger to follow and sets the phase: a newly begun finger always takes over,
    /// otherwise the tracked moving or stationary finger goes on; switching fingers ends the old
    /// attack touch and starts a new one.
    /// </summary>
    private void TouchDataStartFrame(TouchData touch)
    {
        if(Input.touchCount == 0)
        {
            if(touch.state    != TouchData.TouchState.none) touch.state = TouchData.TouchState.end;
            lastTouchIndex = -1;

        }
        else
        {
            int firstBeg = -1;
            int firstUpd = -1;
            for(int i = 0; i < Input.touchCount; ++i)
            {
                if(Input.touches[i].phase == TouchPhase.Began)
                {
                    firstBeg = i;
                    continue;
                }

                if(Input.touches[i].phase != TouchPhase.Stationary && Input.touches[i].phase != TouchPhase.Moved)
                    continue;

                // Once firstUpd equals the tracked index, later fingers no longer replace it:
                // tracking 0 with fingers 0 and 1 moving keeps 0, and if the tracked finger is
                // absent the last updated finger is chosen.
                if(firstUpd == -1 || firstUpd != lastTouchIndex)
                {
                    firstUpd = i;
                }
            }

            if(firstBeg != -1)
            {
                // Ending the old touch here lets a second finger start a fresh slice without a
                // lifted frame in between.
                if(touch.state != TouchData.TouchState.none)
                    EndAttackTouch();

                touch.state = TouchData.TouchState.start;
                lastTouchIndex = firstBeg;
            }
            else if(firstUpd != -1)
            {
                if(lastTouchIndex != firstUpd)
                {
                    if(touch.state != TouchData.TouchState.none)
                        EndAttackTouch();
                    touch.state = TouchData.TouchState.start;
                    lastTouchIndex = firstUpd;
                }
                else if(touch.state == TouchData.TouchState.none)
                     touch.state = TouchData.TouchState.start;
                else touch.state = TouchData.TouchState.move;
            }
            else
            {
                // Fingers that are all ending or cancelled count as a lift.
                if(touch.state != TouchData.TouchState.none) touch.state = TouchData.TouchState.end;
                lastTouchIndex = -1;
            }
        }
        
        // The position keeps its last value when no finger is tracked, so end frames use the final
        // finger position.
        if(lastTouchIndex != -1)
            touch.curPos = Input.touches[lastTouchIndex].position;

        switch(touch.state)
        {
        case TouchData.TouchState.start:
            // A new slice number at each start lets entities hit during the previous touch be hit
            // again.
            touch.sliceNumber += 1;
            touch.isSliced  = false;
            touch.prevPos   = touch.curPos;
            touch.prevDir   = Vector2.zero;
            touch.showTrail = false;
            lastTapEnemy    = null;

            autoTapTimeleft = autoTapPeriod;
            break;

        case TouchData.TouchState.move:
        case TouchData.TouchState.end:
            Vector2 dir = touch.curPos - touch.prevPos;
            float len = dir.sqrMagnitude;
            // The movement in one frame must exceed minSlideDistance; at 10 pixels, a 6-pixel step
            // neither slices nor opens a segment.
            if(len > minSlideDistance * minSlideDistance)
            {
                // The vectors are not normalized, so this is a raw pixel dot product: prevDir is
                // zero at the start, giving 0 and always opening a segment on the first qualifying
                // move, and after that only steps nearly perpendicular to or against the previous
                // segment open one.
                if(Vector2.Dot(touch.prevDir, dir) < 0.86f)
                {
                    touch.prevDir = dir;
                    touch.sliceNumber += 1;
                    // Closing the trail at a turn makes each segment its own trail piece.
                    if(touch.isSliced) TrailManager.MarkFinish(0);
                }
             
                touch.isSliced = true;
            }
            break;

        default:
            // With no finger down, auto-tap synthesizes a start frame on lastTapEnemy every
            // autoTapPeriod seconds of real time while the enemy stays registered, alive and
            // vulnerable.
            if(lastTapEnemy != null)
            {
                if(EnemesManager.instance.IsHaveEnemy(lastTapEnemy) && lastTapEnemy.IsAlive() && lastTapEnemy.IsVulnerability() && autoTapTimeleft > 0.0f)
                {
                    autoTapTimeleft -= Timer.RealDelta;
                    if(autoTapTimeleft <= 0.0f)
                    {
                        autoTapTimeleft = autoTapPeriod;
                        // The next frame has no finger, so this start becomes end and
                        // EndAttackTouch turns it into a tap at AutoTapPos.
                        touch.state     = TouchData.TouchState.start;
                        touch.curPos    = lastTapEnemy.AutoTapPos;
                        touch.sliceNumber += 1;
                        touch.isSliced  = false;
                        touch.prevPos   = touch.curPos;
                        touch.prevDir   = Vector2.zero;
                        touch.showTrail = false;
                        //add scores in world space
                        FloatingScoreGui.instance.AddScoreInWorld(lastTapEnemy.colliderCenter, 5);
                    }
                }
                else
                {
                    lastTapEnemy = null;
                }
            }
            break;
        }
    }

    private void TouchDataEndFrame(TouchData touch)
    {
        if(touch.state == TouchData.TouchState.none)
            return;


        if(touch.state == TouchData.TouchState.end)
        {
            touch.state = TouchData.TouchState.none;
        }
        else
        {
            // Storing the position makes the next frame's movement a per-frame step.
            touch.prevPos = touch.curPos;
        }
    }

    /// <summary>
    /// Offers the touch to the tap zones through both cameras and keeps the zone that accepts it;
    /// returns true when one did.
    /// </summary>
    private bool CheckForTraceSkip()
    {
        curTouchedZone = null;
        if(rootTapZone != null)
        {
            Ray currentRay        = ExorcCamera.instance.camera.ScreenPointToRay(touchData.curPos);
            Ray interfaceRay      = ExorcCamera.instance.interfaceCamera.ScreenPointToRay(touchData.curPos);
            curTouchedZone        = rootTapZone.StartTouch(currentRay, interfaceRay);
        }
        return curTouchedZone != null;
    }

    /// <summary>
    /// Runs ExitStateTo while curState still names the old state, then the entry work, and only
    /// then stores the new state; asking for the current state does nothing.
    /// </summary>
    public void SetState(eState newState)
    {
        if(curState != newState)
        {
            ExitStateTo(newState);

            switch( newState )
            {
            case eState.disabled:
            case eState.inInterface:
	            break;
            case eState.fatality:
	            break;
	        case eState.attack:
                hitFilter = eHitFilter.none;
	            break;

	        case eState.drawSymbol:
                symbolIndex = 0;
                magicCastId = MagicManager.eSpell.none;
                nextSymbolDelay = -1;
                // Adds a time scale entry for the length of symbol mode; ExitStateTo needs its id
                // to remove it.
                symbolSlowMoId = Timer.instance.AddTimeScale(0.0f, -1, MagicManager.instance.magicModeTimescale);
                SymbolBase.instance.ClearCurrentSymbol();
                TrailManager.ClearTrail();
                TrailManager.instance.ChangeTrailType("magic");
	            break;
            }
            
            curState = newState;
        }
    }

    /// <summary>
    /// Leaving drawSymbol casts any recognised spell, fades the symbols, removes the time scale and
    /// returns the GUI to attack; the other states have no exit work.
    /// </summary>
    private void ExitStateTo(eState newState)
    {
        switch(curState)
        {
        case eState.disabled:
        case eState.inInterface:
	    case eState.attack:
        case eState.fatality:
            //нихуя не делаем
            break;
	    case eState.drawSymbol:
            if(magicCastId != MagicManager.eSpell.none)
                MagicManager.instance.MakeCast(magicCastId);
            SymbolBase.instance.FadeSymbols(0.7f);
            Timer.instance.DelTimeScale(symbolSlowMoId);
            GuiManager.instance.ChangeState(GuiManager.eState.attack);
	        break;
        }
    }

    /// <summary>
    /// Pushes onto the head of the entity list, so later registrations are visited first; a call
    /// made before the controller's Awake only logs a warning and the entity is not added.
    /// </summary>
    public static void RegistryTouchEntity(ITouchEntity entity)
    {
        if(_singleton != null)
        {
            entity.next = _singleton.rootEntity;
            _singleton.rootEntity = entity;
        }
        else
        {
            Debug.LogWarning(Time.time + ": Cant Touch Controller for RegistryTouchEntity " + entity);
        }
    }

    /// <summary>
    /// Unlinks the first matching node; an entity that is not in the list is ignored.
    /// </summary>
    public static void UnregistryTouchEntity(ITouchEntity entity)
    {
        if(_singleton != null)
        {
            ITouchEntity curEntity = _singleton.rootEntity;
            ITouchEntity preEntity = null;
            while(curEntity != null)
            {
                if(curEntity == entity)
                {
                    break;
                }
                preEntity  =  curEntity;
                curEntity  =  curEntity.next;
            }
            if(curEntity != null)
            {
                if(preEntity == null)
                {
                    _singleton.rootEntity     = curEntity.next;
                }
                else
                {
                    preEntity.next            = curEntity.next;
                }
            }
        }
    }

    public static void RegistryTapZone(ITouchZone zone)
    {
        if(_singleton != null)
        {
            zone.next = _singleton.rootTapZone;
            _singleton.rootTapZone = zone;
        }
        else
        {
            Debug.LogWarning(Time.time + ": Cant Touch Controller for RegistryTapZone " + zone);
        }
    }

    /// <summary>
    /// Unlinks the first matching zone and clears its next link; a zone that is not in the list is
    /// ignored.
    /// </summary>
    public static void UnregistryTapZone(ITouchZone zone)
    {
        if(_singleton != null)
        {
            ITouchZone curZone = _singleton.rootTapZone;
            ITouchZone preZone = null;
            while(curZone != null)
            {
                if(curZone == zone)
                {
                    break;
                }
                preZone  =  curZone;
                curZone  =  curZone.next;
            }
            if(curZone != null)
            {
                if(preZone == null)
                {
                    _singleton.rootTapZone     = curZone.next;
                }
                else
                {
                    preZone.next            = curZone.next;
                }
                curZone.next = null;
            }
        }
    }

    /// <summary>
    /// Returns whether the current filter lets a hit through: onlyCharge needs a powered slice,
    /// disableHit blocks every hit, and onlyTap blocks while the touch is sliced.
    /// </summary>
    private bool ValidateFilter()
    {
        bool passed = true;
        switch(curHitFilter)
        {
        case eHitFilter.none:
            break;
        case eHitFilter.onlyCharge:
            if(!PlayerController.instance.slicePower.SliceIsPower)
            {
                passed = false;
            }
            break;
        case eHitFilter.disableHit:
            passed = false;
            break;
        case eHitFilter.onlyTap:
            if(IsSliced)
                passed = false;
            break;
        }
        return passed;
    }

    /// <summary>
    /// Hits each slide-capable entity whose SliceNumber differs from the current one and whose
    /// Slide accepts the rays of the previous and current frame, then stamps it so that one segment
    /// hits it once. The rays come from the stored touch positions through this object's camera.
    /// </summary>
    private void MakeSlice(Vector2 prevPos, Vector2 pos)
    {
        Ray prevRay           = camera.ScreenPointToRay(touchData.prevPos);
        Ray curRay            = camera.ScreenPointToRay(touchData.curPos);
        ComboSystem.instance.RegistrateDirection();
        if(curHitFilter == eHitFilter.none || ValidateFilter())
        {
	        ITouchEntity currentEntity     = rootEntity;
	        while(currentEntity != null)
	        {
	            if(!currentEntity.IsSlide())
	            {
	                currentEntity = currentEntity.next;
	                continue;
	            }
	            if(currentEntity.SliceNumber == touchData.sliceNumber)
	            {
	                currentEntity = currentEntity.next;
	                continue;
	            }
	            if(currentEntity.Slide(prevRay, curRay))
	            {
	                currentEntity.SliceNumber = touchData.sliceNumber;
	                if(curHitProxy != null)
	                {
                        curHitProxy.HitOn(currentEntity);
                    }
                    else
                    {
                        currentEntity.HitEvent(true);
                    }
                }
	            currentEntity = currentEntity.next;
	        }
	    }
        // The charge-hit tutorial step is cleared by any powered slice frame, even one that hit
        // nothing.
        if(TutorialManager.instance.waitChargeHit)
        {
            if(PlayerController.instance.slicePower.SliceIsPower)
            {
                TutorialManager.instance.waitChargeHit = false;
            }
        }
        // An active power-up drains by the frame delta on every slicing frame.
        if(PlayerController.instance.IsOnPowerUp())
        {
            PlayerController.instance.ReducePowerUp(Timer.Delta);
        }
    }

    /// <summary>
    /// Tap counterpart of MakeSlice: entities take a single ray, there is no slice-number guard,
    /// hits get HitEvent(false), and a tap effect is spawned when tapFx has a prefab.
    /// </summary>
    private void MakeTouching(Vector2 pos)
    {
        if(curHitFilter == eHitFilter.none || ValidateFilter())
        {
	        Ray currentRay        = this.camera.ScreenPointToRay(pos);
	        ITouchEntity currentEntity     = rootEntity;
	        while(currentEntity != null)
	        {
	            if(!currentEntity.IsTouch())
	            {
	                currentEntity = currentEntity.next;
	                continue;
	            }
	            if(currentEntity.Touch(currentRay))
	            {
	                if(curHitProxy != null)
	                {
                        curHitProxy.HitOn(currentEntity);
                    }
                    else
                    {
                        currentEntity.HitEvent(false);
                    }
                }
	            currentEntity = currentEntity.next;
	        }
            if(tapFx.prefab != null)
            {
                // Converted through the interface camera with z flattened to 0, so the effect sits
                // on the interface plane.
                Vector3 fxPos     = ExorcCamera.instance.interfaceCamera.ScreenToWorldPoint(pos);
                fxPos.z  = 0;
                EffectManager.instance.CreateEffect(tapFx, fxPos, Vector3.forward);
            }
        }
    }

    /// <summary>
    /// Maps the last slice segment to world space by projecting the screen origin and prevDir at
    /// camDist and normalizing the difference; before any segment exists it returns zero.
    /// </summary>
    public Vector3 GetSlideDirection(float camDist)
    {
        Vector3 prevPt = Vector3.zero;
        prevPt.z  = camDist;
        Vector3 nextPt = touchData.prevDir;
        nextPt.z = camDist;
        prevPt = this.camera.ScreenToWorldPoint(prevPt);
        nextPt = this.camera.ScreenToWorldPoint(nextPt);
        return (nextPt - prevPt).normalized;
    }

    public Vector3 GetLastPoint(float camDist)
    {
        Vector3 tPt = touchData.curPos;
        tPt.z  = camDist;
        return this.camera.ScreenToWorldPoint(tPt);
    }

    /// <summary>
    /// Resets stroke tracking before entering drawSymbol so the next start frame begins a fresh
    /// stroke.
    /// </summary>
    public void StartDrawSymbol(float timeout, string requaredSymbol = null)
    {
        symbolIsDrawing = false;
        SetState(eState.drawSymbol);
    }
    #endregion

    #region FATALITY_METHODS
    /// <summary>
    /// Ignored while a marker already exists; creating one may also start the fatality tap
    /// tutorial.
    /// </summary>
    public void CreateFatalityMark(BaseEnemy e)
    {
        if(_fatalityMarker != null)
            return;

        _fatalityMarker = new FatalityMarker(e);

        if(TutorialManager.instance.IsNeedFatalityTapTutor)
        {
            TutorialManager.instance.StartFatalityTapTutorial(e);
        }
    }

    public void FatalityModOn()
    {
        if(_fatalityMarker == null)
            return;

        SetState(eState.fatality);
    }

    /// <summary>
    /// Phase views for other components; IsTouch is false on the end frame.
    /// </summary>
    public bool IsTouchBeg { get { return touchData.state == TouchData.TouchState.start; } }
    public bool IsTouchEnd { get { return touchData.state == TouchData.TouchState.end; } }
    public bool IsTouch    { get { return touchData.state == TouchData.TouchState.start || touchData.state == TouchData.TouchState.move; } }
    public Vector2 TouchPos { get { return touchData.curPos; } }
    #endregion

}
