/*
 * Scrolls a named texture offset on refRender at speed per second of Timer.RealDelta, keeping each
 * component within [0,1).
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour
{
	public string textureName = "_MainTex";
	public Renderer refRender;
	public Vector2 speed = Vector2.zero;
	public bool randomStart = true;
	
	private Vector2 curUV = Vector2.zero;
	
	void Awake()
	{
		// Only axes that move get a random start offset.
		if (randomStart) {
			if (speed.x != 0) curUV.x = Random.value;
			if (speed.y != 0)curUV.y = Random.value;
		}
		else curUV = Vector2.zero;
	}
	
	void Update()
	{
		if (refRender != null)
		{
			// The offset is applied before it advances, so the first frame shows the starting
			// value.
			refRender.material.SetTextureOffset(textureName, curUV);
			
			curUV += (speed * Timer.RealDelta);
			if (curUV.x < 0) curUV.x += 1.0f;
			else if (curUV.x >= 1.0f) curUV.x -= 1.0f;
			if (curUV.y < 0) curUV.y += 1.0f;
			else if (curUV.y >= 1.0f) curUV.y -= 1.0f;
		}
	}
}
