/*
 * Drives the end-of-session results screen. Launch posts the session and fills in the kill, time
 * and gem texts. It starts the delayed panels, stamps, activated objects and a score counter that
 * runs from 0 to the session score, and it stores a new record when the score beats the saved one.
 * ScreenUpdate ticks those widgets every frame, shows TaskGui once headerDelay has passed, and
 * handles the new-record effects. After newRecordDelay the effects start, and from then on the
 * score text pulses in color and scale. EndScreen hides TaskGui, finishes the stamps and removes
 * the looping record sound before the base teardown.
 */
using UnityEngine;

public class CompleteScreen : BaseScreen
{
	public PopupWithDelay[]	panels;
	public StampObjWithDelay[]	stampObjects;
	
	public CounterNumDelayed	countScore;
	
	public ActivableObjectDelayed[] activatedList;
	
	public TextMesh			textKill;
	public TextMesh			textTime;
	public TextMesh			textGems;
	public TextMesh			textRecord;
	
	public float			headerDelay = 1.0f;		// delay before show header-task widget
	/// <summary>
	/// Countdown to showing TaskGui; set to -1 once it fires so that it fires only once.
	/// </summary>
	private float			headerTimeout = 0.0f;
	
	// timer, watches new record period
	public float			newRecordDelay = 5.0f;
	/// <summary>
	/// Countdown before the record effects; -1 switches ScreenUpdate from waiting to pulsing.
	/// </summary>
	private float			newRecordTimeleft = 5.0f;
	
	// state is new record
	private bool			isNewRecord = false;
		
	// properties of color for dynamic changing color and size of score-text
	public Color			newRecordColMin = Color.black;
	public Color			newRecordColMax = Color.white;
	public Vector3 			newRecordScaleMin = new Vector3(1.0f, 1.5f, 1.0f);
	public Vector3 			newRecordScaleMax = new Vector3(1.2f, 1.8f, 1.2f);
	public float 			recordColorSpeed = 5.0f;
	
	
	// caches
	public GameObject		objNewRecordFx;
	public SoundSystem.SoundDescr	newRecordSound;
	
	private Material		scoreMaterial = null;
	/// <summary>
	/// Pulse phase, kept in [0, 2) by UpdateBestRecord.
	/// </summary>
	private float			scoreMatColTime = 0.0f;
	private ISoundEntity	newRecordSnd = null;
	
	protected override void Launch ()
	{
		base.Launch ();
		
		TestController.instance.ValidateBuild();
		
		// send stats
		MainEventProcessor.instance.PostSession();
		
		// set rewards
		if (textKill != null) {
			textKill.text = string.Empty + GameStats.instance.EnemesKillCount;
		}
		if (textTime != null) {
			textTime.text = Timer.TimeString(GuiManager.instance.SessionTimeInt);
		}
		if (textGems != null) {
			textGems.text = string.Empty + GameStats.instance.SessionGems;
		}
	
		// start panels
		if (panels != null) {
			foreach (PopupWithDelay curPanel in panels) {
				if (curPanel != null) {
					curPanel.Start ();
				}
			}
		}		
		
		if (stampObjects != null) {
			foreach (StampObjWithDelay curObject in stampObjects) {
				if (curObject != null) {
					curObject.Start();
				}
			}
		}
	
		
		int newScore = GameStats.instance.SessionScore;
		if (countScore != null) {
			countScore.Start(0, newScore);
		}
		
		isNewRecord = false;
		newRecordTimeleft = newRecordDelay;
		
		// The displayed record is the larger of the stored record and this session's score.
		int recordScore = ProfileData.instance.GetIntData(ProfileData.eDataId.@record);
		if (recordScore < newScore) {
			recordScore = newScore;
			
			isNewRecord = true;
			ProfileData.instance.SetData(ProfileData.eDataId.@record, newScore);
			// A second record, read with index -1, is raised and the "TotalScore" leaderboard is
			// posted only when the new score also beats it.
			if (ProfileData.instance.GetIntData(-1, ProfileData.eDataId.@record) < newScore) {
				ProfileData.instance.SetData(-1, ProfileData.eDataId.@record, newScore);
				
				GCManager.SetLeaderboardScore("TotalScore", newScore);
			}
		}
		
		if (textRecord != null) {
			textRecord.text = string.Empty + recordScore;
		}
		
		if (objNewRecordFx != null) {
			// Kept hidden until StartBestRecord runs after newRecordDelay.
			objNewRecordFx.SetActiveRecursively(false);
		}
		
		// activate all another objects
		if (activatedList != null) {
			foreach(ActivableObjectDelayed curObject in activatedList) {
				if (curObject != null) {
					curObject.Start();
				}
			}
		}
		
		// Arms the header countdown that ScreenUpdate consumes.
		headerTimeout = headerDelay;
	}
	
