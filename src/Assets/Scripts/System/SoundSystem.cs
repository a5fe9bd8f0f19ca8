/*
 * Plays game audio through one singleton. It drives a fixed soundsList of scene sources whose
 * volume follows the global setting, plus one-shot sounds that each get a fresh GameObject with an
 * AudioSource. One-shots live in a linked list under rootSound and unlink themselves once their
 * source stops playing. Delayed requests wait in rootWaiting until their timer runs out and then
 * play as one-shots. SoundFilters can block clips that are still cooling down, and Update ticks
 * the filters, both lists and the timed music sample.
 */
using UnityEngine;

public class SoundSystem : MonoBehaviour {
	#region members

	#region classes
	public enum SoundScheme {
		none,
		hit,
		popup
	};

	/// <summary>
	/// Times one entry of soundsList as music. It plays for musicSampleTimeout seconds, fades
	/// linearly over the last musicSampleFadetime seconds, then is switched off and blocked for
	/// musicSampleCooldown seconds.
	/// </summary>
	[System.Serializable]
	public class MusicSampleData {
		// data
		public int musicSampleInList = -1;			// индекс в списке sounds, который воспроизводится как музыка
		public float musicSampleTimeout = 16.0f;		// время воспроизведения музыки
		public float musicSampleFadetime = 3.0f;	// время затухания музыки
		public float musicSampleCooldown = 16.0f;	// время "отдыха" после воспроизведения музыки
		public int onByEnemy = 3;					// сэмпл включится при появлении на уровне объектов типа "враг"

		// temporary data
		private float musicSampleTimeleft = -1;		// time before stop
		/// <summary>
		/// Both timers hold -1 when idle; any value of zero or more means a countdown is running.
		/// </summary>
		private float musicSampleCooldownleft = -1;

		#region properties
		public bool isSamplePlaying {
			get {
				return musicSampleTimeleft >= 0;
			}
		}

		public bool canSamplePlay {
			get {
				return musicSampleTimeleft < 0 && musicSampleCooldownleft < 0;
			}
		}
		#endregion

		/// <summary>
		/// Setting the time left to 1 lets StopMusicSample pass its guard and deactivate the
		/// source. The cooldown it starts is then cleared so the sample can play at once.
		/// </summary>
		public void Init() {
			// emulate play the sample to disable them
			musicSampleTimeleft = 1;
			StopMusicSample();
			musicSampleCooldownleft = -1;
		}

		/// <summary>
		/// Only a running sample is stopped. The cooldown starts only when the list entry exists,
		/// so an unset index leaves the sample playable again immediately.
		/// </summary>
		private void StopMusicSample() {
			if (musicSampleTimeleft < 0) {
				return;
			}
			musicSampleTimeleft = -1;

			if (musicSampleInList < 0 || SoundSystem.instance.soundsList[musicSampleInList] == null) {
				return;
			}
			SoundSystem.instance.soundsList[musicSampleInList].gameObject.active = false;
			musicSampleCooldownleft = musicSampleCooldown;
		}

		/// <summary>
		/// Does not check canSamplePlay; calling it while playing restarts the full timeout at
		/// sysVolume.
		/// </summary>
		public void StartMusicSample() {
			if (musicSampleInList < 0 || SoundSystem.instance.soundsList[musicSampleInList] == null) {
				return;
			}
			SoundSystem.instance.soundsList[musicSampleInList].volume = SoundSystem.instance.sysVolume;
			musicSampleTimeleft = musicSampleTimeout;
			SoundSystem.instance.soundsList[musicSampleInList].gameObject.active = true;
		}

		/// <summary>
		/// Example with timeout 16 and fade 3: after 14.5 s, 1.5 s are left, so volume becomes
		/// sysVolume times 0.5. At zero or below the sample stops and a 16 s cooldown begins.
		/// </summary>
		public void UpdateMusicSample() {
			if (musicSampleCooldownleft >= 0) {
				musicSampleCooldownleft -= Timer.RealDelta;
				if (musicSampleCooldownleft <= 0) {
					musicSampleCooldownleft = -1;
				}
			}

			if (musicSampleTimeleft >= 0) {
				musicSampleTimeleft -= Timer.RealDelta;
				if (musicSampleTimeleft <= 0) {
					StopMusicSample();
				} else if (musicSampleTimeleft < musicSampleFadetime) {
					SoundSystem.instance.soundsList[musicSampleInList].volume
						= SoundSystem.instance.sysVolume * (musicSampleTimeleft / musicSampleFadetime);
				}
			}
		}
	};

