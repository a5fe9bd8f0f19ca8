/*
 * Pulses a material colour property between two template colours on each Update. blinkTime
 * advances by blinkSpeed per second and wraps at 2, so |blinkTime-1| runs 1 to 0 to 1. This gives
 * blinkEndCol, then blinkBegCol, then back again, over a period of 2/blinkSpeed seconds, which is
 * 0.2 s at the default speed.
 */
using UnityEngine;

[System.Serializable]
public class ColorBlinkerTpl
{
	public float blinkSpeed = 10.0f;
	public Color blinkBegCol = new Color(1.0f, 0.0f, 0.0f, 1.0f);
	public Color blinkEndCol = new Color(1.0f, 0.8f, 0.8f, 1.0f);
	public string matColorPropName = "_OutlineColor";
}

public class ColorBlinkerUpdated : IUpdatedEffect
{
	ColorBlinkerTpl tpl;
	float blinkTime;
	Material refBlinkMaterial;
	
	public ColorBlinkerUpdated(Material srcMaterial, ColorBlinkerTpl srcTemplate)
	{
		tpl = srcTemplate;
		refBlinkMaterial = srcMaterial;
		blinkTime = 0.0f;
	}
	
	public void Update()
	{
		if(refBlinkMaterial!=null)
		{
			blinkTime += Time.deltaTime*tpl.blinkSpeed;
			if(blinkTime >= 2.0f)
				blinkTime -=2.0f;
			refBlinkMaterial.SetColor(tpl.matColorPropName, Color.Lerp(tpl.blinkBegCol, tpl.blinkEndCol, Mathf.Clamp01(Mathf.Abs(blinkTime - 1.0f))));
		}
	}
}
