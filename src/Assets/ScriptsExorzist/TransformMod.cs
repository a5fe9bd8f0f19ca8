/*
 * A base pose modifier: Process reports it alive until Finish runs, and Launch revives it.
 */
using UnityEngine;

public class TransformMod : ITransformModifer
{
	public bool isFinished = false;

	public virtual void Launch()
	{
		isFinished = false;
	}

	public virtual bool Process(ref Vector3 pos, ref Quaternion rot)
	{
		return !isFinished;
	}

	public virtual void Finish()
	{
		isFinished = true;
	}
}
