/*
 * Contract for touch zones: StartTouch takes a game ray and a GUI ray, and zones chain through
 * next.
 */
using UnityEngine;

public interface ITouchZone
{
    ITouchZone StartTouch(Ray gameRay, Ray guiRay);
    bool MoveTouch(Ray to);
    void EndTouch();
    ITouchZone next { get; set; }
}
