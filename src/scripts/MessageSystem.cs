/*
 * Shows short on-screen messages and plays their sounds. MessageImage is one message slot: callers
 * first set its text, image, clip and position, then call OnMessage. OnMessage activates the slot,
 * hides any empty part, starts the clip and arms a timeout counted with Timer.RealDelta;
 * OffMessage hides it again. MessageSystem is a singleton that owns a small slot and a big slot.
 * LaunchMessage fills the right slot for each eMessage kind and plays its sound lists. isBusy
 * reports whether either slot is still showing.
 */
using System;
using UnityEngine;

public class MessageImage : MonoBehaviour
{
	public Camera         refCamera     = null;
	public Animation      refAnim       = null;
	public Renderer       refRender     = null;
	public TextMesh       refText       = null;
	/// <summary>
	/// Candidate z angles; one is chosen at random per message and applied to both image and text.
	/// </summary>
	public float[]        listZAngle    = null;

	/// <summary>
	/// Negative means no timeout is running; the message then stays until OffMessage is called.
	/// </summary>
	public float timeleft = -1;
	public float zPlane = 10f;
	/// <summary>
	/// Viewport margins kept free on each side; x 0.1 limits the message to between 0.1 and 0.9
	/// across.
	/// </summary>
	public Vector2 borderLimit = Vector2.zero;
	public string aniName = "idle";

	private void Awake()
	{
	}
	
	private void Update()
	{
		if (timeleft >= 0)
		{
			timeleft -= Timer.RealDelta;
			if (timeleft <= 0)
			{
				OffMessage();
			}
		}
	}

	public string Text
	{
		get
		{
			return refText == null ? null : refText.text;
		}
		set
		{
			if (refText != null)
				refText.text = value;
		}
	}
	
	public Texture2D Image
	{
		set
		{
			if (refRender != null && refRender.material != null)
			{
				refRender.material.mainTexture = value;
			}
		}
	}
	
	public Color TextColor
	{
		set
		{
			if (refText != null)
				refText.renderer.material.color = value;
		}
	}
	
	public string ClipName
	{
		get
		{
			return aniName;
		}
		set
		{
			aniName = value;
		}
	}
	public Vector3 Position
	{
		set
		{
			// Projects the world point through the default game camera, clamps it inside the
			// margins, then maps it back through refCamera. Example: viewport x 0.95 with margin
			// 0.1 becomes 0.9.
			Vector3 pos = ExorcCamera.instance.refDefaultCamera.WorldToViewportPoint( value );
			if (pos.x < borderLimit.x)
			{
				pos.x = borderLimit.x;
			}
			else if (pos.x > 1f - borderLimit.x)
			{
				pos.x = 1f - borderLimit.x;
			}
			if (pos.y < borderLimit.y)
			{
				pos.y = borderLimit.y;
			}
			else if (pos.y > 1f - borderLimit.y)
			{
				pos.y = 1f - borderLimit.y;
			}
			
			pos = refCamera.ViewportToWorldPoint( pos );
			// The depth from the back projection is replaced by the fixed message plane.
			pos.z = zPlane;
			transform.position = pos;
		}
	}
	
	public Vector3 AbsolutePosition
	{
		set
		{
			Vector3 pos = value;
			// Keeps the current depth so only x and y move.
			pos.z = transform.position.z;
			transform.position = pos;
		}
	}

	public Vector3 Scale
	{
		set
		{
			// Scales the parent of the text and the parent of the renderer, not the components
			// themselves.
			if (refText != null)
				refText.transform.parent.localScale = value;
			
			if (refRender != null)
				refRender.transform.parent.localScale = value;
		}
	}

