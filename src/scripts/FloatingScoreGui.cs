using UnityEngine;

/// <summary>
/// Class FloatingScoreGui is controll floating score - score text in the some coordinates.
/// </summary>
public class FloatingScoreGui : MonoBehaviour 
{	
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static FloatingScoreGui instance
	{
		// Resolves through GuiManager on every access, so this is null whenever GuiManager is
		// gone, and every ScoreGuiEntity call through it depends on that.
		get { return GuiManager.instance != null ? GuiManager.instance.floatingScoreGui : null;}
	}

	//////////////////////////////
	/// Class FloatingScoreGui/ScoreGuiEntity is helper for floating score processing. 
	//////////////////////////////
	private class ScoreGuiEntity : ListEntity
	{
		/// <summary>
		/// Reference to transform for score text. 
		/// </summary>
		private Transform	refTransform;
		
		/// <summary>
		/// Reference to renderer for score text. 
		/// </summary>
		private Renderer	refRender;

		/// <summary>
		/// Speed progress.
		/// </summary>
		private float		progress;
		/// <summary>
		/// Beginning position.
		/// </summary>
		private Vector3		begPos = Vector3.zero;
		/// <summary>
		/// Ending position.
		/// </summary>
		private Vector3		endPos = Vector3.zero;
		
		/// <summary>
		/// Constructor ScoreGuiEntity with parameters.
		/// </summary>
		public ScoreGuiEntity(Vector3 pos, Renderer objRender, Transform objTransform)
		{
			refRender = objRender;
			refTransform = objTransform;
			
			begPos = pos;
			// With the default scoreUp of (0, 200, 0), the text rises 200 units above its start
			// over its lifetime.
			endPos = pos + FloatingScoreGui.instance.scoreUp;
			progress = 0.0f;
			
			// Placing the text before the first SelfUpdate keeps it from showing one frame at the
			// prefab's own position.
			UpdatePos();
		}
		
		/// <summary>
		/// Update this instance. Overrides method Update from base class.
		/// </summary>
		protected override void SelfUpdate()
		{
			// With upSpeed 0.5 a text takes 2 seconds to reach progress 1.
			progress = Mathf.Clamp01(progress + Time.deltaTime 
					* FloatingScoreGui.instance.upSpeed);
			if (progress < 1.0f)
			{
				UpdatePos();
			}
			else
			{	
				// At progress 1 the entity is removed instead of being drawn at endPos.
				Stop();
			}
		}

		/// <summary>
		/// Stop this instance. 
		/// </summary>
		public void Stop()
		{
			// Unlinking happens before the destroy; Clear loops until the root is null and relies
			// on this removal.
			RemoveFromRoot(ref FloatingScoreGui.instance.rootScoreGui);
			if (refTransform != null)
			{
				GameObject.Destroy(refTransform.gameObject);
			}
		}

		/// <summary>
		/// Updates the position.
		/// </summary>
		private void UpdatePos()
		{
			refTransform.position = Vector3.Lerp(begPos, endPos, progress);

			if (refRender != null && progress > FloatingScoreGui.instance.maxAlphaProgress)
			{
				// Fading starts only past maxAlphaProgress. With 0.5 and progress 0.75,
				// hidingProgress is 0.5, halfway from maxAlpha to minAlpha.
				float hidingProgress = (progress - FloatingScoreGui.instance.maxAlphaProgress) 
					/ (1.0f - FloatingScoreGui.instance.maxAlphaProgress);
				// Reading material gives this renderer its own material copy, so each text fades
				// on its own.
				Color col = refRender.material.color;
				col.a = Mathf.Lerp(FloatingScoreGui.instance.maxAlpha, FloatingScoreGui.instance.minAlpha, 
					hidingProgress);
				refRender.material.color = col;
			}
		}
	}

	/// <summary>
	/// Root of scores.
	/// </summary>
	public ListEntity 	 	rootScoreGui;

	/// <summary>
	/// Maximum alpha. 
	/// </summary>
	public float			maxAlpha = 1.0f;
	/// <summary>
	/// Minimum alpha. 
	/// </summary>
	public float			minAlpha = 0.0f;
	/// <summary>
	/// Alpha progress which maximum. 
	/// </summary>
	public float			maxAlphaProgress = 0.5f;

