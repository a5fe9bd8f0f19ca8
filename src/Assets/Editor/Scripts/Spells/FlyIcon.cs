/*
 * Animates an icon from a point seen by a world camera to a place on the interface camera's layer.
 * When it arrives it spawns an optional end effect, calls the finish callback and destroys itself.
 * CreateInstance maps the start point and size into interface space at the target's depth, spawns
 * the prefab and fills in the fields. Update then interpolates position and scale by the elapsed
 * fraction of flyTime. An optional taker makes the end point follow a moving position every frame.
 */
using UnityEngine;

public class FlyIcon : MonoBehaviour
{
	public delegate void FinishFlyDelegate(int param);

	[System.Serializable]
	public class Parameters
	{
		// sprite on the interface layer, takes the material of the flight
		public GameObject iconPrefab;
		// effect at the end of a flight
		public GameObject flyEndFx;
		public float flyTime = 0.6f;
	}

	private Vector3 fromPos;
	private Vector3 toPos;
	private Vector3 fromScale;
	private Vector3 toScale;
	private float flyTime;
	private float progress;
	private FinishFlyDelegate onFinish;
	private int finishParam;
	private GameObject flyEndFx;
	private MagicLine.IMagicTaker taker;

	// icon flying from fromPos seen by cam (size fromSize) to toPos on the interface (size toSize)
	public static FlyIcon CreateInstance(Camera cam, Vector3 fromPos, float fromSize, Vector3 toPos, Vector2 toSize, Material mat, FinishFlyDelegate onFinish, int param)
	{
		FlyIcon.Parameters flyParams = InterfaceManager.instance.flyIcon;
		if (flyParams.iconPrefab == null)
		{
			// With no prefab configured, no icon is made and the caller gets null, so onFinish is
			// never called.
			return null;
		}

		// the start on the interface, at the depth of the end
		Camera guiCam = ExorcCamera.instance.interfaceCamera;
		// This is the target's distance along the interface camera's view direction. Both screen
		// points get this z, so the icon starts in the target's plane.
		float depth = Vector3.Dot(toPos - guiCam.transform.position, guiCam.transform.forward);
		Vector3 scrPos = cam.WorldToScreenPoint(fromPos);
		Vector3 scrTop = cam.WorldToScreenPoint(fromPos + cam.transform.up * fromSize);
		scrPos.z = depth;
		scrTop.z = depth;
		Vector3 guiPos = guiCam.ScreenToWorldPoint(scrPos);
		// The start size is fromSize measured along the source camera's up on screen, then
		// measured again in interface world units at that depth.
		float guiSize = (guiCam.ScreenToWorldPoint(scrTop) - guiPos).magnitude;

		GameObject go = (GameObject)Instantiate(flyParams.iconPrefab, guiPos, flyParams.iconPrefab.transform.rotation);
		if (mat != null)
		{
			go.renderer.material = mat;
		}
		FlyIcon icon = go.AddComponent<FlyIcon>();
		icon.fromPos = guiPos;
		icon.toPos = toPos;
		icon.fromScale = new Vector3(guiSize, guiSize, 1.0f);
		icon.toScale = new Vector3(toSize.x, toSize.y, 1.0f);
		icon.flyTime = flyParams.flyTime;
		icon.progress = 0.0f;
		icon.onFinish = onFinish;
		icon.finishParam = param;
		go.transform.localScale = icon.fromScale;
		return icon;
	}

	public void SetFlyEndFx(GameObject fx)
	{
		flyEndFx = fx;
	}

	// the icon flies to the taker, following it
	public void SetTaker(MagicLine.IMagicTaker refTaker)
	{
		taker = refTaker;
	}

	void Update()
	{
		if (taker != null)
		{
			// Following the taker moves the end point, so the path bends toward wherever the taker
			// is now.
			toPos = taker.TakingTargetPos;
		}
		// progress is the elapsed fraction. For example, flyTime 0.6 at 60 fps adds about 0.028
		// per frame, so the icon arrives after about 36 frames.
		progress += Time.deltaTime / flyTime;
		if (progress < 1.0f)
		{
			transform.position = Vector3.Lerp(fromPos, toPos, progress);
			transform.localScale = Vector3.Lerp(fromScale, toScale, progress);
			return;
		}

		transform.position = toPos;
		transform.localScale = toScale;
		if (flyEndFx != null)
		{
			GameObject fx = (GameObject)Instantiate(flyEndFx, toPos, flyEndFx.transform.rotation);
			ParticleSystem fxSys = fx.GetComponent<ParticleSystem>();
			// The effect lives for its particle duration, or for one second if it has no
			// ParticleSystem.
			Destroy(fx, fxSys != null ? fxSys.duration : 1.0f);
		}
		if (onFinish != null)
		{
			onFinish(finishParam);
		}
		Destroy(gameObject);
	}
}
