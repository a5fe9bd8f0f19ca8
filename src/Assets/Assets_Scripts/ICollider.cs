/*
 * Declares collision-shape kinds and the ray-based touch and slide tests a collider implements.
 */
using UnityEngine;

public enum eColliderType
{
    sphere          = 0,
    mesh            = 1,
}
public interface ICollider
{
    bool FatTraceTouch(Ray ray, float fatSize);
    bool TraceTouch(Ray ray);
    bool TraceSlide(Ray from, Ray to);
}
