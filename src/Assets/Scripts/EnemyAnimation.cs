/*
 * Wraps an enemy model's legacy Animation component so callers can start a main clip, lay timed
 * overlay clips on top of it, and queue clips to play one after another. Settings made through
 * ConfigNextAnimation apply only to the next StartAnimation call, which then resets them in
 * FinalizeStart. Overlays are kept in a singly linked list of BlendAnimation nodes. Update counts
 * each overlay down, fades it out when its time ends, and unlinks and stops it once its weight
 * reaches zero. Update also runs the optional animation timeout and, when the component stops
 * playing, moves the chain on and starts the next queued clip.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

#region EnemyAnimation

public class EnemyAnimation
	{
	/// <summary>
	/// Default fade time, used for crossfades and for fading overlays out.
	/// </summary>
	private const float defBlendTimeout = 0.1f;

	/// <summary>
	/// One overlay clip in the list. timeLeft first holds how long the overlay plays, and after
	/// BlendOut it holds the fade duration.
	/// </summary>
	class BlendAnimation
		{
		public string aniName;
		public float timeLeft = -1;
		public bool blendOut;
		public BlendAnimation next;

		/// <summary>
		/// Pushes the new node onto the front of the list passed by reference, so the newest
		/// overlay is always the head.
		/// </summary>
		public BlendAnimation(ref BlendAnimation root, string name, float timeout)
			{
			aniName = name;
			timeLeft = timeout;
			blendOut = false;
			next = root;
			root = this;
			}

		/// <summary>
		/// Returns false once the remaining time reaches zero. For example, timeLeft 0.05 with a
		/// deltaTime of 0.05 gives 0 and returns false.
		/// </summary>
		public bool Update()
			{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0)
				return false;
			return true;
			}

		/// <summary>
		/// Starts fading the clip to weight 0 and reuses timeLeft as the fade duration.
		/// </summary>
		public void BlendOut(Animation refAni, float timeOut)
			{
			blendOut = true;
			refAni.Blend(aniName, 0.0f, timeOut);
			timeLeft = timeOut;
			}
		}

	/// <summary>
	/// Chooses which one-shot setting ConfigNextAnimation changes; param is read by setStartTime,
	/// setBlendTimeout and animationTimeout.
	/// </summary>
	public enum eConfigFlag
		{
		skipBlending,
		takeStartTimeFromCurrent,
		setStartTime,
		forceBlendWithCurrent,
		setBlendTimeout,
		animationTimeout,
		};

	private BaseEnemy refEnemy;
	private Animation refAnimation;

	private bool skipAnimBlending = false;
	/// <summary>
	/// -1 means no start time; StartAnimation applies only values above zero.
	/// </summary>
	private float animStartTime = -1;
	private float blendTimeout = defBlendTimeout;
	/// <summary>
	/// A negative value means no timeout. Otherwise Update counts it down in seconds with
	/// Timer.Delta and stops every clip when it runs out.
	/// </summary>
	private float animationTimeout = -1;

	private string curAniName = null;
	/// <summary>
	/// Clip remembered by SetStartAnimation for the parameterless StartAnimation.
	/// </summary>
	private string aniForStart;

	private BlendAnimation rootBlend = null;

	//--------------------------------------
	class AnimationChain
		{
		public string aniName;
		public AnimationChain next;
		public float timeout = -1;
		}
	/// <summary>
	/// Head of the clip queue. The head is treated as the clip already playing, and IsPlaying
	/// reports true while the queue is non-empty.
	/// </summary>
	private AnimationChain rootAnimChain = null;
	//--------------------------------------

	public EnemyAnimation(BaseEnemy enemy)
		{
		refEnemy = enemy;
		if (enemy != null)
			refAnimation = enemy.ModelAnim;
		skipAnimBlending = false;
		animStartTime = -1;
		animationTimeout = -1;
		curAniName = null;
		rootBlend = null;
		}

	//----------------
	public bool IsBlended
		{
		get
			{
			return rootBlend != null;
			}
		}
	//----------------
	public bool IsPlaying
		{
		get
			{
			if (refAnimation == null)
				return false;
			// A pending chain counts as playing, even in the frame between two queued clips.
			if (rootAnimChain != null)
				return true;
			return refAnimation.isPlaying;
			}
		}
	//-------------------------------------------------------   
	public string CurrentClipName
		{
		get
			{
			return curAniName;
			}
		}
	//-------------------------------------------------------     
	public void AddAnimChain(string aniName, float timeout = -1)
		{
		// Walks to the tail so clips play in the order they were added. Appending to an empty
		// chain does not start the clip.
		AnimationChain root = rootAnimChain;
		if (root != null)
			while (root.next != null)
				root = root.next;
		AnimationChain newChain = new AnimationChain();
		newChain.aniName = aniName;
		newChain.timeout = timeout;
		newChain.next = null;
		if (root != null)
			root.next = newChain;
		else
			rootAnimChain = newChain;
		}
	public void ClearAnimChain()
		{
		rootAnimChain = null;
		}
	//-------------------------------------------------------
	public void ClearAllBlends()
		{
		rootBlend = null;
		}
	//-------------------------------------------------------
	public float GetAnimationLength(string aniName)
		{
		if (refAnimation == null)
			return 0.0f;
		// The indexer gives null for an unknown clip name, which is reported here as length 0.
		AnimationState aniState = refAnimation[aniName];
		if (aniState == null)
			return 0.0f;
		return aniState.length;
		}
	//-------------------------------------------------------
	public void ConfigNextAnimation(eConfigFlag flag, float param = 0.0f)
		{
		switch (flag)
			{
			case eConfigFlag.skipBlending:
				skipAnimBlending = true;
				break;
			case eConfigFlag.setStartTime:
				animStartTime = param;
				break;
			case eConfigFlag.takeStartTimeFromCurrent:
				// Copies the current clip's time so the next clip starts at the same point.
				if (curAniName != null)
					animStartTime = refAnimation[curAniName].time;
				break;
			case eConfigFlag.forceBlendWithCurrent:
				break;
			case eConfigFlag.setBlendTimeout:
				blendTimeout = param;
				break;
			case eConfigFlag.animationTimeout:
				animationTimeout = param;
				break;
			}
		}
	//-------------------------------------------------------
	public void AddBlend(string aniName, float timeout, float fadeTime, bool sync, bool blendOutAll)
		{
		// If an overlay with this name already exists, the method returns without adding one. With
		// blendOutAll, any overlays ahead of that match have already been faded out by then.
		BlendAnimation blendPtr = rootBlend;
		while (blendPtr != null)
			{
			if (blendPtr.aniName == aniName)
				return;
			if (blendOutAll == true)
				blendPtr.BlendOut(refAnimation, defBlendTimeout);
			blendPtr = blendPtr.next;
			}

		// A negative timeout means the overlay lasts one full clip length.
		if (timeout < 0)
			timeout = refAnimation[aniName].length;

		// Rewinds the clip so the overlay starts from its beginning.
		refAnimation[aniName].time = 0;

		BlendAnimation newBlend = new BlendAnimation(ref rootBlend, aniName, timeout);
		refAnimation.Blend(newBlend.aniName, 1.0f, fadeTime);
		// sync overrides the rewind with the main clip's current time.
		if (sync == true && curAniName != null)
			{
			refAnimation[aniName].time = refAnimation[curAniName].time;
			}
		}
	//-------------------------------------------------------
	public void SetStartAnimation(string startAniName)
		{
		aniForStart = startAniName;
		}
	//-------------------------------------------------------
	public void StartAnimation()
		{
		if (aniForStart != null)
			StartAnimation(aniForStart);
		}
	//-------------------------------------------------------
	public void StartAnimation(string aniName)
		{
		if (aniName == null)
			return;
		if (refAnimation == null)
			{
			Debug.LogWarning(Time.time + ": " + this + " Model animation is null");
			FinalizeStart();
			return;
			}
		if (refAnimation[aniName] != null)
			{
			// With skipBlending the clip plays at once. If something is already playing it
			// crossfades, and otherwise it blends up to weight 1; both use blendTimeout.
			if (skipAnimBlending)
				refAnimation.Play(aniName);
			else if (refAnimation.isPlaying)
				refAnimation.CrossFade(aniName, blendTimeout);
			else
				refAnimation.Blend(aniName, 1.0f, blendTimeout);
			if (animStartTime > 0.0f)
				refAnimation[aniName].time = animStartTime;
			curAniName = aniName;
			}
		else
			{
			Debug.LogWarning(Time.time + ": " + this + " Model animation \"" + aniName + "\" is null");
			// For a missing clip, an enemy state that is waiting on the animation is released and
			// given a 0.5 s timeout if it has none.
			if (refEnemy != null && refEnemy.stateConditions.waitAnim == true)
				{
				refEnemy.stateConditions.waitAnim = false;
				if (refEnemy.stateConditions.timeout < 0)
					refEnemy.stateConditions.timeout = 0.5f;
				}
			curAniName = null;
			}
		// Reset runs before the chain step so the timeout taken from the chain survives.
		FinalizeStart();
		if (rootAnimChain != null)
			{
			// Drops queue entries until one matches the started name. For example, a queue of A,
			// B, C started with "B" leaves B, C and takes B's timeout; with no match the queue
			// ends empty.
			while (rootAnimChain != null)
				{
				if (string.Compare(rootAnimChain.aniName, aniName) == 0)
					break;
				rootAnimChain = rootAnimChain.next;
				}
			if (rootAnimChain != null)
				animationTimeout = rootAnimChain.timeout;
			}
		}
	//-------------------------------------------------------
	public float GetCurTimeNormalized()
		{
		// Returns 1 when nothing is playing, so callers read the clip as finished.
		if (refAnimation == null)
			return 1.0f;
		if (refAnimation.isPlaying == false)
			return 1.0f;
		if (curAniName == null)
			return 1.0f;
		return refAnimation[curAniName].normalizedTime;
		}
	//-------------------------------------------------------
	public float CurTime
		{
		get
			{
			if (refAnimation == null)
				return 1.0f;
			if (refAnimation.isPlaying == false)
				return 1.0f;
			if (curAniName == null)
				return 1.0f;
			return refAnimation[curAniName].time;
			}
		}
	//-------------------------------------------------------
	public float CurLength
		{
		get
			{
			if (refAnimation == null)
				return 0.0f;
			if (curAniName == null)
				return 0.0f;
			return refAnimation[curAniName].length;
			}
		}
	//-------------------------------------------------------
	public void Update()
		{
		if (rootBlend != null)
			{
			BlendAnimation prevBlend = null;
			BlendAnimation updBlend = rootBlend;

			while (updBlend != null)
				{
				bool deleteMe = false;
				// When an overlay's time runs out, the first pass starts its fade. Later passes
				// delete it only when the weight is exactly 0, and until then it is checked again
				// each frame.
				if (updBlend.Update() == false)
					{
					if (updBlend.blendOut == true)
						{
						if (refAnimation[updBlend.aniName].weight == 0.0f)
							deleteMe = true;
						}
					else
						updBlend.BlendOut(refAnimation, defBlendTimeout);
					}

				// prevBlend stays on the last kept node, so unlinking works at the head and in the
				// middle of the list.
				if (deleteMe == true)
					{
					if (prevBlend == null)
						rootBlend = updBlend.next;
					else
						prevBlend.next = updBlend.next;
					refAnimation.Stop(updBlend.aniName);
					}
				else
					prevBlend = updBlend;
				updBlend = updBlend.next;
				}
			}

		if (animationTimeout >= 0)
			{
			animationTimeout -= Timer.Delta;
			if (animationTimeout <= 0)
				{
				animationTimeout = -1;
				refAnimation.Stop();
				}
			}
		// Once playback stops, the finished head is dropped and the next entry is started.
		if (rootAnimChain != null && refAnimation.isPlaying == false)
			{
			rootAnimChain = rootAnimChain.next;
			if (rootAnimChain != null)
				StartAnimation(rootAnimChain.aniName);
			}
		}
	//-------------------------------------------------------
	private void FinalizeStart()
		{
		// Clears every one-shot setting from ConfigNextAnimation.
		skipAnimBlending = false;
		animStartTime = -1;
		blendTimeout = defBlendTimeout;
		animationTimeout = -1;
		}
	//-------------------------------------------------------
	//-------------------------------------------------------   
	public bool IsHaveAni(string aniName)
		  {
		  if (refAnimation == null)
			  return false;
		  if (refAnimation[aniName] == null)
			  return false;
		  return true;
		  }
	//-------------------------------------------------------
	//-------------------------------------------------------
	public void PlayAnimationOnChild(string boneName, string aniName, int aniLayer)
		{
		if (refAnimation == null)
			return;
		AnimationState aniState = refAnimation[aniName];
		if (aniState == null)
			{
			Debug.LogWarning(Time.time + ": " + refAnimation + " have not animation " + aniName);
			return;
			}

		Transform bone = GameUtils.FindBoneWithName(refAnimation.transform, boneName);
		if (bone == null)
			{
			Debug.LogWarning(Time.time + ": " + refAnimation + " have not bone with name " + boneName);
			return;
			}

		// Limits the clip to this bone's part of the hierarchy on the given layer, then plays it.
		aniState.AddMixingTransform(bone);
		aniState.layer = aniLayer;
		refAnimation.Play(aniName);
		}
	//-------------------------------------------------------
	public void Pause(bool isPause)
		{
		// Pause sets the speed of every enabled state to 0; resuming sets it back to 1, whatever
		// the speed was before.
		foreach (AnimationState aniState in refAnimation)
			{
			if (aniState.enabled == true)
				aniState.speed = isPause ? 0.0f : 1.0f;
			}
		}
	//-------------------------------------------------------
	}
#endregion
