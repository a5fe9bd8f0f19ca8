/*
 * Base for effect objects; it starts turned off and has an empty Update for subclasses to
 * override.
 */
using UnityEngine;

public class EffectEntity
{
    protected bool turnedOff = true;

    public EffectEntity()
    {
        turnedOff = true;
    }

    public virtual void Update()
    {

    }
};
