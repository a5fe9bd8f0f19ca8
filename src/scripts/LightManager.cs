using UnityEngine;

/// <summary>
/// Class contain light effects.
/// </summary>
public class LightManager : MonoBehaviour 
{
	/// <summary>
	/// Linear light effect.
	/// </summary>
	[System.Serializable]
	public class PulseParam
	{
		/// <summary>
		/// Period in seconds of the ambient pulse.
		/// </summary>
		public float		duration = 1.0f;
		public Color		colMin = Color.black;
		public Color		colMax = Color.white;
	}
	
	/// <summary>
	/// Light structure.
	/// </summary>
	private class LightEntity
	{
		public Light			l;
		public LightEntity		next;
	}
	
	/// <summary>
	/// Root for all lights
	/// </summary>
	private LightEntity				lightRoot = null;
	
	/// <summary>
	/// Instance.
	/// </summary>
	private static LightManager		_singleton;
	
	/// <summary>
	/// Instance getter.
	/// </summary>
	public static LightManager instance
	{
		get { return _singleton; }
	}

    /// <summary>
    /// Light structure which describes onlight-offlight effect.
    /// </summary>
    [System.Serializable]
    public class Lighting
    {
        /// <summary>
        /// All lights.
        /// </summary>
        public GameObject[]			lights = null;
        /// <summary>
        /// Number of on-off flashes in one burst.
        /// </summary>
        public RangeValueInt		lightQuantity = new RangeValueInt(2, 5);
        public RangeValue			delay = new RangeValue(3.0f, 5.0f);
        public RangeValue			onTimeout = new RangeValue(0.05f, 0.1f);
        public RangeValue			offTimeout = new RangeValue(0.05f, 0.12f);

        /// <summary>
        /// Private delay left.
        /// </summary>
        private float timeleft = -1.0f;
        /// <summary>
        /// Ready to light quantity.
        /// </summary>
        private int lightLeft = 0;
        /// <summary>
        /// Current index of lights.
        /// </summary>
        private int curLightIndex = 0;
        /// <summary>
        /// Light status
        /// </summary>
        private bool isOnLight = false;

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public void Init()
        {
            // With no lights, timeleft stays negative and Update does nothing.
            lightLeft = 0;
            if (lights == null || lights.Length == 0)
            {
                timeleft = -1.0f;
            }
            else
            {
                timeleft = delay.GetRandom();
            }
        }
        
        /// <summary>
        /// Update this instance.
        /// </summary>
        public void Update()
        {
            if (timeleft >= 0.0f)
            {
                timeleft -= Timer.RealDelta;
                if (timeleft <= 0.0f)
                {
                    // While a burst is running, each expiry toggles the current light.
                    if (lightLeft > 0)
                    {
                        if (isOnLight)
                        {
                            OffLight();
                        }
                        else
                        {
                            OnLight();
                        }
                    }
                    else
                    {
                        StartLighting();
                    }
                }
            }
        }

        /// <summary>
        /// Start outisde lighting.
        /// </summary>
        private void StartLighting()
        {
            // This guard stops OnLightOutside from restarting a running burst. When idle, it cuts
            // the remaining delay short.
            if (lightLeft == 0 && !isOnLight)
            {
                lightLeft = lightQuantity.GetRandom();
                // Each burst starts again at the first light.
                curLightIndex = 0;
                OnLight();
            }
        }
        /// <summary>
        /// Switch on light
        /// </summary>
        private void OnLight()
        {
            isOnLight = true;
            lights[curLightIndex].SetActiveRecursively(true);
            timeleft = onTimeout.GetRandom();
        }
        /// <summary>
        /// Switch off light.
        /// </summary>
        private void OffLight()
        {
            isOnLight = false;
            lights[curLightIndex].SetActiveRecursively(false);

            // Next light
            if (++curLightIndex >= lights.Length)
            {
                curLightIndex = 0;
            }
            // Long left before office-light
            if (--lightLeft > 0)
            {
                timeleft = offTimeout.GetRandom();
            }
            else
            {
                timeleft = delay.GetRandom();
            }

        }

        /// <summary>
        /// Called when ray from window to owl character.
        /// </summary>
        public void OnLightOutside()
        {
            // OnLight indexes lights, so a burst needs at least one entry.
            if (lights != null && lights.Length > 0)
                StartLighting();
        }
    }

	public Lighting				lightings = new Lighting();
	
	public PulseParam			commonPulse;

	public GameObject			painLight = null;
	public float				painLightTimeout = 0.2f;
	
	private float				painLightTimeleft = -1.0f;
	
	// Use this for initialization
	void Awake() {
		// The last LightManager to run Awake becomes the instance.
		_singleton = this;
		lightings.Init();
		
		if (painLight != null)
		{
			painLight.active = false;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Update light
		lightings.Update();
		// Update pain light
		if (painLightTimeleft >= 0.0f)
		{
			// The pain timer only counts down while painLight is set.
			if (painLight != null)
			{
				painLightTimeleft -= Timer.RealDelta;
				if (painLightTimeleft <= 0.0f)
				{
					painLight.active = false;
					painLightTimeleft = -1.0f;
				}
			}
		}
		
		// The cosine starts at 1, so the colour is colMax at each multiple of duration and colMin
		// halfway between. With duration 1 it is colMax at whole seconds and colMin at half
		// seconds.
		float pulse = Time.time / commonPulse.duration * 2.0f * Mathf.PI;
		float k		= Mathf.Cos(pulse) * 0.5f + 0.5f;
		RenderSettings.ambientLight = Color.Lerp(commonPulse.colMin, commonPulse.colMax, k);
	}
	
	/// <summary>
	/// Add the light to list.
	/// </summary>
	/// <param name="l">Light.</param>
	private void AddLight(Light l)
	{
		LightEntity le = new LightEntity();
		le.l = l;
		// New lights are pushed onto the front of the list.
		le.next = lightRoot;
		lightRoot = le;
	}
	
	/// <summary>
	/// Remove the light from list.
	/// </summary>
	/// <param name="l">Light.</param>
	private void DelLight(Light l)
	{
		LightEntity lUpdate;
		LightEntity lPrev = null;
		
		for(lUpdate = lightRoot; lUpdate != null; lUpdate = lUpdate.next)
		{
			if (lUpdate.l == l)
			{
				break;
			}
			lPrev = lUpdate;
		}
		
		// A light that is not in the list is left untouched.
		if (lUpdate != null)
		{
			if (lPrev == null)
			{
				lightRoot = lUpdate.next;
			}
			else
			{
				lPrev.next = lUpdate.next;
			}
			lUpdate.next = null;
			// Destroys only the Light component, not its GameObject.
			Destroy(lUpdate.l);
		}
	}

	/// <summary>
	/// Call it after enemy take damage.
	/// </summary>
	/// <param name="pos">Enemy position.</param>
	public static void EnemyPainLight(Vector3 pos)
	{
		if (_singleton == null)
		{
			return;
		}
		
		if (_singleton.painLight != null)
		{
			_singleton.painLight.transform.position = pos;
			_singleton.painLight.active = true;
			// A repeated hit moves the light to the newest position and restarts the full timeout.
			_singleton.painLightTimeleft = _singleton.painLightTimeout;
		}
	}
}
