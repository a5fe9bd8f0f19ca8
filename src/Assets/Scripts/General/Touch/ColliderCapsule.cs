/*
 * Tests touch rays and slides against a capsule by reducing it to its core segment and comparing
 * squared distances with the radius. A single ray becomes a long finite segment, checked with the
 * segment-to-segment closest-point routine. A slide between two rays becomes two triangles
 * covering the swept area, checked with segment-to-triangle distance. The helpers are internal
 * static, so ColliderSphere reuses them with a zero-length segment.
 */
using UnityEngine;

// capsule around the segment of the axis through center; height is the full length, caps included
public class ColliderCapsule : ICollider
{
	Vector3 center;
	Vector3 axis;
	float   radius;
	float   height;

	public ColliderCapsule(Vector3 center, Vector3 dir, float radius, float height)
	{
		this.center = center;
		this.axis   = dir.normalized;
		this.radius = radius;
		this.height = height;
	}

	public float Radius
	{
		get { return radius; }
		set { radius = value; }
	}

	public float Height
	{
		get { return height; }
		set { height = value; }
	}

	public bool FatTraceTouch(Ray ray, float fatSize)
	{
		return TraceRay(ray, radius + fatSize);
	}

	public bool TraceTouch(Ray ray)
	{
		return TraceRay(ray, radius);
	}

	public bool TraceSlide(Ray from, Ray to)
	{
		Vector3 p0, p1;
		GetSegment(out p0, out p1);
		return SlideDistSqr(from, to, p0, p1, height + radius) <= radius * radius;
	}

	void GetSegment(out Vector3 p0, out Vector3 p1)
	{
		// The core segment's half-length excludes the caps. For example, height 4 and radius 1
		// give half 1, so the segment runs from center - axis to center + axis. A height under two
		// radii collapses it to the center point.
		float half = Mathf.Max(0f, height * 0.5f - radius);
		p0 = center - axis * half;
		p1 = center + axis * half;
	}

	bool TraceRay(Ray ray, float rad)
	{
		Vector3 p0, p1;
		GetSegment(out p0, out p1);
		return RayDistSqr(ray, p0, p1, height + rad) <= rad * rad;
	}

	// squared distance from the ray to the segment p0-p1; extent - reach of the shape from the segment middle
	internal static float RayDistSqr(Ray ray, Vector3 p0, Vector3 p1, float extent)
	{
		// The ray is cut to a finite length: its distance to the segment middle plus extent, which
		// reaches past the shape.
		float len = (ray.origin - (p0 + p1) * 0.5f).magnitude + extent;
		return SegmentSegmentDistSqr(ray.origin, ray.origin + ray.direction.normalized * len, p0, p1);
	}

	// squared distance between the segment p0-p1 and the surface swept by the rays from 'from' to 'to'
	internal static float SlideDistSqr(Ray from, Ray to, Vector3 p0, Vector3 p1, float extent)
	{
		Vector3 mid = (p0 + p1) * 0.5f;
		float len = Mathf.Max((from.origin - mid).magnitude, (to.origin - mid).magnitude) + extent;
		// both rays start at one eye: the swept surface is the plane piece between them
		len = 2f * len + (to.origin - from.origin).magnitude;
		Vector3 a0 = from.origin;
		Vector3 a1 = to.origin;
		Vector3 b0 = from.origin + from.direction.normalized * len;
		Vector3 b1 = to.origin + to.direction.normalized * len;
		// The quad a0, a1, b1, b0 is split along the a0-b1 diagonal into two triangles, and the
		// smaller distance is returned.
		float d0 = SegmentTriangleDistSqr(p0, p1, a0, a1, b1);
		float d1 = SegmentTriangleDistSqr(p0, p1, a0, b1, b0);
		return d0 < d1 ? d0 : d1;
	}

