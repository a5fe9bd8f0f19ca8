/*
 * Runs a row of spell buttons that each cast one fixed spell and then go on cooldown. A slot's
 * cooldown length and visibility follow its upgrade level from UpgradeService, which is rechecked
 * on Start and on Activate(true). Update ticks every slot and plays an effect and a sound when one
 * finishes. A living witch intercepts a launch and takes the spell instead of a cast.
 * MagicDropdown puts a slot on cooldown and flies its icon to an IMagicTaker, whose
 * FinishTakingMagic runs through flyEndDelegate on arrival if the taker is still a registered
 * enemy.
 */
using UnityEngine;

public class MagicLine : BaseEvent {
	public interface IMagicTaker {
		void FinishTakingMagic(MagicManager.eSpell spellId);
		Vector3 TakingTargetPos { get; }
	}
	
    /// <summary>
    /// Delivering a spell index finishes the cooldown of the first matching slot on the shared
    /// GuiManager line.
    /// </summary>
    public FlyIcon.FinishFlyDelegate magicBonusAdd = delegate(int spellIdx) {
		MagicManager.eSpell spellId = (MagicManager.eSpell) spellIdx;
		foreach (MagicSlot slot in GuiManager.instance.magicLine.slots) {
			if (slot.spellId == spellId) {
				slot.CooldownFinish(); break;
			}
		}
	};

    /// <summary>
    /// Runs when a dropped icon lands. The stored taker gets the spell only while EnemesManager
    /// still has it, and the reference is cleared either way.
    /// </summary>
    public FlyIcon.FinishFlyDelegate flyEndDelegate = delegate(int spellIdx) {
		if (GuiManager.instance.magicLine.magicTaker != null) {
			BaseEnemy enemy = (BaseEnemy) GuiManager.instance.magicLine.magicTaker;
			if (enemy == null || EnemesManager.instance.IsHaveEnemy(enemy)) {
				GuiManager.instance.magicLine.magicTaker.FinishTakingMagic((MagicManager.eSpell) spellIdx);
			}
			GuiManager.instance.magicLine.magicTaker = null;
		}
	};
	
	[System.Serializable]
	public class MagicSlot {
		public GameObject		readySign;
		public GuiProgress		button;
		public MagicManager.eSpell	spellId;
		/// <summary>
		/// Cooldown seconds per upgrade level, indexed by level minus 1.
		/// </summary>
		public float[]			cooldown = new float[3] {3f, 2f, 1f};
		// master params
		private float			timeleft = -1f;
		private float			timemul = 1f;
		private float			timemax = 1f;
		
		public void Setup(bool resetProgress) {
			// setup timemax
			int level = 0;
			switch (spellId) {
                case MagicManager.eSpell.freeze: level = UpgradeService.instance.GetItemQuantity("ma"); break;
                case MagicManager.eSpell.lighting: level = UpgradeService.instance.GetItemQuantity("mb"); break;
                case MagicManager.eSpell.thunder: level = UpgradeService.instance.GetItemQuantity("mc"); break;
			}
			// Levels outside 1..cooldown.Length use 1 second. For example, level 2 gives timemax 2
			// and timemul 0.5, so Progress runs from 1 down to 0. Spells without an upgrade key
			// stay at level 0, and their button is hidden.
			timemax = level <= 0 || level > cooldown.Length ? 1f : cooldown[level - 1];
			timemul = 1f / timemax;
			if (level == 0) this.button.gameObject.SetActiveRecursively(false);
			else if (resetProgress) { timeleft = -1f; button.Progress = 0f; UpdateReadySign(); }
		}
		
		private void UpdateReadySign() {
			if (readySign == null) return;
			// The ready sign shows while progress is at or below zero and is toggled only when
			// that changes; a missing button counts as not ready.
			if (button != null && button.Progress <= 0f) {
				if (!readySign.active) readySign.SetActiveRecursively(true);
			}
			else {
				if (readySign.active) readySign.SetActiveRecursively(false);
			}
		}
		
