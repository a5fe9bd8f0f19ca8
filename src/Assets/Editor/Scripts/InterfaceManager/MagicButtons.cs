/*
 * Keeps a short queue of collected spells on GUI buttons. AddSpell pushes a spell in at slot 0 and
 * shifts the rest toward the end, while the "magic" button casts slot 0 and shifts the rest back
 * toward it. Only the first slotsQuantity slots take part, and UpdateByActive hides and empties
 * the others whenever the object is enabled. With useSpellPool on, a spell pushed off the last
 * slot is counted in a linked-list pool, and a cast refills the freed last slot from the pool's
 * most plentiful spell. Each slot change also swaps the button's material to match its spell.
 */
using UnityEngine;

public class MagicButtons : BaseEvent {
    /// <summary>
    /// This delegate works through the shared GuiManager instance rather than this object, and adds
    /// the delivered spell index as a spell.
    /// </summary>
    public FlyIcon.FinishFlyDelegate magicBonusAdd = delegate(int spellIdx) {
        GuiManager.instance.magicButtons.AddSpell((MagicManager.eSpell) spellIdx);
    };

	[System.Serializable]
	public class MagicSlot {
		public Renderer				button;
		public MagicManager.eSpell	spellId;
	}
	
	public int				slotsQuantity = 3;
	public MagicSlot[]		slots;
	public Material			matMagicNone;
	public Material			matMagicThunder;
	public Material			matMagicLighting;
	public Material			matMagicFreeze;
	public Material			matMagicTimeslow;
	public EffectManager.FxDescribe	fxAddMagic;
	
	public bool				useSpellPool = true;
	/// <summary>
	/// A singly linked counter list with one node per spell id; nodes are never removed, only set
	/// back to zero.
	/// </summary>
	private class SpellPool {
		public MagicManager.eSpell	spellId;
		public int			quantity;
		public SpellPool	next;
	}
	/// <summary>
	/// The list starts with one node that holds the enum's default id and a quantity of zero.
	/// </summary>
	private SpellPool		spellPool = new SpellPool();
	
	public bool				useInstantSpells;
	
	public void SpellPoolClear() {
		for (SpellPool spells = spellPool; spells != null; spells = spells.next) {
			spells.quantity = 0;
		}
	}
	/// <summary>
	/// Ignores none, raises the count of an existing node, or else prepends a new node with a count
	/// of 1.
	/// </summary>
	private void SpellPoolAdd(MagicManager.eSpell spellId) {
		if (spellId == MagicManager.eSpell.none) return;
		for (SpellPool spells = spellPool; spells != null; spells = spells.next) {
			if (spells.spellId == spellId) { spells.quantity++; return; }
		}
		SpellPool newSpell = new SpellPool();
		newSpell.next = spellPool;
		spellPool = newSpell;
		newSpell.spellId = spellId;
		newSpell.quantity = 1;
	}
	private void SpellPoolTake(MagicManager.eSpell spellId) {
		for (SpellPool spells = spellPool; spells != null; spells = spells.next) {
			if (spells.spellId == spellId) {
				if (spells.quantity > 0) spells.quantity--;
				return;
			}
		}
	}
	/// <summary>
	/// Picks the node with the highest quantity; the strict &gt; keeps the earliest node in list
	/// order on ties, and all-zero counts give none. The chosen node is then decremented through
	/// the id overload.
	/// </summary>
	private MagicManager.eSpell SpellPoolTake() {
		int maxQuantity = 0;
		MagicManager.eSpell result = MagicManager.eSpell.none;
		for (SpellPool spells = spellPool; spells != null; spells = spells.next) {
			if (spells.quantity > maxQuantity) { maxQuantity = spells.quantity; result = spells.spellId; }
		}
		if (result != MagicManager.eSpell.none) {
			SpellPoolTake(result);
		}
		return result;
	}
	