	/// <summary>
	/// The stored volume is relative; PlaySound multiplies it by sysVolume.
	/// </summary>
	[System.Serializable]
	public class SoundDescr {
		public AudioClip clip;
		public float volume = 1.0f;

		public SoundDescr() {
			clip = null;
			volume = 1;
		}
	};

	[System.Serializable]
	public class SchemeDescribe {
		public SoundDescr[] hitSound = null;
		public SoundDescr[] popupSound = null;

		public SchemeDescribe() {
		}

		/// <summary>
		/// Returns null for none and for schemes whose array is unset, which callers treat as
		/// nothing to play.
		/// </summary>
		public SoundDescr[] GetSoundDescr(SoundScheme scheme) {
			SoundDescr[] descr = null;
			switch (scheme) {
				case SoundScheme.hit: descr = hitSound; break;
				case SoundScheme.popup: descr = popupSound; break;
			}
			return descr;
		}
	};

	/// <summary>
	/// Node of the rootSound list. It owns one GameObject with its AudioSource and destroys it when
	/// playback ends or on Release.
	/// </summary>
	private class SoundEntity : ListEntity, ISoundEntity {
		AudioSource refSource;

		#region constructors
		/// <summary>
		/// Links itself into the list before creating the source; the start volume set here is
		/// replaced by PlaySound.
		/// </summary>
		public SoundEntity(ref ListEntity refRootSound, AudioClip clip)
		{
			AddToRoot(ref refRootSound);
			refSource = CreateSourceTemplate();
			refSource.volume = instance.sysVolume;
			refSource.loop = false;
			refSource.clip = clip;
		}

		/// <summary>
		/// The source is parented to the SoundSystem object and placed at the origin. It fades
		/// linearly between sndMinDist and sndMaxDist, and playOnAwake is off so nothing sounds
		/// until Play.
		/// </summary>
		private static AudioSource CreateSourceTemplate() {
			GameObject go = new GameObject("sound");
			go.transform.parent = instance.transform;
			go.transform.rotation = Quaternion.identity;
			go.transform.position = Vector3.zero;
			AudioSource src = go.AddComponent<AudioSource>();
			if (src == null) {
				return null;
			}
			src.panLevel = SoundSystem.instance.sndPanLevel;
			src.pan = 0;
			src.minDistance = instance.sndMinDist;
			src.maxDistance = instance.sndMaxDist;
			src.rolloffMode = AudioRolloffMode.Linear;
			src.playOnAwake = false;
			src.Stop();
			return src;
		}
		#endregion

		#region properties
		public Vector3 position {
			get {
				return refSource.transform.position;
			}
			set {
				refSource.transform.position = value;
			}
		}

		public float volume {
			set {
				refSource.volume = value;
			}
			get {
				return refSource.volume;
			}
		}