		public bool Update() {
			if (timeleft < 0f) return false;
			timeleft -= Time.deltaTime;
			if (timeleft <= 0f) {
				timeleft = -1f;
				// UpdateReadySign runs here even when button is null, since only the assignment is
				// under the if.
				if (button != null) button.Progress = 0f; UpdateReadySign();
				return true;
			}
			if (button != null) button.Progress = timeleft * timemul;
			UpdateReadySign();
			return false;
		}
		
		public void StartCooldown() {
			timeleft = timemax;
		}

		public void Clear() {
			timeleft = -1f;
			if (button != null) button.Progress = 0f; UpdateReadySign();
		}
		
		public void CooldownFinish() {
			// Setting a running timer to zero lets the next Update end it, which fires the finish
			// effect.
			if (timeleft > 0f) timeleft = 0f;
		}
		
		public bool IsCooldown {
			get {
				return timeleft > 0f;
			}
		}
		
		public float CooldownProgress {
			get {
				return timeleft > 0f ? timeleft / timemax : 0f;
			}
		}
	}
	
	public MagicSlot[]		slots;
	public Material			matMagicNone;
	public Material			matMagicThunder;
	public Material			matMagicLighting;
	public Material			matMagicFreeze;
	public Material			matMagicTimeslow;
	
	public EffectManager.FxDescribe	fxEndCooldown;
	public SoundSystem.SoundDescr sndEndCooldown;
	
	public EffectManager.FxDescribe	fxLaunchMagic;
	public SoundSystem.SoundDescr	sndLaunchMagic;
	
	// master params
	private bool					needSetup;
	private IMagicTaker				magicTaker;
	
	void Start() {
		for (int i = 0; i < slots.Length; i++) {
			if (slots[i] == null) continue;
			slots[i].Setup(true);
		}
	}
	
	void Update() {
		for (int i = 0; i < slots.Length; i++) {
			if (slots[i] != null && slots[i].Update()) ShowCooldownFinish(i);
		}
	}
	
	private void ShowCooldownFinish(int slotIndex) {
		if (fxEndCooldown.prefab != null) {
			Vector3 fxPos = slots[slotIndex].button.transform.TransformPoint(-5f * Vector3.forward);
			EffectManager.instance.CreateEffect(fxEndCooldown, fxPos, Vector3.forward);
		}
		if (sndEndCooldown.clip != null) {
			SoundSystem.instance.PlaySound(sndEndCooldown);
		}
	}
	
	public override void Execute(eBaseEventType etype, string param) {
		switch (etype) {
			case eBaseEventType.buttonActivate:
				PressButton(param);
				break;
		}
		base.Execute(etype, param);
	}
	
	private void PressButton(string btnId) {
		// Presses are ignored while Time.deltaTime is zero or the player is dead.
		if (Time.deltaTime == 0f) return;
		if (PlayerController.instance.IsDead) return;
		
		switch (btnId) {
			case "magic1":
				MagicLaunch(0);
			break;
			case "magic2":
				MagicLaunch(1);
			break;
			case "magic3":
				MagicLaunch(2);
			break;
		}
	}

	private void MagicLaunch(int slotIdx) {
		if (slots == null || slots.Length == 0) return;
		if (slots[slotIdx].spellId == MagicManager.eSpell.none) return;
		if (slots[slotIdx].IsCooldown) return;

        if (!MagicManager.instance.CanUseMagic()) return;
		
		// The first living witch takes the spell instead; in that case no cast happens and no
		// cooldown starts here.
		for (BaseEnemy enemy = EnemesManager.instance.FindEnemyById(BaseEnemy.eEnemyID.witch, null); enemy != null; enemy = EnemesManager.instance.FindEnemyById(BaseEnemy.eEnemyID.witch, enemy)) {
			if (!enemy.IsAlive()) continue;
			((WitchEnemy) enemy).TakeMagic(slots[slotIdx].spellId, true);
			return;
		}

		MagicManager.instance.MakeCast(slots[slotIdx].spellId);
		slots[slotIdx].StartCooldown();
		if (sndLaunchMagic.clip != null) {
			SoundSystem.instance.PlaySound(sndLaunchMagic);
		}
		if (fxLaunchMagic.prefab != null) {
			Vector3 fxPos = slots[slotIdx].button.transform.TransformPoint(-5f * Vector3.forward);
			EffectManager.instance.CreateEffect(fxLaunchMagic, fxPos, Vector3.forward);
		}
	}

