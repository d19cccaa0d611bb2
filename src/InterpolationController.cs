using UnityEngine;

/// <summary>
/// How far the current frame is between the last physics step and the next, from 0 to 1.
/// </summary>
public static class InterpolationController
{
    public static float InterpolationFactor { get => (Time.time - Time.fixedTime) / Time.fixedDeltaTime; }
}
