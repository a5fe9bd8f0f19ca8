// Part of the stand-in for the Unity engine: the text screen (what each camera would draw) and the reset of the
// cameras', render settings' and application's statics.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public static partial class Engine
	{
		// Per enabled camera on an active object, by depth: a header line with the camera's path, then one line
		// per enabled Renderer or TextMesh on an active object in the camera's culling mask, in front of the
		// camera and overlapping the screen: its path, its pixel rectangle "(x,y wxh)" and a TextMesh's text.
		public static string DescribeScreen()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Camera cam in Camera.allCameras)
			{
				Camera.current = cam;
				sb.Append("camera ").Append(PathOf(cam.transform));
				sb.Append(cam.orthographic ? " (orthographic" : " (perspective").Append(", depth ");
				sb.Append(cam.depth.ToString(CultureInfo.InvariantCulture)).Append(")\n");
				foreach (GameObject go in AllObjects)
				{
					if (!go.active || (cam.cullingMask & (1 << go.layer)) == 0) continue;
					Renderer r = null;
					TextMesh tm = null;
					foreach (Component c in go.components)
					{
						if (r == null && c is Renderer && ((Renderer)c).enabled) r = (Renderer)c;
						if (tm == null && c is TextMesh) tm = (TextMesh)c;
					}
					if (r == null && tm == null) continue;
					Bounds b = r != null ? r.bounds : new Bounds(go.transform.position, 0.1f * go.transform.lossyScale);
					Rect pr;
					if (!ScreenRect(cam, b, out pr)) continue;
					sb.Append("  ").Append(PathOf(go.transform)).Append(" (");
					sb.Append(Mathf.RoundToInt(pr.x)).Append(',').Append(Mathf.RoundToInt(pr.y)).Append(' ');
					sb.Append(Mathf.RoundToInt(pr.width)).Append('x').Append(Mathf.RoundToInt(pr.height)).Append(')');
					if (tm != null) sb.Append(" \"").Append(tm.text).Append('"');
					sb.Append('\n');
				}
			}
			Camera.current = null;
			return sb.ToString();
		}

		// the pixel rectangle of the box's corners in front of the camera; false when nothing of it is seen
		static bool ScreenRect(Camera cam, Bounds b, out Rect res)
		{
			res = new Rect();
			Vector3 c = b.center;
			Vector3 e = b.extents;
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			bool seen = false;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				Vector3 p = cam.WorldToScreenPoint(corner);
				if (p.z < cam.nearClipPlane || p.z > cam.farClipPlane) continue;
				seen = true;
				minX = Mathf.Min(minX, p.x);
				maxX = Mathf.Max(maxX, p.x);
				minY = Mathf.Min(minY, p.y);
				maxY = Mathf.Max(maxY, p.y);
			}
			if (!seen) return false;
			Rect screen = cam.pixelRect;
			if (maxX < screen.xMin || minX > screen.xMax || maxY < screen.yMin || minY > screen.yMax) return false;
			res = new Rect(minX, minY, maxX - minX, maxY - minY);
			return true;
		}

		static string PathOf(Transform t)
		{
			string path = t.name;
			for (Transform p = t.parent; p != null; p = p.parent) path = p.name + "/" + path;
			return path;
		}

		static partial void OnReset()
		{
			Camera.ResetStatics();
			RenderSettings.ambientLight = RenderSettings.defaultAmbientLight;
			Application.systemLanguage = SystemLanguage.English;
		}
	}
}
