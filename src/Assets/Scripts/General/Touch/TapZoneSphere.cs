/*
 * Builds a sphere-shaped tap collider at the reference transform's position with the set radius,
 * after base Awake.
 */
using UnityEngine;

//===============================================================================
/// <summary>
/// Summary description for TapZoneSphere.
/// </summary>
public class TapZoneSphere : BaseTapZone {

	public float radius;
	
	protected void Awake () 
	{
		base.Awake ();

		tapCollider = new ColliderSphere (refTransform.position, radius);
	}
};
