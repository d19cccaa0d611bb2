using UnityEngine;

/// <summary>
/// Holds its hand at TargetPos while active.
/// </summary>
public class IKSolver : MonoBehaviour
{
    public bool active;
    public Vector3 TargetPos { get; set; }

    private void LateUpdate() {
        if (active) {
            transform.position = TargetPos;
        }
    }
}
