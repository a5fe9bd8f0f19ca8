/*
 * Contract for objects tested against a touch ray or slide rays, chained through next, with a
 * slice counter and a hit callback.
 */
using UnityEngine;

public interface ITouchEntity
{
    bool IsTouch();
    bool IsSlide();
    bool Touch(Ray ray);
    bool Slide(Ray from, Ray to);
    ITouchEntity next { get; set; }
    
    int SliceNumber { get; set; }
    void HitEvent(bool isSlice);
}
