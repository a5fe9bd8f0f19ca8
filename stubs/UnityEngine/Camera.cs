// Part of the stand-in for the Unity engine: Camera, a real projection on the screen (origin bottom left).
// The camera looks down its transform's +Z with transform.up as up; z of a screen/viewport point is the
// distance along forward. Camera.main: the one set host-side, else the first active camera with isMain, else
// the first named "Main Camera".
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		// stand-in only: flags the main camera (Unity uses the "MainCamera" tag)
		public bool isMain;
		static Camera s_main;
		static Camera s_current;

		public static Camera main
		{
			get
			{
				if (s_main != null && s_main.gameObject.active) return s_main;
				Camera[] cams = allCameras;
				foreach (Camera c in cams) { if (c.isMain) return c; }
				foreach (Camera c in cams) { if (c.name == "Main Camera") return c; }
				return null;
			}
			set { s_main = value; }
		}

		// the camera being drawn; outside drawing, the first enabled camera by depth
		public static Camera current
		{
			get
			{
				if (s_current != null) return s_current;
				Camera[] cams = allCameras;
				return cams.Length > 0 ? cams[0] : null;
			}
			internal set { s_current = value; }
		}

		// enabled cameras on active objects, by depth (then by creation)
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (GameObject go in Engine.AllObjects)
				{
					if (!go.active) continue;
					foreach (Component c in go.components)
					{
						Camera cam = c as Camera;
						if (cam != null && cam.enabled) list.Add(cam);
					}
				}
				List<Camera> sorted = new List<Camera>();
				foreach (Camera c in list)
				{
					int i = sorted.Count;
					while (i > 0 && sorted[i - 1].depth > c.depth) i--;
					sorted.Insert(i, c);
				}
				return sorted.ToArray();
			}
		}

		internal static void ResetStatics()
		{
			s_main = null;
			s_current = null;
		}

		public Rect pixelRect
		{
			get
			{
				float w = Screen.width;
				float h = Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
			set
			{
				float w = Screen.width;
				float h = Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		/// <summary>
		/// Get-only here, always derived from pixelRect, unlike Unity, where aspect can also be
		/// set.
		/// </summary>
		public float aspect
		{
			get
			{
				Rect pr = pixelRect;
				return pr.height > 0f ? pr.width / pr.height : 1f;
			}
		}

		// half sizes of the view at distance z (camera space: x right, y up, z forward)
		void HalfSize(float z, out float hw, out float hh)
		{
			if (orthographic) hh = orthographicSize;
			else hh = z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			hw = hh * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hw, hh;
			HalfSize(local.z, out hw, out hh);
			return new Vector3(0.5f + 0.5f * local.x / hw, 0.5f + 0.5f * local.y / hh, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hw, hh;
			HalfSize(position.z, out hw, out hh);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pr = pixelRect;
			return new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		// from the near clip plane, away from the camera
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(origin, transform.forward);
			return new Ray(origin, origin - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