	public void OnMessage( float fTimeout )
	{
		if (listZAngle != null && listZAngle.Length > 0)
		{
			// One index is used for both parts, so image and text tilt by the same angle.
			int angleIdx = UnityEngine.Random.Range(0, listZAngle.Length);
			Vector3 angle;
			if (refRender != null)
			{
				angle = refRender.transform.eulerAngles;
				angle.z = listZAngle[angleIdx];
				refRender.transform.eulerAngles = angle;
			}
			if (refText != null)
			{
				angle = refText.transform.eulerAngles;
				angle.z = listZAngle[angleIdx];
				refText.transform.eulerAngles = angle;
			}
		}
		// Everything is switched on first, then a part with no text or no texture is switched off
		// again. Text and Image must therefore be set before this call.
		gameObject.SetActiveRecursively( true );
		if (refText != null && string.IsNullOrEmpty(refText.text))
		{
			refText.gameObject.active = false;
		}
		if (refRender != null)
		{
			if (refRender.material == null || refRender.material.mainTexture == null)
			{
				refRender.gameObject.active = false;
			}
		}
		
		if (refAnim != null)
		{
			// With a null or empty ClipName the animation is only stopped.
			refAnim.Stop();
			if (! string.IsNullOrEmpty( aniName ))
			{
				refAnim.Play( aniName );
			}
		}
		// A timeout of 0 hides the message on the next Update; a negative one leaves it shown.
		timeleft = fTimeout;
	}
	
	public void OffMessage()
	{
		timeleft = -1;
		if (refAnim != null)
		{
			refAnim.Stop();
		}
		gameObject.SetActiveRecursively( false );
	}
}

public class MessageSystem : MonoBehaviour
{
	private static MessageSystem _singleton         = null;

	public MessageSystem.ComboMessage[] comboList        = null;
	public MessageImage   msgImage         = null;
	public MessageImage   msgBigImage      = null;
	public Texture2D      msgBackWave      = null;
	public Texture2D      msgBackCrit      = null;
	public Texture2D      msgBackCombo     = null;
	public Texture2D      msgBackMultiKill = null;
	public SoundSystem.SoundDescr[] soundsStamp = null;
	public SoundSystem.SoundDescr[] soundsCombo = null;
	public SoundSystem.SoundDescr[] soundsCrit  = null;
	public SoundSystem.SoundDescr[] soundsKill  = null;
	public SoundSystem.SoundDescr[] soundsWave  = null;
	public float          comboMessageTimeout = 0.5f;
	public float          msgBigTimeout       = 2.0f;
	public float          voiceDelay = 3.0f;

	public static MessageSystem instance
	{
		get
		{
			return _singleton;
		}
	}

	public static bool isBusy
	{
		get
		{
			if (_singleton == null)
				return false;
			
			// Busy while either slot's GameObject is active, that is, from OnMessage until it
			// times out or is reset.
			if (_singleton.msgImage != null && _singleton.msgImage.gameObject.active)
				return true;
			if (_singleton.msgBigImage != null && _singleton.msgBigImage.gameObject.active)
				return true;
			return false;
		}
	}

	private void Awake()
	{
		_singleton = this;
		// Deactivates every child, including both slots, but keeps this object active so the
		// singleton still runs.
		gameObject.SetActiveRecursively( false );
		gameObject.active = true;
	}

	public static void ResetAllMessages()
	{
		if (_singleton == null)
			return;
		if (_singleton.msgImage != null)
			_singleton.msgImage.OffMessage();
		if (_singleton.msgBigImage != null)
			_singleton.msgBigImage.OffMessage();
	}

	public void SetComboMessageByKill( int killCount )
	{
		if (comboList == null || comboList.Length == 0)
			return;
		
		// Launches a single multi-kill message for the first entry whose threshold the count
		// reaches; with thresholds 3 and 5, a count of 4 matches the first entry.
		for (int i =0; i < comboList.Length; ++i)
		{
			if (killCount >= comboList[i].killCount)
			{
				LaunchMessage("Multi Kill!", eMessage.kill);
				break;
			}
		}
	}

