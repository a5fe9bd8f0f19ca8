/*
 * Tests rays and slides against a sphere by passing ColliderCapsule's helpers a segment whose ends
 * are both the center. The distance to that segment is then the distance to the center.
 */
using UnityEngine;

public class ColliderSphere : ICollider
{
	Vector3 center;
	float   radius;

	public ColliderSphere(Vector3 center, float radius)
	{
		this.center = center;
		this.radius = radius;
	}

	public float Radius
	{
		get { return radius; }
		set { radius = value; }
	}

	public bool FatTraceTouch(Ray ray, float fatSize)
	{
		// A fat touch widens the radius by fatSize.
		float rad = radius + fatSize;
		return ColliderCapsule.RayDistSqr(ray, center, center, rad) <= rad * rad;
	}

	public bool TraceTouch(Ray ray)
	{
		return ColliderCapsule.RayDistSqr(ray, center, center, radius) <= radius * radius;
	}

	public bool TraceSlide(Ray from, Ray to)
	{
		return ColliderCapsule.SlideDistSqr(from, to, center, center, radius) <= radius * radius;
	}
}
