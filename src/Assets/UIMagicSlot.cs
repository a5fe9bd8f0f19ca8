/*
 * Shows the spell held in one MagicManager spell slot as a symbol mesh and a localized name. The
 * whole object is hidden when the slot holds no usable spell.
 */
using UnityEngine;

public class UIMagicSlot : MonoBehaviour 
{
	public TextMesh 	refMagicName;
	public MeshFilter	refMagicMesh;
	
	public int	spellSlotIndex = -1;
	
	void Start()
	{
		SetUsedMagic(spellSlotIndex);
	}
	
	// return false when magic not accepted
	public bool SetUsedMagic(int indexOfSpellSlot)
	{
		// smart init - for slot not empty
		spellSlotIndex = indexOfSpellSlot;
		
		MagicManager.eSpell spellId = MagicManager.eSpell.none;
		int spellPwr = 0;
		
		// Any index outside the array, including the default -1, leaves the spell as none, so the
		// slot is hidden.
		if( spellSlotIndex >= 0 && spellSlotIndex<MagicManager.instance.spellSlots.Length )
		{
			spellId = MagicManager.instance.spellSlots[spellSlotIndex].spell;
			spellPwr  = MagicManager.instance.spellSlots[spellSlotIndex].power;
		}
		
		MagicManager.CastDescribe desc = null;
		if( spellId != MagicManager.eSpell.none )
		{
			desc = MagicManager.instance.GetSpellById(spellId);
		}
		
		// The slot counts as empty when the spell has no description or its power is below 1, and
		// the stored index is then set to -1.
		if( desc == null || spellPwr<1 )
		{
			spellSlotIndex = -1;
		}
		else
		{
			if( refMagicMesh != null )
			{
				SymbolBase.instance.GenerateSymbolMesh(
					refMagicMesh.mesh, 
					desc.symbolSequence);
			}
			if( refMagicName != null )
			{
				refMagicName.text = LocService.GetLocString(desc.castName);
			}
		}
		
		if( spellSlotIndex < 0 )
			{
				gameObject.SetActiveRecursively(false);
				return false;
			}
		
		gameObject.SetActiveRecursively(true);
		return true;
	}
}
