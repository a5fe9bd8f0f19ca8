using UnityEngine;

// shows the slice directions that build a combo, and the combo found
public class ComboRender : MonoBehaviour
{
	public enum ESpriteType
	{
		direction,
		symbol
	}

	private static ComboRender _singleton;
	public static ComboRender instance { get { return _singleton; } }

	// sprite slots, from the left, one a direction (4)
	public Renderer[] sprites;
	// arrow of a direction, pointing up
	public Material dirMaterial;

	public EffectManager.FxDescribe dirFx;
	public EffectManager.FxDescribe symbolFx;

	private bool[] isShown;

	void Awake()
	{
		_singleton = this;
		isShown = new bool[sprites.Length];
		UpdateSprites();
	}

	// the slots stay as set, whatever activates the interface around them
	void LateUpdate()
	{
		UpdateSprites();
	}

	private void UpdateSprites()
	{
		for (int i = 0; i < sprites.Length; i++)
		{
			if (sprites[i].gameObject.active != isShown[i])
			{
				sprites[i].gameObject.active = isShown[i];
			}
		}
	}

	public void ClearSprites()
	{
		for (int i = 0; i < isShown.Length; i++)
		{
			isShown[i] = false;
		}
		UpdateSprites();
	}

	public void SetDirSprite(int idx, TrailManager.ETrailDirection dir)
	{
		sprites[idx].material = dirMaterial;
		// from top, every next direction turns 45 degrees clockwise
		sprites[idx].transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -45.0f * ((int)dir - (int)TrailManager.ETrailDirection.top));
		isShown[idx] = true;
		UpdateSprites();
	}

	public void AddComboSprite(ComboSystem.EComboId id)
	{
		sprites[0].material = ComboSystem.instance.GetComboMaterial(id);
		sprites[0].transform.localRotation = Quaternion.identity;
		isShown[0] = true;
		UpdateSprites();
	}

	public void OnSpriteEffect(int idx, ESpriteType t)
	{
		EffectManager.FxDescribe fx = (t == ESpriteType.direction) ? dirFx : symbolFx;
		Vector3 fxPos = sprites[idx].transform.TransformPoint(-5.0f * Vector3.forward);
		EffectManager.instance.CreateEffect(fx, fxPos, Vector3.forward);
	}
}
