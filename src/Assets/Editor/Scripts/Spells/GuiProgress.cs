using UnityEngine;

public class GuiProgress : MonoBehaviour
{
	// bars of the progress, the first is the lowest; a bar is scaled along x by its progress
	public Transform[] layers;

	private float progress = 0.0f;
	private int progressLayer = 0;

	public float Progress
	{
		get
		{
			return progress;
		}
		set
		{
			progress = Mathf.Clamp01(value);
			UpdateLayers();
		}
	}

	// the bar that Progress drives: the bars under it are full, the bars over it are empty
	public int ProgressLayer
	{
		get
		{
			return progressLayer;
		}
		set
		{
			progressLayer = value;
			UpdateLayers();
		}
	}

	private void UpdateLayers()
	{
		for (int i = 0; i < layers.Length; i++)
		{
			float layerProgress = progress;
			if (i < progressLayer)
			{
				layerProgress = 1.0f;
			}
			else if (i > progressLayer)
			{
				layerProgress = 0.0f;
			}
			Vector3 scale = layers[i].localScale;
			scale.x = layerProgress;
			layers[i].localScale = scale;
		}
	}
}
