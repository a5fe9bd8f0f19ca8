/*
 * A camera transform modifier that takes its position and rotation from an animated helper object
 * created under the camera rig. ChangeAniclip creates the helper on first use, swaps in the clip
 * and plays it forward or backward. Process then copies the helper's world pose into the output
 * each frame. Finish destroys the helper and clears the clip.
 */
using UnityEngine;

public class TrackAniModifier : TransformMod
{
	protected Animation refAni = null;
	protected string aniName = null;
	protected Vector3 aniPos = Vector3.zero;
	protected Quaternion aniRot = Quaternion.identity;
	AnimationClip aniClip = null;
	float aniSpeed = 1f;
	// finish the modifier (and leave the set) once the track ends; else hold the track end pose
	bool finishOnEnd = false;

	public TrackAniModifier(bool isFinishOnEnd)
	{
		finishOnEnd = isFinishOnEnd;
	}

	public bool IsPlaying
	{
		get
		{
			return refAni != null && refAni.isPlaying;
		}
	}

	public override void Launch ()
	{
		base.Launch();
		if(refAni != null && aniName != null) {
			PlayTrack();
		}
	}

	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		if(isFinished) {
			return false;
		}
		if(refAni == null) {
			// With no track yet, the base modifier decides the pose.
			return base.Process (ref pos, ref rot);
		}
		aniPos = refAni.transform.position;
		aniRot = refAni.transform.rotation;
		pos = aniPos;
		rot = aniRot;
		// The ended track's pose is still copied out before the modifier reports false.
		if(finishOnEnd && !refAni.isPlaying) {
			isFinished = true;
			return false;
		}
		return base.Process (ref pos, ref rot);
	}

	public override void Finish ()
	{
		if(refAni != null) {
			Object.Destroy(refAni.gameObject);
			refAni = null;
		}
		aniClip = null;
		aniName = null;
		base.Finish ();
	}

	public virtual void ChangeAniclip (AnimationClip srcAniClip, bool isForward, float speed = 1f)
	{
		if(srcAniClip == null) {
			if(refAni != null) {
				StopPlay();
				if(aniClip != null) {
					refAni.RemoveClip(aniClip);
				}
			}
			aniClip = null;
			aniName = null;
			return;
		}
		if(refAni == null) {
			// the track moves the camera in the frame of its rig (the camera's parent)
			GameObject trackObj = new GameObject("TrackAniModifier");
			trackObj.transform.parent = CameraMoveControl.instance.transform.parent;
			trackObj.transform.localPosition = Vector3.zero;
			refAni = trackObj.AddComponent<Animation>();
			// Keeps the Animation from playing on its own before a clip is chosen.
			refAni.playAutomatically = false;
		}
		// The same clip is not added again; only the speed and direction change before it replays.
		if(aniClip != srcAniClip) {
			if(aniClip != null) {
				refAni.RemoveClip(aniClip);
			}
			aniClip = srcAniClip;
			aniName = srcAniClip.name;
			refAni.AddClip(srcAniClip, aniName);
		}
		aniSpeed = isForward ? speed : -speed;
		PlayTrack();
	}

	// stay on the current track pose
	public void StopPlay()
	{
		if(refAni == null) {
			return;
		}
		// Sample applies the pose for the current time before stopping, so aniPos and aniRot match
		// where the track stood.
		refAni.Sample();
		refAni.Stop();
		aniPos = refAni.transform.position;
		aniRot = refAni.transform.rotation;
	}

	void PlayTrack()
	{
		AnimationState a = refAni[aniName];
		a.speed = aniSpeed;
		refAni.Play(aniName);
		// Backward play starts from the end. For example, speed -1 on a 2 s clip starts at time 2
		// and runs toward 0.
		a.time = aniSpeed < 0f ? a.length : 0f;
	}
}
