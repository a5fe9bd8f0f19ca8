/*
 * Shakes the camera by inserting a transform modifier into CameraMoveControl's modifier list.
 * LaunchShake uses the description at templateList[shakeTemplate] when that index is in range,
 * otherwise the description passed in, and wraps it in a CamShakeModifier that is inserted and
 * then launched. Each frame the modifier counts its delay and timeout down in real time and sums
 * every horizontal and vertical wave at the elapsed time. It applies the two sums either as Euler
 * angles on the rotation or as an offset along the rotated right and up axes. instance is set in
 * Awake and is null before then.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
	[System.Serializable]
	public class WaveDescribe
	{
		public float period = 0.2f;
		public float amplitude = 0.1f;
		public WaveDescribe()
		{
			period = 0.2f;
			amplitude = 0.1f;
		}
		public WaveDescribe(float fPeriod, float fAmplitude)
		{
			period = fPeriod;
			amplitude = fAmplitude;
		}
		public float Value(float time)
		{
			if(period <= 0f) {
				return 0f;
			}
			// Times past one period wrap to their fractional part, so the wave repeats; a time of
			// exactly one period stays at t = 1, which gives zero.
			float t = time/period;
			if(t > 1f) {
				t = Mathf.Clamp01(t - Mathf.Floor(t));
			}
			// The cubic is zero at t = 0, 0.5 and 1, and the 32/3 factor makes t = 0.25 give
			// exactly +amplitude: 2*0.015625 - 3*0.0625 + 0.25 = 0.09375, and 0.09375 * 32/3 = 1.
			// By the same scaling, t = 0.75 gives -amplitude.
			return amplitude * (2f*t*t*t - 3f*t*t + t) * 32f/3f;
		}
	}
	[System.Serializable]
	public class ShakeDescribe
	{
		public int shakeTemplate = -1;
		public float delay;
		public float timeout;
		public enum ShakeType
		{
			degreeAngle,
			offset
		}
		public ShakeType type;
		public WaveDescribe[] verticalWave;
		public WaveDescribe[] horizontalWave;
		public ShakeDescribe()
		{
			shakeTemplate = -1;
			delay = 0f;
			timeout = 0f;
			verticalWave = null;
			horizontalWave = null;
			type = ShakeType.degreeAngle;
		}
	}
	public ShakeDescribe[] templateList;
    private static CameraShaker _singleton;
	public static CameraShaker instance
	{
		get
		{
			return _singleton;
		}
	}
	void Awake()
	{
		_singleton = this;
	}

	public void LaunchShake(ShakeDescribe shake)
	{
		CamShakeModifier mod = null;
		if(templateList != null && shake.shakeTemplate >= 0 && shake.shakeTemplate < templateList.Length) {
			// The template description is stored by reference, so every shake launched from the
			// same template reads the same wave arrays.
			mod = new CamShakeModifier(templateList[shake.shakeTemplate]);
		} else {
			mod = new CamShakeModifier(shake);
		}
		if(mod != null) {
			CameraMoveControl.instance.modifiers.Insert(mod);
			mod.Launch();
		}
	}
	public class CamShakeModifier : TransformMod
	{
		ShakeDescribe refDescr;
		float time;
		float period;
		float timeleft = -1f;
		public CamShakeModifier(ShakeDescribe shake)
		{
			refDescr = shake;
			time = 0f;
			// timeleft covers the delay plus any positive timeout. For example, delay 0.5 and
			// timeout 1 start it at 1.5.
			timeleft = shake.delay;
			if(shake.timeout > 0f) {
				timeleft += shake.timeout;
			}
			period = 60f;
		}
		public override void Launch ()
		{
			base.Launch();
		}
		public override bool Process (ref Vector3 pos, ref Quaternion rot)
		{
			if(!isFinished) {
				if(timeleft >= 0f) {
					timeleft -= Timer.RealDelta;
					if(timeleft <= 0f) {
						timeleft = -1f;
						if(refDescr.timeout >= 0f) {
							isFinished = true;
							return false;
						}
					} else {
						// While timeleft is still above timeout, only the delay has elapsed and
						// the pose passes through unchanged. With a negative timeout, the shake
						// starts once the delay runs out and never finishes on its own.
						if(refDescr.timeout < 0f || timeleft > refDescr.timeout) {
							return true;
						}
					}
				}
				time += Timer.RealDelta;
				// The wave clock wraps every 60 seconds.
				if(time >= period) {
					time -= period;
				}
				float angHorz = 0f;
				foreach(WaveDescribe w in refDescr.horizontalWave) {
					angHorz += w.Value(time);
				}
                float angVert = 0f;
				foreach(WaveDescribe w in refDescr.verticalWave) {
					angVert += w.Value(time);
				}

				switch(refDescr.type) {
				case ShakeDescribe.ShakeType.degreeAngle:
					rot = rot * Quaternion.Euler(0f, angHorz, angVert);
					break;
				case ShakeDescribe.ShakeType.offset:
					pos += angHorz * (rot * Vector3.right) + angVert * (rot * Vector3.up);
					break;
				}
			}
			return base.Process (ref pos, ref rot);
		}
		public override void Finish ()
		{
			base.Finish ();
		}
    }
}
