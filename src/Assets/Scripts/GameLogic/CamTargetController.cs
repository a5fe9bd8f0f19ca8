/*
 * Owns a single ToPosModifier in the camera's modifier list. Launch inserts a new one or retargets
 * the existing one, BackReturn asks it to return, and Finish removes it. IsStanding and IsFinished
 * read its state, and having no modifier counts as finished.
 */
using UnityEngine;

// moves the main camera of a dialog scene to a target place and back
public class CamTargetController : MonoBehaviour
{
	public Vector3		moveToPos = Vector3.zero;
	public Vector3		moveToDir = Vector3.forward;
	public float		moveTime = 1.0f;
	public float		returnTime = 1.0f;

	private ToPosModifier	camModificator = null;

	public bool IsStanding { get { return camModificator != null && camModificator.IsStandIn; } }
	public bool IsFinished { get { return camModificator == null || camModificator.IsStandOut; } }

	public void Launch()
	{
		// A modifier that has fully returned is removed and replaced below by a fresh one.
		if (camModificator != null && camModificator.IsStandOut)
		{
			// returned: the camera has dropped it
			CameraMoveControl.instance.modifiers.Delete(camModificator);
			camModificator = null;
		}
		if (camModificator == null)
		{
			camModificator = new ToPosModifier(moveToPos, moveToDir, moveTime);
			CameraMoveControl.instance.modifiers.Insert(camModificator);
		}
		else
		{
			camModificator.ChangeTarget(moveToPos, moveToDir, moveTime);
		}
		camModificator.Launch();
	}

	public void BackReturn()
	{
		if (camModificator != null)
		{
			camModificator.ReturnToOriginal(returnTime);
		}
	}

	public void Finish()
	{
		if (camModificator != null)
		{
			CameraMoveControl.instance.modifiers.Delete(camModificator);
			camModificator = null;
		}
	}
}
