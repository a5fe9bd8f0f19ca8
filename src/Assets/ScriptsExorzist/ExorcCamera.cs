/*
 * Places the camera and computes enemy start points on a circle of radius enemyDistance around the
 * origin. SetCameraViewpoint and the EnemyAngle setter derive that point from an angle around the
 * y axis. The camera goes camDistance out on the opposite side and aims at the point raised by
 * targetHeight. RecalculateEnemyZone casts viewport-edge rays at that circle and ends by setting
 * the angle to 180 and the range to 0 to 359. The static members read a singleton set in Awake.
 */
using UnityEngine;

public class ExorcCamera : MonoBehaviour {
	public float camHeight = 10f;
	public float camDistance = 10f;
	
	public float enemyDistance = 800f;
	public float enemyHeight;
	public float targetHeight = 20f;
	
	public Camera interfaceCamera;
	public Camera interfaceOverlayCamera;
    [System.NonSerialized]
    public Camera refDefaultCamera;

	Quaternion enemyRotate = Quaternion.identity;
	Vector3 enemyStartPos = Vector3.zero;
	float leftEnemyAng;
	float rightEnemyAng;
	float enemyAngle;
	private static ExorcCamera _singleton;
	public static ExorcCamera instance
	{
		get
		{
			return _singleton;
		}
	}
	// Use this for initialization
	void Awake () {
		_singleton = this;
        refDefaultCamera = camera;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	public void SetCameraViewpoint(float ang)
	{
		enemyAngle = ang;
		enemyRotate = Quaternion.AngleAxis(enemyAngle, Vector3.up);
		// For example, an angle of 90 and distance 800 give (800, enemyHeight, 0).
		enemyStartPos = enemyRotate * (Vector3.forward * enemyDistance) + Vector3.up * enemyHeight;
		// The camera sits on the opposite side. For example, an angle of 90, camDistance 10 and
		// camHeight 10 give (-10, 10, 0).
		Vector3 camPos = enemyRotate * (Vector3.forward * (-camDistance)) + Vector3.up * camHeight;
		PlaceToPos(camPos);
		Vector3 targ = enemyStartPos;
		targ.y += targetHeight;
		RotateToTarg(targ);
	}
	public void RotateToTarg(Vector3 targPos)
	{
		Quaternion rot = Quaternion.identity;
		rot.SetFromToRotation(Vector3.forward, targPos - transform.position);
		transform.rotation = rot;
	}
	public void PlaceToPos(Vector3 pos)
	{
		transform.position = pos;
	}
	public static Vector3 EnemyStartPosition()
	{
		if(_singleton == null) {
			return Vector3.zero;
		}
		return _singleton.enemyStartPos;
	}
	public static Vector3 EnemyStartPosition(float horzRelation)
	{
		if(_singleton == null) {
			return Vector3.zero;
		}
		// Mathf.Lerp clamps horzRelation and does not wrap angles. For example, left 0 and right
		// 359 at 0.5 give 179.5.
		float ang = Mathf.Lerp(_singleton.leftEnemyAng, _singleton.rightEnemyAng, horzRelation);
		Quaternion rot = Quaternion.AngleAxis(ang, Vector3.up);
		return rot * (Vector3.forward * _singleton.enemyDistance) + Vector3.up * _singleton.enemyHeight;
	}
	public static float EnemyAngle
	{
		get
		{
			if(_singleton == null) {
				return 0f;
			}
			return _singleton.enemyAngle;
		}
		set
		{
			if(_singleton == null) {
				return;
			}
			_singleton.enemyAngle = value;
			_singleton.enemyRotate = Quaternion.AngleAxis(_singleton.enemyAngle, Vector3.up);
			_singleton.enemyStartPos = _singleton.enemyRotate * (Vector3.forward * _singleton.enemyDistance) + Vector3.up * _singleton.enemyHeight;
		}
	}
	public static void RecalculateEnemyZone()
	{
		// Unlike the other static members, this one has no null check, so it needs Awake to have
		// run.
		Camera cam = _singleton.camera;
		float sqrEnemyDist = _singleton.enemyDistance * _singleton.enemyDistance;
		Vector3 viewPoint = new Vector3(0.9f, 0.5f, 0f);
		Ray ray = cam.ViewportPointToRay(viewPoint);
		float xdot = Mathf.Abs(Vector3.Dot(-ray.origin, ray.direction));
		float sqrOrigin = ray.origin.sqrMagnitude;
		// Solves |origin + d * direction| = enemyDistance for the far root, d = b + sqrt(R² - |o|²
		// + b²). This is exact when the ray does not point away from the origin.
		float hitDist = xdot + Mathf.Sqrt(sqrEnemyDist - sqrOrigin + xdot * xdot);
		Vector3 rightHit = ray.origin + ray.direction * hitDist;
		rightHit.y = 0f;
		// Atan2(x, z) measures from +z toward +x, matching AngleAxis about up applied to forward.
		// For example, a hit at (800, 0, 0) gives 90.
		float rightAng = Mathf.Atan2(rightHit.x, rightHit.z) * Mathf.Rad2Deg;
		_singleton.rightEnemyAng = rightAng;
		
		viewPoint.x = 1f - viewPoint.x;
		ray = cam.ViewportPointToRay(viewPoint);
		xdot = Mathf.Abs(Vector3.Dot(-ray.origin, ray.direction));
		sqrOrigin = ray.origin.sqrMagnitude;
		hitDist = xdot + Mathf.Sqrt(sqrEnemyDist - sqrOrigin + xdot * xdot);
		Vector3 leftHit = ray.origin + ray.direction * hitDist;
		leftHit.y = 0f;
		float leftAng = Mathf.Atan2(leftHit.x, leftHit.z) * Mathf.Rad2Deg;
		_singleton.leftEnemyAng = leftAng;
		EnemyAngle = Mathf.LerpAngle(_singleton.leftEnemyAng, _singleton.rightEnemyAng, 0.5f);
        EnemyAngle = 180f;
        _singleton.rightEnemyAng = 359f;
        _singleton.leftEnemyAng = 0f;
	}
}