	void Start() {
		for (int i = 0; i < slots.Length; i++) {
			if (slots[i] == null || slots[i].button == null) continue;
			slots[i].button.material = GetSpellMaterial(slots[i].spellId);
		}
	}
	
	public void UpdateByActive() {
		// Slots at or past slotsQuantity are hidden and emptied; for example, 4 slots with
		// slotsQuantity 3 leave only slot 3 hidden. Unity calls OnEnable before Start, so this
		// runs first.
		if (slots != null) for (int i = slotsQuantity; i < slots.Length; i++) {
			if (slots[i] != null && slots[i].button != null) {
				slots[i].button.gameObject.active = false;
				slots[i].spellId = MagicManager.eSpell.none;
			}
		}
	}
	
	void OnEnable() {
		UpdateByActive();
	}

	public override void Execute(eBaseEventType etype, string param) {
		switch (etype) {
			case eBaseEventType.buttonActivate:
				PressButton(param);
			break;
		}
		// Base handling runs for every event type, after the button dispatch.
		base.Execute(etype, param);
	}
	
	public void AddSpell(MagicManager.eSpell spellId) {
		if (useSpellPool) {
			// Saves the spell about to be shifted off the last active slot. For example, with
			// slotsQuantity 3, slots A,B,C followed by AddSpell(D) put C in the pool and leave
			// D,A,B.
			SpellPoolAdd(slots[slotsQuantity-1].spellId);
		}
		for (int i = slotsQuantity-1; i > 0; i--) {
			SetMagicToSlot(slots[i-1].spellId, i);
		}
		SetMagicToSlot(spellId, 0);
		if (fxAddMagic.prefab != null) {
			Vector3 fxPos = slots[0].button.transform.position;
			// The effect is placed 10 units along negative z from the button.
			fxPos.z -= 10f;
			EffectManager.instance.CreateEffect(fxAddMagic, fxPos, Vector3.forward);
		}
	}
	
	private void PressButton(string btnId) {
		switch (btnId) {
		case "magic":
			MagicLaunch();
			break;
		default:
			break;
		}
	}
	
	private void MagicLaunch() {
		if (slots == null || slots.Length == 0) return;
		if (slots[0].spellId == MagicManager.eSpell.none) return;
		if (!MagicManager.instance.CanUseMagic()) return;
        MagicManager.instance.MakeCast(slots[0].spellId);
		// Shifts the slots toward 0 after the cast, so D,A,B becomes A,B,_ and the freed last
		// active slot is filled next.
		for (int i = 1; i < slotsQuantity; i++) {
			SetMagicToSlot(slots[i].spellId, i-1);
		}
		if (useSpellPool) SetMagicToSlot(SpellPoolTake(), slotsQuantity-1);
		else SetMagicToSlot(MagicManager.eSpell.none, slotsQuantity-1);
	}
	
	private void SetMagicToSlot(MagicManager.eSpell spellId, int slotIndex) {
		if (slotIndex < 0 || slots == null || slotIndex >= slots.Length) return;
		slots[slotIndex].spellId = spellId;
		slots[slotIndex].button.material = GetSpellMaterial(spellId);
	}
	
	private Material GetSpellMaterial(MagicManager.eSpell spellId) {
		// none, and any spell without its own material, fall back to matMagicNone.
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
	
	public void Clear() {
		// Empties every slot, including those beyond slotsQuantity, and sets the pool counts to
		// zero.
		for (int i = 0; i < slots.Length; i++) {
			SetMagicToSlot(MagicManager.eSpell.none, i);
		}
		SpellPoolClear();
	}
	
	/// <summary>
	/// Returns true only when instant spells are enabled and every active slot holds a spell.
	/// </summary>
	public bool InstantUse() {
		if (!useInstantSpells) return false;
		for (int i = 0; i < slotsQuantity; i++) {
			if (slots[i].spellId == MagicManager.eSpell.none) return false;
		}
		
		return true;
	}
}
