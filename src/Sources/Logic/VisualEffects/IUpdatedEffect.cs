/*
 * Contract for effects advanced by an explicit Update call.
 */
using UnityEngine;

public interface IUpdatedEffect
{
    void Update();
}