	/// <summary>
	/// Up speed. 
	/// </summary>
	public float			upSpeed = 0.5f;
	/// <summary>
	/// Up position.
	/// </summary>
	public Vector3 			scoreUp = Vector3.up * 200.0f;
	
	/// <summary>
	/// The score gui prefab. 
	/// </summary>
	public TextMesh 		prefabScoreGui;

	/// <summary>
	/// Super score timeout. Less this value - more first kill will be joined. 
	/// </summary>
	public float			superScoreTimeout = 0.5f;
	/// <summary>
	/// Super score private timeout. 
	/// </summary>
	private float			superScoreTimeleft = -1.0f;
	/// <summary>
	/// Super score minimum. 
	/// </summary>
	public int				superScoreMin = 50;
	/// <summary>
	/// Super score maximum. 
	/// </summary>
	public int				superScoreMax = 200;
	/// <summary>
	/// Super score multiplier. 
	/// </summary>
	public float 			superScoreMul = 5.0f;
	/// <summary>
	/// Super score values. 
	/// </summary>
	public int				superScoreBoundValue = 100;

	public SoundSystem.SoundDescr[]	superScoreSounds = null;
	private int 			superScoreCount = 0;
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () 
	{
		if (rootScoreGui != null)
		{
			ListEntity.UpdateAll(rootScoreGui);
		}
		if (superScoreTimeleft >= 0.0f)
		{
			superScoreTimeleft -= Time.deltaTime;
			if (superScoreTimeleft <= 0.0f)
			{
				// A negative value means the combo window is closed.
				superScoreTimeleft = -1.0f;
			}
		}
	}
	
	/// <summary>
	/// Raises the destroy event.  
	/// </summary>
	void OnDestroy()
	{
		rootScoreGui = null;
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable()
	{
		Clear();
	}
	
	/// <summary>
	/// Adds the score in world.  
	/// </summary>
	/// <param name="worldPos">World position.</param>
	/// <param name="score">Score.</param>
	public void AddScoreInWorld(Vector3 worldPos, int score)
	{
        // While inactive the score is not added to GameStats either.
        if (!gameObject.active)   
        {
            return;
        }
		
		// Projects through the game camera to the screen, then back into the interface camera's
		// space.
		Vector3 guiPos = ExorcCamera.instance.refDefaultCamera.WorldToScreenPoint(worldPos);
		Vector3 newPos = ExorcCamera.instance.interfaceCamera.ScreenToWorldPoint(guiPos);
		newPos.z = 0.0f;
		
		AddScoreInGui(newPos, score);
	}
	
	/// <summary>
	/// Adds the score in gui.
	/// </summary>
	/// <param name="guiPos">Position on guiCamera.</param>
	/// <param name="score">Score.</param>
	public void AddScoreInGui(Vector3 guiPos, int score)
	{
        // With the window closed, the combo count restarts from this score.
        if (superScoreTimeleft < 0.0f)
        {
            superScoreCount = score;
        }
        else
        {
            superScoreCount += score;
            if (superScoreCount >= superScoreBoundValue)
            {
                // Only the score that crosses the bound is boosted. With the bound at 100, a count
                // of 70 and a score of 40, the total becomes 110 and the score becomes
                // clamp(floor(40 * 5), 50, 200) = 200.
                score = Mathf.Clamp(Mathf.FloorToInt((float)score * superScoreMul), superScoreMin, superScoreMax);
                SoundSystem.instance.PlaySoundFromList(superScoreSounds);
                superScoreCount = 0;
            }
        }
		// Each score reopens the window, so the combo holds while gaps stay under
		// superScoreTimeout.
		superScoreTimeleft = superScoreTimeout;
		GameStats.instance.AddScore(score);
		
		TextMesh scoreGui = (TextMesh)Instantiate(prefabScoreGui);
		scoreGui.transform.parent = transform;
		scoreGui.text = "+"+score+"sp";
		ScoreGuiEntity sge = new ScoreGuiEntity(guiPos, scoreGui.renderer, scoreGui.transform);
		sge.AddToRoot(ref rootScoreGui);
	}

    /// <summary>
    /// Clear this instance.
    /// </summary>
    public void Clear()
    {
        // Stop reaches the list through instance, which is null without GuiManager.
        if (GuiManager.instance == null)
        {
            return;
        }

        // The loop ends only because each Stop unlinks the current root.
        while(rootScoreGui != null)
        {
            ((ScoreGuiEntity)rootScoreGui).Stop();
        }
    }
}
