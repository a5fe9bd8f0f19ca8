/*
 * Turns a renderer on or off by the horizontal distance from the camera to the mesh centre. That
 * centre is captured once in Awake, so later movement of the object is not tracked.
 */
using UnityEngine;

public class RenderByCamDist : MonoBehaviour
{
	public float disableDistance = 800;
	public Renderer refRenderer;
	private float dist2pow;
	private Transform refCamTransform;
	private bool isEnableRender;
	private Vector3 myPos = Vector3.zero;
	
	void Awake()
	{
		// Squared once so Update can compare squared x/z distances without a square root; the
		// renderer is touched only when the in-range state changes.
		dist2pow = disableDistance * disableDistance;
		if (refRenderer == null) refRenderer = GetComponent<Renderer>();
		isEnableRender = true;
		myPos = transform.TransformPoint(GetMeshCenter());
	}
	
	private Vector3 GetMeshCenter()
	{
		MeshFilter mesh = GetComponent<MeshFilter>();
		if (mesh == null || mesh.sharedMesh == null) return Vector3.zero;
		return mesh.sharedMesh.bounds.center;
	}
	
	void Start()
	{		
		refCamTransform = ExorcCamera.instance.transform;
	}
	
	void Update()
	{
		Vector3 dir = myPos - refCamTransform.position;
		float dist2 = dir.x * dir.x + dir.z * dir.z;
		bool inDistance = (dist2 <= dist2pow);
		if (inDistance != isEnableRender)
		{
			isEnableRender = inDistance;
			if (refRenderer != null) refRenderer.enabled = isEnableRender;
		}
	}
}
