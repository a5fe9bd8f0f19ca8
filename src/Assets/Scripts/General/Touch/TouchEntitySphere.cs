using UnityEngine;

public class TouchEntitySphere : TouchEntityCollider
{
    public float               radius;

    protected void Awake()
    {
        base.Awake();
        this.refTransform      = this.transform;
        this.innerCollider     = new ICollider[1];
        // The radius is read once here. Later size changes must go through SetSize.
        this.innerCollider[0]  = new ColliderSphere(Vector3.zero, radius);
    }

    public override void SetSize(float size)
    {
        if((innerCollider[0] as ColliderSphere).Radius != size)
        {
            (innerCollider[0] as ColliderSphere).Radius = size;
        }
    }
}
