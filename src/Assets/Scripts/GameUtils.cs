using UnityEngine;

// Common game helpers. Angles are in degrees.
public static class GameUtils
{
	// Point in the frame of a camera bone (or the camera), placed by SetupTransformPointsForCamera
	[System.Serializable]
	public class TransformPoint
	{
		public string name;
		public Vector3 pos;
		public Quaternion rot = Quaternion.identity;
	}

	//-----------------------------------------------
	// chance in percents (0...100)
	public static bool ChanceIsSucessfull(float chance)
	{
		// A chance of 0 or less never succeeds. A chance above 100 always does.
		return Random.Range(0.0f, 100.0f) < chance;
	}

	//-----------------------------------------------
	// Angle of the direction: 0 - right, 90 - up, in [0, 360)
	public static float GetAngleFromDir(Vector2 dir)
	{
		// Atan2 gives (-180, 180]. Negatives are moved up by a full turn.
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
		if (angle < 0.0f)
			angle += 360.0f;
		// A tiny negative angle plus 360 can round to exactly 360 in float, so it is folded back
		// to 0.
		if (angle >= 360.0f)
			angle -= 360.0f;
		return angle;
	}

	// Unit direction for the angle (inverse of GetAngleFromDir)
	public static Vector2 DirForAngle(float angle)
	{
		float rad = angle * Mathf.Deg2Rad;
		return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
	}

	// Signed shortest difference a - b in (-180, 180]
	public static float GetAngleDelta(float a, float b)
	{
		// C# % keeps the sign of a - b, so d lies in (-360, 360) before folding. For example, a =
		// 10, b = 350: -340 becomes 20.
		float d = (a - b) % 360.0f;
		if (d > 180.0f)
			d -= 360.0f;
		else if (d <= -180.0f)
			d += 360.0f;
		return d;
	}

	public static Vector2 RotateClock90(Vector2 v)
	{
		// For example, (1, 0) becomes (0, -1).
		return new Vector2(v.y, -v.x);
	}

	public static float Vector2Cross(Vector2 a, Vector2 b)
	{
		// Positive when b lies counterclockwise of a, zero when they are parallel.
		return a.x * b.y - a.y * b.x;
	}

	//-----------------------------------------------
	// Billboard rotation toward the main camera; onlyY - turn around Y only, fromCamera - look away from it
	public static Quaternion GetRotateToCamera(Vector3 pos, bool onlyY, bool fromCamera)
	{
		Transform camTr = ExorcCamera.instance.refDefaultCamera.transform;
		Vector3 dir = camTr.position - pos;
		if (fromCamera)
			dir = -dir;
		if (onlyY)
		{
			// Flattened so the result turns about Y only and keeps the model upright.
			dir.y = 0.0f;
			return Quaternion.LookRotation(dir, Vector3.up);
		}
		return Quaternion.LookRotation(dir, camTr.up);
	}

	public static Quaternion GetRotateOnlyY(Quaternion rot)
	{
		Vector3 fwd = rot * Vector3.forward;
		// Yaw is taken from the forward vector's XZ direction, so pitch and roll are dropped.
		return Quaternion.Euler(0.0f, Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg, 0.0f);
	}

	public static Quaternion GetRotateByDir(Vector3 dir)
	{
		return Quaternion.LookRotation(dir, Vector3.up);
	}

	public static Vector3 PositionOnHeight(Vector3 pos, float height)
	{
		pos.y = height;
		return pos;
	}

	//-----------------------------------------------
	// Point of the viewport rectangle (x0...x1, y0...y1) at distance dist before the main camera
	public static Vector3 GetRandomPosInCamera(float x0, float x1, float y0, float y1, float dist)
	{
		Vector3 vp = new Vector3(Random.Range(x0, x1), Random.Range(y0, y1), dist);
		return ExorcCamera.instance.refDefaultCamera.ViewportToWorldPoint(vp);
	}

	// relPos of cam onto the same screen point of cam2 at distance offset.z; toPos: cam2 forward turned by angle
	public static void SetCamRelationPos(out Vector3 pos, out Vector3 toPos, Camera cam, Vector3 relPos, Camera cam2, Vector3 offset, Vector3 angle)
	{
		Vector3 vp = cam.WorldToViewportPoint(relPos);
		// The viewport z is the distance before cam2.
		vp.z = offset.z;
		Transform camTr = cam2.transform;
		// offset.x and offset.y shift within cam2's view plane.
		pos = cam2.ViewportToWorldPoint(vp) + camTr.rotation * new Vector3(offset.x, offset.y, 0.0f);
		toPos = pos + (camTr.rotation * Quaternion.Euler(angle)) * Vector3.forward;
	}

