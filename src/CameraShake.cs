using UnityEngine;

/// <summary>
/// Holds the transform whose local rotation shakes the view; PlayerController adds it to the camera's rotation.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public Transform modifier;
}
