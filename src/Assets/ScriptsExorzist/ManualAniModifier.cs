/*
 * Poses the camera from an animation clip held at a chosen progress, not a playing one.
 * SetAniProgress samples the clip at normalized time k and caches the pose, and Process copies
 * that pose out each frame.
 */
using UnityEngine;

public class ManualAniModifier : TrackAniModifier
{
	public ManualAniModifier() : base(false)
	{
	}

	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		if(isFinished) {
			return false;
		}
		if(refAni == null) {
			return true;
		}
		pos = aniPos;
		rot = aniRot;
		return base.Process (ref pos, ref rot);
	}

	public override void Finish ()
	{
		base.Finish ();
	}

	public override void ChangeAniclip (AnimationClip srcAniClip, bool isForward, float speed)
	{
		base.ChangeAniclip (srcAniClip, isForward, speed);
		if(refAni != null) {
			refAni.Stop();
		}
	}
	public void SetAniProgress(float k)
	{
		if(refAni == null) {
			return;
		}
		AnimationState a = refAni[aniName];
		if(a != null) {
			refAni.Play(aniName);
			a.normalizedTime = k;
			// Sampling applies the frame at the set time to the transform, and stopping keeps the
			// animation from advancing by itself.
			refAni.Sample();
			refAni.Stop();
			aniRot = refAni.transform.rotation;
			aniPos = refAni.transform.position;
		}
	}
}