	private Material GetSpellMaterial(MagicManager.eSpell spellId) {
		Material mat = matMagicNone;
		switch (spellId) {
		case MagicManager.eSpell.thunder:
			mat = matMagicThunder;
			break;
		case MagicManager.eSpell.lighting:
			mat = matMagicLighting;
			break;
		case MagicManager.eSpell.freeze:
			mat = matMagicFreeze;
			break;
		case MagicManager.eSpell.timeslow:
			mat = matMagicTimeslow;
			break;
		}
		return mat;
	}
	
	public void SetupLine() {
		// Makes the next Activate(true) reset each slot's progress.
		needSetup = true;
	}
	
	public void Activate(bool isActive) {
		this.gameObject.SetActiveRecursively(isActive);
		if (isActive) {
			for (int i = 0; i < slots.Length; i++) {
				// Setup re-reads the upgrade levels on every activation, but resets progress only
				// after SetupLine has been called.
				slots[i].Setup(needSetup);
			}
			needSetup = false;
		}
	}
	
	public void MagicDropdown(Vector3 dropPos, float dropIconHeight, IMagicTaker refMagicTaker, MagicManager.eSpell spellId) {
		int slotIdx = -1;
		for (int i = 0; i < slots.Length; i++) {
			if (slots[i] != null && slots[i].button != null && slots[i].button.gameObject.active) {
				// With no spell given, every active slot starts its cooldown and the last one
				// becomes the icon source. With a spell given, only the first matching active slot
				// does.
				if (spellId == MagicManager.eSpell.none) {
					slots[i].StartCooldown(); slotIdx = i;
				}
				else if (slots[i].spellId == spellId) {
					slots[i].StartCooldown(); slotIdx = i; break;
				}
			}
		}
		// If no slot is active, no icon is created and the taker is not stored.
		if (slotIdx == -1) return;
		magicTaker = refMagicTaker;
		
		MagicManager.eSpell spell = slots[slotIdx].spellId;
		FlyIcon flIcon = FlyIcon.CreateInstance(ExorcCamera.instance.interfaceCamera, slots[slotIdx].button.transform.position, 150f, dropPos, Vector2.one * dropIconHeight, GetSpellMaterial(spell), flyEndDelegate, (int) spell);
		if (flIcon != null) {
			flIcon.SetFlyEndFx(InterfaceManager.instance.flyIcon.flyEndFx);
			flIcon.SetTaker(refMagicTaker);
		}
	}
	
	public MagicManager.eSpell GetMagicForDrop() {
		int slotIdx = -1;
		// Starts above CooldownProgress's maximum of 1 so any active slot qualifies; the strict <
		// keeps the earlier slot on ties, so progress values 0.5, 0, 0 pick slot 1.
		float nearestCooldown = 2f; // max = 1f
		for (int i = 0; i < slots.Length; i++) {
			if (slots[i] != null && slots[i].button != null && slots[i].button.gameObject.active) {
				float progress = slots[i].CooldownProgress;
				if (progress < nearestCooldown) {
					nearestCooldown = progress; slotIdx = i;
				}
			}
		}
		if (slotIdx == -1) return MagicManager.eSpell.none;
		return slots[slotIdx].spellId;
	}

	public Vector3 GetSpellPos(MagicManager.eSpell spellId) {
		foreach (MagicSlot slot in slots) {
			if (slot.spellId == spellId && slot.button != null) return slot.button.transform.position;
		}
		// If no matching slot has a button, the result is Vector3.zero.
		return Vector3.zero;
	}
}
