/*
 * Base for timed spells kept in an intrusive singly linked list. AddToList prepends a spell, and
 * UpdateList ticks each spell, unlinks those whose timer expired and calls their ReleaseSpell.
 */
using UnityEngine;

public class BaseSpell {
	public BaseSpell		next;
	private float			timeleft = -1f;

	public BaseSpell(float timeout) {
		timeleft = timeout;
	}

	public virtual bool IsId(MagicManager.eSpell id) {
		return false;
	}

	/// <summary>
	/// A negative timeleft never expires. Otherwise it counts down by Timer.Delta and reports true
	/// once; for example, a timeout of 0 expires on the first tick.
	/// </summary>
	protected virtual bool Update() {
		if (timeleft >= 0f) {
			timeleft -= Timer.Delta;
			if (timeleft <= 0f) {
				timeleft = -1f;
				return true;
			}
		}
		return false;
	}

	public static void UpdateList(ref BaseSpell rootSpell) {
		BaseSpell prev = null;
		for (BaseSpell spell = rootSpell; spell != null; spell = spell.next) {
			if (spell.Update()) {
				if (prev == null) rootSpell = spell.next;
				else prev.next = spell.next;
				spell.ReleaseSpell();
			}
			else {
				prev = spell;
			}
		}
	}

	public void AddToList(ref BaseSpell rootSpell) {
		next = rootSpell;
		rootSpell = this;
	}

	protected virtual void ReleaseSpell() {
	}
}
