using UnityEngine;

/// <summary>
/// Moves the arms rig: a jump kicks it down and the kick dies away. Disable stops the motion until active is set
/// again.
/// </summary>
public class ArmMotionController : MonoBehaviour
{
    public bool active = true;
    Vector3 restPos;
    Vector3 kick, kickVel;

    private void Awake() {
        restPos = transform.localPosition;
    }

    public void Disable() {
        active = false;
    }

    public void JumpShake() {
        kick = Vector3.down * 0.1f;
    }

    private void Update() {
        kick = Vector3.SmoothDamp(kick, Vector3.zero, ref kickVel, 0.15f);
        if (active) {
            transform.localPosition = restPos + kick;
        }
    }
}
