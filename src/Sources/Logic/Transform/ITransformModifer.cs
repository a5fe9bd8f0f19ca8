/*
 * Contract for modifiers that change a position and rotation in place, bracketed by Launch and
 * Finish.
 */
using UnityEngine;

public interface ITransformModifer
{
    void Launch();
    bool Process(ref Vector3 pos, ref Quaternion rot);
    void Finish();
}
