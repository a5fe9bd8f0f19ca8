/*
 * Runs the modifiers in insertion order, each getting the position and rotation the previous one
 * produced, and keeps the final pair for the getters. A modifier whose Process returns false is
 * dropped from the list and finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransformModSet
{
	List<TransformMod> mods = new List<TransformMod>();
	Vector3 position = Vector3.zero;
	Quaternion rotation = Quaternion.identity;

	public int Length
	{
		get
		{
			return mods.Count;
		}
	}
	public Vector3 Position
	{
		get
		{
			return position;
		}
	}
	public Quaternion Rotation
	{
		get
		{
			return rotation;
		}
	}

	public void Insert(TransformMod mod)
	{
		mods.Add(mod);
	}

	public void Delete(TransformMod mod)
	{
		// Finish runs only when the mod was actually in the list.
		if(mods.Remove(mod)) {
			mod.Finish();
		}
	}

	public void Update(Vector3 pos, Quaternion rot)
	{
		for(int i = 0; i < mods.Count; ++i) {
			TransformMod mod = mods[i];
			if(!mod.Process(ref pos, ref rot)) {
				mods.RemoveAt(i);
				// Step back so the mod shifted into slot i is not skipped.
				--i;
				mod.Finish();
			}
		}
		position = pos;
		rotation = rot;
	}
}
