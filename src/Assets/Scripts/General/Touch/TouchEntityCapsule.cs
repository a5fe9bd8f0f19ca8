/*
 * Gives a touch entity a single capsule collider, built in Awake from the inspector radius and
 * height along local up, and resizes it while keeping the ratio of radius to height.
 */
using UnityEngine;
using System.Xml.Serialization;

public class TouchEntityCapsule : TouchEntityCollider
{
    public float               radius;
    public float               height;    

    protected void Awake()
    {
        base.Awake();
        this.refTransform      = this.transform;
        this.innerCollider     = new ICollider[1];
        this.innerCollider[0]  = new ColliderCapsule(Vector3.zero, Vector3.up, radius, height);
    }

    public override void SetSize(float size)
    {
        if((innerCollider[0] as ColliderCapsule).Height != size)
        {
            float radRatio = 1.0f;
            float heightPrev = (innerCollider[0] as ColliderCapsule).Height;
            // E.g. radius 0.5, height 2 and SetSize(4) give radius 1; a zero height uses ratio 1,
            // so the radius equals size.
            if(heightPrev > 0.0f)
                radRatio = (innerCollider[0] as ColliderCapsule).Radius / heightPrev;
            (innerCollider[0] as ColliderCapsule).Height = size;
            (innerCollider[0] as ColliderCapsule).Radius = radRatio * size;
        }
    }
}