	// pos from the frame of the camera bone named by the point (or the camera) to world, rot toward the camera
	public static void SetupTransformPointsForCamera(TransformPoint[] points)
	{
		Transform camTr = ExorcCamera.instance.refDefaultCamera.transform;
		foreach (TransformPoint p in points)
		{
			Transform frame = null;
			if (!string.IsNullOrEmpty(p.name))
				frame = FindBoneWithName(camTr, p.name);
			if (frame == null)
				frame = camTr;
			// Overwrites p.pos in place, so a second call would transform the already placed point
			// again.
			p.pos = frame.TransformPoint(p.pos);
			p.rot = GetRotateToCamera(p.pos, true, false);
		}
	}

	//-----------------------------------------------
	// Depth-first search of the bone (root included); name can be a path "a/b"
	public static Transform FindBoneWithName(Transform root, string name)
	{
		if (root.name == name)
			return root;
		// Transform.Find resolves a path only below the given node, so the path is tried at each
		// node on the way down.
		if (name.IndexOf('/') >= 0)
		{
			Transform t = root.Find(name);
			if (t != null)
				return t;
		}
		foreach (Transform child in root)
		{
			Transform bone = FindBoneWithName(child, name);
			if (bone != null)
				return bone;
		}
		return null;
	}

	public static void SetLayer(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform child in obj.transform)
		{
			SetLayer(child.gameObject, layer);
		}
	}

	public static void SetTransformX(Transform t, float x)
	{
		Vector3 pos = t.localPosition;
		pos.x = x;
		t.localPosition = pos;
	}

	// animation runs even if the model is invisible
	public static void SetupAnimation(Animation ani)
	{
		if (ani == null)
			return;
		// Offscreen updating keeps skinned bounds moving with the animation, so culling does not
		// freeze the model.
		VerCon.SetAnimationAlwaysPlaying(ani);
		SkinnedMeshRenderer[] smesh = ani.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer r in smesh)
		{
			r.updateWhenOffscreen = true;
		}
	}

	//-----------------------------------------------
	public static void ChangeMaterialTransparency(Material mat, float alpha)
	{
		Color col = mat.color;
		col.a = alpha;
		mat.color = col;
	}

	public static void ChangeModelMaterialTo(GameObject model, Material mat)
	{
		Renderer[] renders = model.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renders)
		{
			r.material = mat;
		}
	}

	//-----------------------------------------------
	// Masked index list: bit i of the mask allows indices[i], mask 0 allows all
	public static bool IsMaskedListContainIndex(int[] indices, int mask, int index)
	{
		return ListPosition(indices, mask, index) >= 0;
	}

	// cur stands before prev in the masked list (nearer the list front)
	public static bool IsForward(int[] indices, int cur, int prev, int mask)
	{
		// A missing index has position -1, so it counts as the front. When both are missing, the
		// result is false.
		return ListPosition(indices, mask, cur) < ListPosition(indices, mask, prev);
	}

	// Index following cur in the masked list (cycled), -1 if cur is not in it
	public static int NextInList(int[] indices, int cur, int mask)
	{
		int pos = ListPosition(indices, mask, cur);
		if (pos < 0)
			return -1;
		// The loop wraps back to cur's own slot, so cur is returned when it is the only allowed
		// entry. For example, with indices {5, 7, 9} and a mask allowing slots 0 and 2, the entry
		// after 9 is 5.
		for (int i = 1; i <= indices.Length; i++)
		{
			int next = (pos + i) % indices.Length;
			if (mask == 0 || IntegerMask.IsMasked(next, mask))
				return indices[next];
		}
		return -1;
	}

	private static int ListPosition(int[] indices, int mask, int index)
	{
		for (int i = 0; i < indices.Length; i++)
		{
			// With duplicate indices, the first allowed slot counts.
			if (indices[i] != index)
				continue;
			if (mask == 0 || IntegerMask.IsMasked(i, mask))
				return i;
		}
		return -1;
	}

	//-----------------------------------------------
	// Buying of the full version (product 4)
	public static void LaunchFullVersionPurchase()
	{
		PurchasePrompt.LaunchPurchase(4, false);
	}
}