	internal static float SegmentSegmentDistSqr(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
	{
		Vector3 d1 = q1 - p1;
		Vector3 d2 = q2 - p2;
		Vector3 r  = p1 - p2;
		float a = Vector3.Dot(d1, d1);
		float e = Vector3.Dot(d2, d2);
		float f = Vector3.Dot(d2, r);
		float s = 0f;
		float t = 0f;
		// Both segments are points, so the result is the distance between them.
		if(a <= 1e-12f && e <= 1e-12f) {
			return r.sqrMagnitude;
		}
		if(a <= 1e-12f) {
			t = Mathf.Clamp01(f / e);
		} else {
			float c = Vector3.Dot(d1, r);
			if(e <= 1e-12f) {
				s = Mathf.Clamp01(-c / a);
			} else {
				float b = Vector3.Dot(d1, d2);
				float denom = a * e - b * b;
				// For near-parallel segments s stays 0, and the clamping below finds the matching
				// t.
				if(denom > 1e-6f * a * e) {
					s = Mathf.Clamp01((b * f - c * e) / denom);
				}
				// t is the parameter on the second segment closest to the chosen point on the
				// first. If it falls outside 0..1, it is clamped and s is recomputed for that end.
				t = (b * s + f) / e;
				if(t < 0f) {
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				} else if(t > 1f) {
					t = 1f;
					s = Mathf.Clamp01((b - c) / a);
				}
			}
		}
		return ((p1 + d1 * s) - (p2 + d2 * t)).sqrMagnitude;
	}

	internal static float SegmentTriangleDistSqr(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c)
	{
		Vector3 n = Vector3.Cross(b - a, c - a);
		// The flatness test is scaled by the edge lengths, so it does not depend on the triangle's
		// size.
		if(n.sqrMagnitude <= 1e-10f * (b - a).sqrMagnitude * (c - a).sqrMagnitude) {
			// flat triangle: its edges are all of it
			return EdgesDistSqr(p, q, a, b, c);
		}
		float dp = Vector3.Dot(n, p - a);
		float dq = Vector3.Dot(n, q - a);
		// The endpoints lie on opposite sides of the plane, or one lies on it. x is where the
		// segment meets the plane, and x inside the triangle means zero distance.
		if(dp != dq && dp * dq <= 0f) {
			Vector3 x = p + (q - p) * (dp / (dp - dq));
			if(IsInside(x, a, b, c, n)) {
				return 0f;
			}
		}
		// Otherwise the closest pair is either an edge and the segment, or an endpoint and the
		// face.
		float dist = EdgesDistSqr(p, q, a, b, c);
		float d = PointFaceDistSqr(p, a, b, c, n);
		if(d < dist) {
			dist = d;
		}
		d = PointFaceDistSqr(q, a, b, c, n);
		if(d < dist) {
			dist = d;
		}
		return dist;
	}

	static float EdgesDistSqr(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c)
	{
		float dist = SegmentSegmentDistSqr(p, q, a, b);
		float d = SegmentSegmentDistSqr(p, q, b, c);
		if(d < dist) {
			dist = d;
		}
		d = SegmentSegmentDistSqr(p, q, c, a);
		if(d < dist) {
			dist = d;
		}
		return dist;
	}

	static bool IsInside(Vector3 x, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
	{
		// x is inside when it lies on the inner side of all three edges for the normal's winding;
		// points on an edge count as inside.
		return Vector3.Dot(Vector3.Cross(b - a, x - a), n) >= 0f
			&& Vector3.Dot(Vector3.Cross(c - b, x - b), n) >= 0f
			&& Vector3.Dot(Vector3.Cross(a - c, x - c), n) >= 0f;
	}

	// squared distance to the triangle plane if the point projects inside it, else MaxValue
	static float PointFaceDistSqr(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
	{
		float dn = Vector3.Dot(n, p - a);
		// p is projected onto the plane along n. dn / |n| is the signed distance, so dn² / |n|² is
		// its square.
		Vector3 x = p - n * (dn / n.sqrMagnitude);
		if(!IsInside(x, a, b, c, n)) {
			return float.MaxValue;
		}
		return dn * dn / n.sqrMagnitude;
	}
}
