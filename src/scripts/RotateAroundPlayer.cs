using UnityEngine;

/// <summary>
/// Class rotates any object around hero.
/// </summary>
public class RotateAroundPlayer : MonoBehaviour 
{
	/// <summary>
	/// Speed in degree per second.
	/// </summary>
	public float	rotateSpeed = 60.0f;
	
	/// <summary>
	/// Keep always horizontal.
	/// </summary>
	public bool		keepHorizontal = true;
	
	// Update is called once per frame
	void Update () 
	{
		Transform tf = transform;
		// Orbits the world origin about world up; at 60 degrees per second one lap takes 6
		// seconds.
		tf.RotateAround(Vector3.zero, Vector3.up, rotateSpeed * Time.deltaTime);
		Vector3 curPos = tf.position;
		Vector3 point  = -curPos;
		if (keepHorizontal)
		{
			point.y = 0.0f;
		}
		
		// Faces the origin, dropping pitch when keepHorizontal.
		Quaternion dirRot = Quaternion.identity;
		dirRot.SetFromToRotation(Vector3.forward, point);
		tf.rotation = dirRot;
		tf.position = curPos;
	}
}