	protected override void ScreenUpdate()
	{
		base.ScreenUpdate();
		
		if (panels != null) {
			foreach (PopupWithDelay curPanel in panels) {
				curPanel.Update ();
			}
		}
		
		if (stampObjects != null) {
			foreach (StampObjWithDelay curStamp in stampObjects) {
				curStamp.Update();
			}
		}
		
		if (activatedList != null) {
			foreach(ActivableObjectDelayed curObject in activatedList) {
				if (curObject != null) {
					curObject.Update ();
				}
			}
		}
		
		// Example: with headerDelay 1.0 and 0.4 s frames the value goes 0.6, then 0.2, then -0.2,
		// so TaskGui activates on the third frame. A delay of 0 fires on the first frame.
		if (headerTimeout >= 0) {
			headerTimeout -= Timer.AbsoluteDelta;
			if (headerTimeout <= 0) {
				headerTimeout = -1;
				
				TaskGui.instance.Activate(true);
			}
		}
		
		if (countScore != null) {
			countScore.Update();
		}
		
		// new record
		if (isNewRecord) {
			
			// waiting before launch effect `new record`
			if (newRecordTimeleft >= 0) {
				newRecordTimeleft -= Timer.AbsoluteDelta;
				// Reaching zero starts the effects once; afterwards the else branch runs every
				// frame.
				if (newRecordTimeleft <= 0) {
					newRecordTimeleft = -1;
					
					StartBestRecord();
				}
			}
			// update new record effects
			else {
				UpdateBestRecord();
			}
		}
	}
	
	void StartBestRecord()
	{
		// start visual `new record` particle
		if (objNewRecordFx != null) {
			objNewRecordFx.SetActiveRecursively(true);
			
			// Clear followed by Play restarts each child particle system with no leftover
			// particles.
			ParticleSystem[] particles = objNewRecordFx.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem curParticle in particles) {
				curParticle.Clear();
				curParticle.Play();
			}
			
			objNewRecordFx.SetActiveRecursively(false);
			objNewRecordFx.SetActiveRecursively(true);
		}
		
		// cache material for change color of counted-score
		scoreMaterial = countScore.counter.textRef.renderer.material;
		
		// start `new record` sound
		if (newRecordSound.clip != null) {
			// With no clip set, newRecordSnd stays null and the loop flag below is skipped.
			newRecordSnd = SoundSystem.instance.PlaySound(newRecordSound);
		}
		if (newRecordSnd != null) {
			newRecordSnd.loop = true;
		}
	}
	
	void UpdateBestRecord()
	{
		// update color and scale
		scoreMatColTime += Timer.AbsoluteDelta * recordColorSpeed;
		// Wrapping at 2 keeps PingPong's two half-cycles. Example: speed 5 with 0.1 s frames adds
		// 0.5 per frame, so a phase of 1.5 gives t = 0.5 on the way back down from the max color
		// and scale.
		if (scoreMatColTime > 2.0f) {
			scoreMatColTime -= 2.0f;
		}
		
		float t = Mathf.PingPong(scoreMatColTime, 1.0f);
		
		Color newCol = Color.Lerp(newRecordColMin, newRecordColMax, t);
		countScore.counter.textRef.transform.localScale = Vector3.Lerp(newRecordScaleMin, newRecordScaleMax, t);
		
		scoreMaterial.color = newCol;
	}
	
	protected override void EndScreen()
	{
		// Cleanup happens before base.EndScreen, which is called last.
		TaskGui.instance.Activate(false);
		
		if (stampObjects != null) {
			foreach (StampObjWithDelay curStamp in stampObjects) {
				if (curStamp != null) {
					curStamp.Finish();
				}
			}
		}
		
		// Removes the sound, which was set to loop, and clears the reference so a later EndScreen
		// skips it.
		if (newRecordSnd != null) {
			SoundSystem.instance.RemoveSound(newRecordSnd);
			newRecordSnd = null;
		}
		
		base.EndScreen();
	}
}
