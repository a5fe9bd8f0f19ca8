using UnityEngine;

public class YRotation : MonoBehaviour
{
	Transform refTransfrom;
	public float ySpeed = 20.0f;
	
	void Awake()
	{
		refTransfrom = transform;
	}
	
	// Update is called once per frame
	void Update()
	{
		refTransfrom.RotateAroundLocal(Vector3.up, ySpeed*Time.deltaTime);
	}
}
