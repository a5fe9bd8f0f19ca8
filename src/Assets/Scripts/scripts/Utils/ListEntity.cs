/*
 * Intrusive singly linked list node: subclasses link themselves into a list whose head variable
 * the owner passes by reference, so changes at the head rewrite the owner's field. Nodes can be
 * pushed to the front or appended, removed (with a warning when not linked as expected), or moved
 * between lists. A list can also be updated node by node or shuffled.
 */
using UnityEngine;

/*
 * простой класс односвязного списка
 */
public class ListEntity {
	
	private ListEntity nextEntity;
	
	public ListEntity() {
		nextEntity = null;
	}
	
	//  добавить себя в начало списка
	public ListEntity( ref ListEntity rootEl) {
		nextEntity = rootEl;
		rootEl = this;
	}
	
	public ListEntity Next {
		get { return nextEntity;}
	}
		
	// добавить себя в начало списка
	public void AddToRoot( ref ListEntity rootEl) {
		nextEntity = rootEl;
		rootEl = this;
	}

	/// <summary>
	/// Walks to the tail, so cost grows with length; an empty list just gets this node as its head.
	/// </summary>
	public void InsertToEnd( ref ListEntity rootEl) {
		nextEntity = null;
		if( rootEl == null) {
			rootEl = this;
			return;
		}

		ListEntity l = rootEl;
		for( ; l.Next != null; l = l.Next) {}

		l.nextEntity = this;
	}

	// добавить себя после заданного элемента
	public void Insert( ListEntity e) {
		e.nextEntity = nextEntity;
		nextEntity = e;
	}
	
	//------------
	public void RemoveFromRoot( ref ListEntity rootEl) {
		ListEntity prev = null;
		ListEntity el = rootEl;
		for( ; el != null; el = el.nextEntity) {
			if( el == this)
				break;
			prev = el;
		}

		if( el != null) {
			RemoveFromPrev( ref rootEl, prev);
		}
	}

	/// <summary>
	/// prev must be the node just before this one, or null when this is the head; otherwise a
	/// warning is logged and the list stays unchanged.
	/// </summary>
	public void RemoveFromPrev( ref ListEntity rootEl, ListEntity prev) {
		if( prev == null) {
			if( rootEl != this)  {
				Debug.LogWarning( Time.time + ": Cant remove from list because root("+rootEl+") not equal this("+this+")");
				return;
			}

			rootEl = nextEntity;
		} else {
			if( prev.nextEntity != this) {
				Debug.LogWarning( Time.time + ": Cant remove from list because prev.next("+prev.nextEntity+") not equal this("+this+")");
				return;
			}

			prev.nextEntity = nextEntity;
		}

		nextEntity = null;
	}
	
	public void MoveFromToList( ref ListEntity rootFrom, ref ListEntity rootTo) {
		RemoveFromRoot( ref rootFrom);
		AddToRoot( ref rootTo);
	}
	
	//------------
	protected virtual void SelfUpdate() {}
		
	// обновить каждый элемент списка Update()
	public static void UpdateAll( ListEntity rootEl) {
		// Reads the next link before SelfUpdate, so a node that unlinks or moves itself during its
		// update does not cut the walk short.
		ListEntity el = rootEl;
		while( el != null) {
			ListEntity temp = el;
			el = el.nextEntity;
			temp.SelfUpdate();
		}
	}

	/// <summary>
	/// Shuffles by swapping nodes through the links that point at them: first maybe the head with
	/// the last node, then each node's successor with the head or the last node.
	/// </summary>
	public static void RandomizeList( ref ListEntity rootEl) {
		if( rootEl == null || rootEl.nextEntity == null)
			return;

		ListEntity lastEl = rootEl.GetPrevLast();
		if( Random.value < 0.5f) {
			Swap( ref rootEl, ref lastEl.nextEntity);
		}

		if( rootEl.nextEntity.nextEntity == null)
			return;

		for( ListEntity curEl = rootEl; curEl != lastEl; ) {
			if( curEl == null)
				break;

			ListEntity nextEl = curEl.nextEntity;
			switch( Random.Range( 0, 3)) {
			case 0:
				Swap( ref rootEl, ref curEl.nextEntity);
				nextEl = curEl.nextEntity;
				break;
			case 1:
				Swap( ref curEl.nextEntity, ref lastEl.nextEntity);
				nextEl = curEl.nextEntity;
				break;
			}

			curEl = nextEl;
		}
	}

	public static ListEntity GetLast( ListEntity first) {
		for( ListEntity el = first; el != null; el = el.nextEntity) {
			if( el.nextEntity == null)
				return el;
		}

		return null;
	}
	
	/// <summary>
	/// Takes the two links that reference the nodes and exchanges the nodes; when they are
	/// adjacent, the successor checks keep a node from pointing at itself.
	/// </summary>
	public static void Swap( ref ListEntity el1, ref ListEntity el2) {
		if( el1 == el2 || el1 == null || el2 == null)
			return;
		
		ListEntity temp = el1.nextEntity;
		ListEntity temp2 = el2.nextEntity;
		ListEntity swapEl = el1;
		el1 = el2;
		el2 = swapEl;
		
		el1.nextEntity = (temp != el1) ? temp : el2;
		el2.nextEntity = (temp2 != el2) ? temp2 : el1;
	}

	ListEntity	GetPrevLast()
	{
		if( nextEntity == null)
			return null;

		ListEntity l = this;
		for( ; l.nextEntity.nextEntity != null; l = l.nextEntity) {}

		return l;
	}

	public int Count {
		get {
			// Counts from this node to the tail, so this node counts as 1.
			int n = 1;
			for( ListEntity l = this; l.nextEntity != null; l = l.nextEntity) {
				n++;
			}
			return n;
		}
	}

}