		public bool loop {
			set {
				refSource.loop = value;
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// A paused AudioSource reports isPlaying false, so Play(false) leads SelfUpdate to destroy
		/// the entity on the next update.
		/// </summary>
		public void Play(bool isPlay) {
			if (isPlay) {
				refSource.Play();
			} else {
				refSource.Pause();
			}
		}

		public void PlayPos(float time) {
			if (refSource != null) {
				refSource.time = time;
			}
		}

		/// <summary>
		/// Called through ListEntity.UpdateAll each frame. A source that has stopped is destroyed
		/// and unlinked, so handles go stale once the clip ends.
		/// </summary>
		protected override void SelfUpdate() {
			if (!refSource.isPlaying) {
				GameObject.Destroy(refSource.gameObject);
				RemoveFromRoot(ref instance.rootSound);
			}
		}
			
		public bool IsEqualSound(AudioClip clip) {
			return refSource.clip == clip;
		}

		public virtual void Release() {
			if (refSource != null && refSource.gameObject != null) {
				GameObject.Destroy(refSource.gameObject);
			}
			RemoveFromRoot(ref instance.rootSound);
		}

		/// <summary>
		/// Handles can outlive their node, so this walks rootSound to confirm the entity is still
		/// linked.
		/// </summary>
		public bool IsValidated() {
			ListEntity curNode = instance.rootSound;
			while (curNode != null) {
				if (curNode == this) {
					return true;
				}
				curNode = curNode.Next;
			}
			return false;
		}
		#endregion
	}; // SoundEntity

	// delay sound entity
	private class WaitingSound : ListEntity {
		private float timeout;
		private SoundDescr sndDescr = new SoundDescr();

		/// <summary>
		/// The base constructor links the node into rootWaiting, so creating it is enough to
		/// schedule the sound.
		/// </summary>
		public WaitingSound(SoundDescr dscr, float delay) : base (ref SoundSystem.instance.rootWaiting) {
			sndDescr = dscr;
			timeout = delay;
		}

		/// <summary>
		/// Counts down with Timer.AbsoluteDelta. At zero it plays the description at the origin,
		/// still subject to the filters, and unlinks itself.
		/// </summary>
		protected override void SelfUpdate() {
			timeout -= Timer.AbsoluteDelta;
			if (timeout <= 0) {
				SoundSystem.instance.PlaySound(sndDescr);
				RemoveFromRoot(ref instance.rootWaiting);
			}
		}
	}

	/// <summary>
	/// Throttles a group of clips. With cooldown 0.1, the first clip of the group plays and starts
	/// the timer, and any clip of the same group requested within the next 0.1 s is blocked.
	/// </summary>
	[System.Serializable]
	public class SoundFilter {
		public AudioClip[] clips;
		public float cooldown = 0.1f;
		private float timeout = -1;

		#region properties
		public bool isCooldown {
			get { return timeout > 0; }
		}
		#endregion

		public bool IsHaveClip(AudioClip clip) {
			foreach (AudioClip c in clips) {
				if (clip == c) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Outside cooldown the call never blocks, but a matching clip starts the cooldown; inside
		/// it, only clips of this filter are blocked.
		/// </summary>
		public bool IsDisable(AudioClip clip) {
			if (!isCooldown) {
				if (IsHaveClip(clip)) {
					timeout = cooldown;
				}
				return false;
			}
			return IsHaveClip(clip);
		}

		/// <summary>
		/// The timer stops at zero or below, which isCooldown reads as expired.
		/// </summary>
		public void UpdateCooldown() {
			if (timeout > 0)
				timeout -= Timer.AbsoluteDelta;
		}
	};

	#endregion classes

	private static SoundSystem _singleton;
	public AudioSource[] soundsList;
	/// <summary>
	/// The one-shot list must hold only SoundEntity nodes, since FindSound casts every node.
	/// </summary>
	public ListEntity rootSound;
	public ListEntity rootWaiting;
	public SoundFilter[] soundFilters;

	public float sysVolume = 1.0f;				// global volume for calculating
	public float normalVolume = 0.5f;				// global system volume at normal settings
	public float sndPanLevel = 1.0f;				// global pan level setting for sounds
	public float sndMinDist = 500;				// sound no decay dist
	public float sndMaxDist = 5000;				// sound sound off dist

	// sample play data
	public MusicSampleData musicSample = new MusicSampleData();

	// sound schemes
	public SchemeDescribe scheme = new SchemeDescribe();
	#endregion members
	
	#region property
	public static SoundSystem instance {
		get {
			return _singleton;
		}
	}

	/// <summary>
	/// Stores the setting in the profile, then maps 1 to normalVolume, 2 to silence and any other
	/// value to full volume. Only soundsList sources are updated; running one-shots keep the volume
	/// they started with.
	/// </summary>
	public int GlobalVolume {
		set {
			ProfileData.instance.SetData(ProfileData.eDataId.sndvolume, value);
			switch (value) {
				case 1:
					sysVolume = normalVolume;
					break;
				case 2:
					sysVolume = 0.0f;
					break;
				default:
					sysVolume = 1.0f;
					break;
			}
			UpdateSoundsVolume();
		}
	}
	#endregion

	#region messages

	/// <summary>
	/// Reads the saved volume setting, so ProfileData.instance must already be set when this Awake
	/// runs.
	/// </summary>
	void Awake() {
		_singleton = this;
		rootSound = null;

		GlobalVolume = ProfileData.instance.GetIntData(ProfileData.eDataId.sndvolume);

		musicSample.Init();
	}

	/// <summary>
	/// Waiting sounds that expire here call PlaySound, which links new entities into rootSound.
	/// </summary>
	void Update() {
		foreach (SoundFilter f in soundFilters) {
			f.UpdateCooldown();
		}
		if (rootSound != null) {
			ListEntity.UpdateAll(rootSound);
		}
		if (rootWaiting != null) {
			ListEntity.UpdateAll(rootWaiting);
		}
		musicSample.UpdateMusicSample();
	}
	#endregion

	#region methods
	private void UpdateSoundsVolume() {
		if (soundsList == null) {
			return;
		}
		foreach (AudioSource s in soundsList) {
			if (s == null) {
				continue;
			}
			s.volume = sysVolume;
		}
	}

	/// <summary>
	/// Stops at the first filter that blocks; filters checked before it may still start their own
	/// cooldown for this clip.
	/// </summary>
	private bool SoundDisabledByFilter(AudioClip ac) {
		if (soundFilters == null) {
			return false;
		}
		foreach (SoundFilter f in soundFilters) {
			if (f.IsDisable(ac)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns null when the clip is missing or filtered; otherwise each call creates a new entity.
	/// For example, volume 0.8 at sysVolume 0.5 gives 0.4.
	/// </summary>
	public ISoundEntity PlaySound(AudioClip sound, Vector3 pos, float volume) {
		if (sound == null) {
			return null;
		}

		if (SoundDisabledByFilter(sound)) {
			return null;
		}

		SoundEntity sndEntity = FindSound(sound);
		sndEntity = new SoundEntity(ref rootSound, sound);
		sndEntity.position = pos;
		sndEntity.volume = volume*sysVolume;
		sndEntity.Play(true);
		return sndEntity;
	}

	public ISoundEntity PlaySound(SoundDescr descr) {
		return PlaySound(descr.clip, Vector3.zero, descr.volume);
	}

	/// <summary>
	/// Random.Range with int bounds excludes the maximum, so idx runs from 0 to Length-1.
	/// </summary>
	public ISoundEntity PlaySoundFromList(SoundDescr[] descr) {
		if (descr == null || descr.Length == 0) {
			return null;
		}
		int idx = Random.Range(0, descr.Length);
		return PlaySound(descr[idx].clip, Vector3.zero, descr[idx].volume);
	}

	/// <summary>
	/// A zero or negative delay plays at once; otherwise no handle is returned, since rootWaiting
	/// holds the waiting entity.
	/// </summary>
	public void PlaySound(SoundDescr descr, float delay) {
		if (delay <= 0) {
			PlaySound(descr);
			return;
		}
		new WaitingSound(descr, delay);
	}

	public void PlaySoundFromList(SoundDescr[] descr, float delay) {
		if (descr == null || descr.Length == 0) {
			return;
		}
		int idx = Random.Range(0, descr.Length);
		PlaySound(descr[idx], delay);
	}

	// play sound by scheme
	public ISoundEntity PlaySound(SoundScheme soundId) {
		ISoundEntity ret = null;
		SoundDescr[] descr = scheme.GetSoundDescr(soundId);
		if (descr != null) {
			ret = PlaySoundFromList(descr);
		}
		return ret;
	}

	/// <summary>
	/// Returns the first node playing the same clip, or null.
	/// </summary>
	private SoundEntity FindSound(AudioClip sound) {
		ListEntity curNode = rootSound;
		while (curNode != null) {
			if (((SoundEntity)(curNode)).IsEqualSound(sound)) {
				return (SoundEntity)(curNode);
			}
			curNode = curNode.Next;
		}
		return null;
	}

	/// <summary>
	/// Releases only if the handle is still in rootSound, so a handle whose sound already ended is
	/// ignored.
	/// </summary>
	public void RemoveSound(ISoundEntity sndEntity) {
		ListEntity curNode = rootSound;
		while (curNode != null) {
			if (((ISoundEntity)curNode) == sndEntity) {
				((ISoundEntity)curNode).Release();
				return;
			}
			curNode = curNode.Next;
		}
	}

	public void StartMusicSample() {
		musicSample.StartMusicSample();
	}

	/// <summary>
	/// Checks membership in rootSound; because finished entities unlink themselves, false also
	/// means the sound has ended.
	/// </summary>
	public bool IsPlaying(ISoundEntity snd) {
		ListEntity curNode = rootSound;
		while (curNode != null) {
			if (curNode == snd) {
				return true;
			}
			curNode = curNode.Next;
		}
		return false;
	}
	#endregion methods
} // SoundSystem
