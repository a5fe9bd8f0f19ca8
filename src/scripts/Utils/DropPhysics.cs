/*
 * Moves a transform ballistically each time Move is called, applying gravity and ground bounces
 * until a bounce becomes too weak.
 */
using UnityEngine;

public class DropPhysics {
	private const float minSpeedLimit = 1f;

	private Transform refTransform;
	private Vector3 speed;
	
	private float gravity = 1000f;
	private float groundHeight;
	private float jumpFactor;
	
	//-----
	public DropPhysics( Transform objTransform, Vector3 startSpeed) {
		refTransform = objTransform;
		speed = startSpeed;
		gravity = 1000f;
		groundHeight = 0f;
		jumpFactor = 0f;
	}
	
	public float GroundHeight { set {groundHeight = value;}}
	public float JumpFactor { set {jumpFactor = value;}}
	public float Gravity { set { gravity = value;}}
	
	// Move() return true if object still move
	public bool Move() {
		bool result = true;
		Vector3 newDelta = speed * Timer.Delta;
		Vector3 pos = refTransform.position;
		pos += newDelta;
		
		// When the object hits the ground, it is clamped to groundHeight. The bounce is the
		// vertical speed times jumpFactor; if that is below 1, movement stops. For example, a
		// vertical speed of -200 with a factor of 0.5 gives -100, so all of the speed is halved
		// and the vertical part becomes +100. With the default factor of 0, the object stops on
		// first contact.
		if( pos.y < groundHeight) {
			pos.y = groundHeight;
			float bounceSpeed = speed.y * jumpFactor;
			if( Mathf.Abs( bounceSpeed) < minSpeedLimit) {
				result = false;
			} else {
				speed *= jumpFactor;
				speed.y = -speed.y;
			}
		}
		
		refTransform.position = pos;
		if( result == true) {
			speed += Vector3.up * ( -gravity * Time.deltaTime);
		}
		
		return result;
	}
}
