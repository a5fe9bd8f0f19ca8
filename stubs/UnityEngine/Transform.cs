// Part of the stand-in for the Unity engine: Transform, the hierarchy with local and world pose.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> children = new List<Transform>();
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 position
		{
			get { return ReferenceEquals(m_parent, null) ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = ReferenceEquals(m_parent, null) ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(m_parent, null) ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = ReferenceEquals(m_parent, null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return ReferenceEquals(m_parent, null) ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		// setting the parent keeps the world position, rotation and scale
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				if (ReferenceEquals(value, m_parent))
					return;
				for (Transform p = value; !ReferenceEquals(p, null); p = p.m_parent)
				{
					if (ReferenceEquals(p, this))
						return;
				}
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				SetParentLocal(value);
				position = pos;
				rotation = rot;
				if (!ReferenceEquals(value, null))
				{
					Vector3 ps = value.lossyScale;
					scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
				}
				m_localScale = scale;
			}
		}

		// re-parent keeping the local values
		internal void SetParentLocal(Transform value)
		{
			if (!ReferenceEquals(m_parent, null))
				m_parent.children.Remove(this);
			m_parent = value;
			if (!ReferenceEquals(value, null))
			{
				value.children.Add(this);
				if (value.go.isPrefab && !go.isPrefab)
					Engine.MarkPrefab(go);
			}
		}

		public int childCount { get { return children.Count; } }

		public int GetChildCount()
		{
			return children.Count;
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		// a path of direct children names, "a/b"
		public Transform Find(string name)
		{
			Transform cur = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in cur.children)
				{
					if (c.go.name == part)
					{
						next = c;
						break;
					}
				}
				if (ReferenceEquals(next, null))
					return null;
				cur = next;
			}
			return cur;
		}

		internal Transform[] ChildrenCopy()
		{
			return children.ToArray();
		}

		/// <summary>
		/// The enumeration walks a snapshot of the children, so reparenting inside a foreach
		/// neither skips nor repeats a child here. Unity's enumerator reads the live children by
		/// index.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return ChildrenCopy().GetEnumerator();
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return ReferenceEquals(m_parent, null) ? local : m_parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = ReferenceEquals(m_parent, null) ? p : m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		public Vector3 InverseTransformDirection(Vector3 d)
		{
			return Quaternion.Inverse(rotation) * d;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// axis in local space, angle in radians
		public void RotateAroundLocal(Vector3 axis, float angle)
		{
			m_localRotation = m_localRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
		}

		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			Transform t = (Transform)source;
			m_localPosition = t.m_localPosition;
			m_localRotation = t.m_localRotation;
			m_localScale = t.m_localScale;
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}