	public void LaunchMessage( string msgText, eMessage msgForm )
	{
		switch (msgForm)
		{
			case eMessage.common:
				if (msgBigImage != null)
				{
					// The common message resets the big slot to no clip, unit scale, the origin
					// and no image, and shows red text.
					msgBigImage.ClipName = null;
					msgBigImage.Scale = Vector3.one;
					msgBigImage.AbsolutePosition = Vector3.zero;
					msgBigImage.Image = null;
					msgBigImage.Text = msgText;
					msgBigImage.TextColor = Color.red;
					msgBigImage.OnMessage( msgBigTimeout );
				}
				
				break;
			case eMessage.crit:
				if (msgImage != null)
				{
					msgImage.ClipName = "idle";
					// The crit stamp appears at the player's last hit and shows only its
					// background texture.
					msgImage.Position = PlayerController.instance.lastHitPos;
					msgImage.Text = null;
					msgImage.Image = msgBackCrit;
					msgImage.OnMessage( comboMessageTimeout );
				}
				// The stamp sound list plays first; the voice list is passed voiceDelay.
				if (soundsStamp != null && soundsStamp.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsStamp );
				if (soundsCrit != null && soundsCrit.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsCrit, voiceDelay );
				
				break;
			case eMessage.combo:
				if (msgImage != null)
				{
					msgImage.ClipName = "idle";
					// This fixed vector is treated as a world point and clamped by Position like
					// any other.
					msgImage.Position = Vector3.up * 270f;
					// Without a combo texture, localized text is shown instead.
					if (msgBackCombo == null)
					{
						msgImage.Text = LocService.GetLocString("Combo!");
						msgImage.Image = null;
					}
					else
					{
						msgImage.Text = null;
						msgImage.Image = msgBackCombo;
					}
					msgImage.OnMessage( comboMessageTimeout );
				}
				if (soundsStamp != null && soundsStamp.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsStamp );
				if (soundsCombo != null && soundsCombo.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsCombo, voiceDelay );
				break;
			case eMessage.kill:
				if (msgImage != null)
				{
					msgImage.ClipName = "idle";

					Vector3 where = Vector3.zero;
					// Places the message at the last killed enemy if EnemesManager still tracks
					// it, and otherwise at the player's last hit.
					if (EnemesManager.instance.IsHaveEnemy(GameStats.instance.lastKillEnemy))
					{
						where = GameStats.instance.lastKillEnemy.GetPos();
					}
					else
					{
						where = PlayerController.instance.lastHitPos;
					}
					msgImage.Position = where;
					
					// Every multi-kill also spawns money, with the count, delay and sound taken
					// from the multikill drop settings.
					BonusManager.instance.SpawnBonus( BaseBonus.eBonus.money,
					                                  BonusManager.instance.drops.gemsByMultikill.GetRandom(),
					                                  BonusManager.instance.drops.gemsByMultikillDelay,
					                                  BonusManager.instance.drops.gemsByMultikillSound.clip,
					                                  BonusManager.instance.drops.gemsByMultikillSound.volume
					                                );
					if (msgBackMultiKill == null)
					{
						msgImage.Text = LocService.GetLocString("Multi kill!");
						msgImage.Image = null;
					}
					else
					{
						msgImage.Text = null;
						msgImage.Image = msgBackMultiKill;
					}
					msgImage.OnMessage( comboMessageTimeout );
				}
				if (soundsStamp != null && soundsStamp.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsStamp );
				if (soundsKill != null && soundsKill.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsKill, voiceDelay );
				break;
			case eMessage.wave:
				if (msgBigImage != null)
				{
					// The wave message uses the wave clip and black text over the wave background;
					// its scale is not reset here.
					msgBigImage.ClipName = "wave";
					msgBigImage.AbsolutePosition = Vector3.zero;
					msgBigImage.Image = msgBackWave;
					msgBigImage.Text = msgText;
					msgBigImage.TextColor = Color.black;
					msgBigImage.OnMessage( msgBigTimeout );
				}
				if (soundsWave != null && soundsWave.Length > 0)
					SoundSystem.instance.PlaySoundFromList( soundsWave );

				break;
		}
	}

	[System.Serializable]
	public class ComboMessage
	{
		public int    killCount = 0;
		public string text = string.Empty;
	}
	
	public enum eMessage
	{
		none = 0,
		common,
		crit,
		combo,
		kill,
		wave
	}
}
