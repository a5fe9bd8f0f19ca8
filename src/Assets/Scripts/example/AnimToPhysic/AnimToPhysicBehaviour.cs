/*
 * Wraps an AnimToPhysic: launches it on enable when autoStart is set, updates it in LateUpdate,
 * and destroys this object once Update returns true.
 */
using UnityEngine;

public class AnimToPhysicBehaviour : MonoBehaviour
{
    public AnimToPhysic aniToPhys;

    public bool autoStart = true;

    void OnEnable()
    {
        if (autoStart)
            aniToPhys.Launch();
    }

    void LateUpdate()
    {
        if (aniToPhys.Update())
        {
            DestroyObject(gameObject);
        }
    }

    public void SetScale(Vector3 scale)
    {
        aniToPhys.SetScale(scale);
    }
}
