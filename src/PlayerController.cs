/*
 * Drives a first-person player with a physics body, mouse look and keyboard input, and keeps one
 * instance alive through the static field. Update handles jump timing, crouch and sprint toggles,
 * collider height, head bob and decaying offsets. FixedUpdate applies movement forces, landing
 * dips and the ledge climb. LateUpdate applies the look rotation and places the arms root between
 * physics steps. A wall contact with Space held can start a climb, and a left click on a nearby
 * animated target starts a paired melee. During that melee the rig root leaving and returning to
 * zero switches root-motion following on and off.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, where any later copy destroys its own GameObject before touching the cursor or
    /// other state.
    /// </summary>
    public static PlayerController instance;
    Vector3 armVel = Vector3.zero;
    Vector3 bobVel = Vector3.zero;
    /// <summary>
    /// Pitch in degrees, kept in [-90, 90] by mouse look and eased to 0 during a paired melee
    /// approach.
    /// </summary>
    float xRotation;
    public Transform rigRoot, armsRoot;
    public GameObject cam;
    public Rigidbody rb;
    public ArmMotionController armMotion;
    public SkinnedMeshRenderer meshRenderer;
    public Transform leftArm, rightArm;
    /// <summary>
    /// armOffset smooth-damps toward armOffsetTarget while the target decays to zero, so a landing
    /// bump springs back.
    /// </summary>
    Vector3 armOffset, armOffsetTarget;
    Vector3 leftArmOrig, rightArmOrig;
    Vector3 moveVec;
    /// <summary>
    /// Camera anchor captured at the start of each FixedUpdate, which LateUpdate interpolates from.
    /// </summary>
    Vector3 lastPos;
    Vector3 camOffset, camOffsetTarget;
    public Animator playerAnim;
    /// <summary>
    /// True while the animation moves the rig root away from zero; the transform then follows
    /// rigRoot.
    /// </summary>
    bool rootMotion;
    Transform lookProxy;
    Vector3 matchedAnimTargetPos;
    Vector3 matchedAnimStartPos, matchedAnimStartRot;
    Quaternion matchedAnimTargetRot;
    /// <summary>
    /// Counts from 1 down to 0 at 8 per second, so the approach lasts 0.125 s; while positive,
    /// mouse look and new attacks are blocked.
    /// </summary>
    float matchedAnimMoveTime;
    Transform matchedAnimTarg;
    bool matchedAnimAnimRotated;
    /// <summary>
    /// Starting at -1 means the first random pick can never count as a repeat.
    /// </summary>
    int matchedAnimID, lastMatchedAnimID = -1;
    CameraShake camShake;
    Transform camShakeTransform;

    bool lastGrounded = true;

    bool climbing;
    Vector3 ledgeClimbPos;
    Vector3 ledgeOrigPos;
    float climbTime;

    public IKSolver leftHandIK, rightHandIK;

    float accelMult = 15f;

    /// <summary>
    /// Refreshed to 0.1 s on every grounded frame, so a jump still works for 0.1 s after leaving
    /// the ground.
    /// </summary>
    float coyoteTime;

    /// <summary>
    /// Requires ground contact, speed above 2 and no climb; it drives the head bob weight.
    /// </summary>
    public bool Walking { get {
            if (Grounded() && (rb.velocity.magnitude > 2) && !climbing) {
                return true;
            } else {
                return false;
            }
        } }

    float bobSpeed = 12f;
    float bobAmount = 1f;

    public float BobAmount { get => bobAmount;}

    Vector3 bobPos;
    float bobTime;
    float bobMult;

    /// <summary>
    /// Overwritten every FixedUpdate from the crouch and sprint state.
    /// </summary>
    int moveSpeed = 100;

    bool sprinting, crouching;

    [HideInInspector]
    public bool dead;

    private void Awake(){
        if(PlayerController.instance != null && PlayerController.instance != this){
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        PlayerController.instance = this;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        camOffset = Vector3.zero;
        camOffsetTarget = camOffset;
        lookProxy = new GameObject("player look proxy").transform;
        armOffset = Vector3.zero;
        armOffsetTarget = armOffset;
        // Original arm positions are cached so the offsets are always added to the rest pose
        // rather than accumulated.
        leftArmOrig = leftArm.localPosition;
        rightArmOrig = rightArm.localPosition;
        camShake = GetComponent<CameraShake>();
        // Needs a CameraShake component on the same object; its modifier rotation is mixed into
        // every look rotation.
        camShakeTransform = camShake.modifier;

        moveVec = Vector3.zero;

        leftHandIK.active = false;
        rightHandIK.active = false;

        dead = false;
    }

    /// <summary>
    /// A climb starts only with Space held, no climb or root motion running, a Climbable tag, a
    /// near-vertical contact (normal within 0.1 of horizontal) and the camera facing within 45° of
    /// the wall.
    /// </summary>
    private void OnCollisionStay(Collision collision) {
        Vector3 normal = collision.GetContact(0).normal;

        bool climbable = false;
        if (Input.GetKey(KeyCode.Space)) {
            if (!climbing && !rootMotion) {
                if (collision.collider.CompareTag("Climbable")){
                    if (Mathf.Abs(Vector3.Dot(normal, Vector3.up)) < 0.1f) {
                        Vector3 camDir = cam.transform.forward;
                        camDir.y = 0;
                        camDir.Normalize();

                        if (Vector3.Angle(camDir, -normal) <= 45f) {
                            climbable = true;
                            RaycastHit hit;
                            // A hit on the Ground layer just above head height means the wall
                            // continues upward, so there is no ledge to grab.
                            if (Physics.Raycast(cam.transform.position + Vector3.up * 0.2f, -normal, out hit, 1f, LayerMask.GetMask("Ground"))) {
                                climbable = false;
                            }
                            if (climbable) {
                                // Steps down 0.05 at a time from just above the camera until a ray
                                // reaches Ground within 1 unit, giving up below 2 units under the
                                // camera (about 43 steps).
                                Vector3 currentPos = cam.transform.position + Vector3.up * 0.2f + Vector3.down * 0.05f;
                                while (!Physics.Raycast(currentPos, -normal, out hit, 1f, LayerMask.GetMask("Ground"))) {
                                    currentPos += Vector3.down * 0.05f;
                                    if (currentPos.y < cam.transform.position.y - 2f) {
                                        break;
                                    }
                                }
                                if (currentPos.y < cam.transform.position.y - 2f) {
                                    climbable = false;
                                } else {
                                    //Climb
                                    ledgeOrigPos = transform.position;
                                    // normal points back toward the player, so subtracting it
                                    // moves the target 0.8 over the ledge; FixedUpdate lifts it 2
                                    // units more.
                                    ledgeClimbPos = currentPos - (normal * 0.8f);
                                    climbing = true;
                                    climbTime = 0;
                                    playerAnim.SetBool("climbing", true);
                                    leftHandIK.active = true;
                                    rightHandIK.active = true;
                                    // The climb branch is reached only after a ray hit, so hit is
                                    // the ledge point; the hands sit 0.25 to each side of it and
                                    // 0.2 off the wall.
                                    Vector3 sideways = Vector3.Cross(normal, Vector3.up);
                                    leftHandIK.TargetPos = hit.point - sideways * 0.25f + (normal * 0.2f);
                                    rightHandIK.TargetPos = hit.point + sideways * 0.25f + (normal * 0.2f);
                                    armMotion.Disable();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void Respawn() {
        // Reloading the active scene by build index rebuilds every object, including this one.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    void BeginMatchedAnim(Transform target) {
        matchedAnimTarg = target;
        float dot = Vector3.Dot(target.forward, cam.transform.forward);
        // A non-positive dot means the target faces the camera, so the player stands 1 unit in
        // front of it and 1.9 up and plays front animation 0 or 1. For example, if the last ID was
        // 1 and 1 is drawn again, it becomes 2 and wraps to 0. Attacks from behind always use ID
        // 2.
        if (dot <= 0) {
            matchedAnimTargetPos = target.position + 1 * target.forward + 1.9f * target.up;
            matchedAnimID = UnityEngine.Random.Range(0, 2);
            if (matchedAnimID == lastMatchedAnimID) {
                matchedAnimID++;
                if (matchedAnimID >= 2) {
                    matchedAnimID = 0;
                }
            }
        } else {
            matchedAnimTargetPos = target.position - 1 * target.forward + 1.9f * target.up;
            matchedAnimID = 2;
        }
        lastMatchedAnimID = matchedAnimID;
        matchedAnimAnimRotated = !(dot > 0);
        lookProxy.position = matchedAnimTargetPos;
        lookProxy.LookAt(target);
        // Only the yaw of the proxy looking at the target is kept, so the body stays upright.
        matchedAnimTargetRot = Quaternion.Euler(0, lookProxy.rotation.eulerAngles.y, 0);
        matchedAnimMoveTime = 1;
        matchedAnimStartPos = transform.position;
        matchedAnimStartRot = new Vector3(xRotation, transform.rotation.eulerAngles.y, 0);
        // A kinematic body with its capsule off lets the slide pass through the target; LateUpdate
        // restores both when the rig root returns to zero.
        rb.isKinematic = true;
        GetComponent<CapsuleCollider>().enabled = false;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        playerAnim.SetTrigger("MatchedAnimStart");
        armMotion.Disable();
    }

    /// <summary>
    /// Casts from position toward the player, 1 unit past it, and is true only when the first thing
    /// hit is this transform; any collider in between makes it false.
    /// </summary>
    public bool IsInLOS(Vector3 position) {
        Vector3 dir = transform.position - position;
        if (Physics.Raycast(position, dir, out RaycastHit hit, dir.magnitude + 1f)) {
            if (hit.transform == transform) {
                return true;
            } else {
                return false;
            }
        } else {
            return false;
        }
    }

    private void LateUpdate() {
        // After death only the look rotation with shake is applied, and no input is read.
        if (dead) {
            armsRoot.localRotation = Quaternion.Euler(xRotation, transform.rotation.eulerAngles.y, 0) * camShakeTransform.localRotation;
            return;
        }

        if (rigRoot.localPosition != Vector3.zero) {
            if (!rootMotion) {
                // On the first frame the rig root moves, the body snaps to the target, turning
                // 180° for front attacks.
                if (matchedAnimTarg != null) {
                    rootMotion = true;
                    transform.position = matchedAnimTarg.position;
                    armsRoot.position = transform.position;
                    if (matchedAnimAnimRotated) {
                        transform.Rotate(180 * Vector3.up);
                    }
                    armsRoot.localRotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, xRotation);
                }
            }
        }
        if (rigRoot.localPosition == Vector3.zero) {
            // The rig root back at zero ends the melee: physics, the collider and arm motion are
            // restored, and the body faces the stored yaw.
            if (rootMotion) {
                rootMotion = false;
                rb.isKinematic = false;
                GetComponent<CapsuleCollider>().enabled = true;
                transform.rotation = matchedAnimTargetRot;
                armsRoot.localRotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, xRotation);
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                armMotion.active = true;
            }
        }

        float mousex = Input.GetAxisRaw("Mouse X") * Settings.mouseSens;
        float mousey = Input.GetAxisRaw("Mouse Y") * Settings.mouseSens;

        if (!rootMotion) {
            if (matchedAnimMoveTime <= 0) {
                xRotation -= mousey;
                xRotation = Mathf.Clamp(xRotation, -90f, 90f);
                transform.Rotate(Vector3.up * mousex);

                leftArm.localPosition = leftArmOrig + armOffset;
                rightArm.localPosition = rightArmOrig + armOffset;
            }
        }
        
        // Pitch and yaw are combined with the shake rotation every frame, overriding the
        // melee-specific rotations set above.
        armsRoot.localRotation = Quaternion.Euler(xRotation, transform.rotation.eulerAngles.y, 0) * camShakeTransform.localRotation;


        if (rootMotion) {
            transform.position = rigRoot.position;
        } else {
            // Blends the previous physics anchor toward the current one, so rendering stays smooth
            // between fixed steps.
            armsRoot.position = Vector3.Lerp(lastPos, transform.position + camOffset + bobPos, InterpolationController.InterpolationFactor);
        }

        if (matchedAnimMoveTime > 0) {
            // t = 1 - matchedAnimMoveTime runs from 0 to 1 over the approach, blending both
            // position and yaw.
            transform.position = Vector3.Slerp(matchedAnimStartPos, matchedAnimTargetPos, 1 - matchedAnimMoveTime);
            armsRoot.position = transform.position;
            xRotation = Mathf.Lerp(matchedAnimStartRot.x, 0, Mathf.Clamp01(1 - matchedAnimMoveTime));
            transform.rotation = Quaternion.Slerp(Quaternion.Euler(0, matchedAnimStartRot.y, 0), matchedAnimTargetRot, 1 - matchedAnimMoveTime);
            armsRoot.localRotation = Quaternion.Euler(xRotation, transform.rotation.eulerAngles.y, 0);

            armOffsetTarget = Vector3.zero;
            armOffset = Vector3.zero;
            leftArm.localPosition = leftArmOrig + armOffset;
            rightArm.localPosition = rightArmOrig + armOffset;

            matchedAnimMoveTime -= Time.deltaTime * 8f;
            // The approach ends by snapping exactly and sending the same Melee trigger and ID to
            // both Animators so the paired clips line up.
            if (matchedAnimMoveTime <= 0) {
                transform.position = matchedAnimTargetPos;
                armsRoot.position = transform.position;
                transform.rotation = matchedAnimTargetRot;
                xRotation = 0;
                armsRoot.localRotation = Quaternion.Euler(xRotation, transform.rotation.eulerAngles.y, 0);
                playerAnim.SetTrigger("Melee");
                playerAnim.SetInteger("MatchedAnimID", matchedAnimID);
                matchedAnimTarg.GetComponent<Animator>().SetTrigger("Melee");
                matchedAnimTarg.GetComponent<Animator>().SetInteger("MatchedAnimID", matchedAnimID);
            }
        }
    }

    public void StopClimbingAnim() {
        playerAnim.SetBool("climbing", false);
    }

    public void DisableHandIK() {
        leftHandIK.active = false;
        rightHandIK.active = false;
        armMotion.active = true;
    }

    bool Grounded() {
        // Checks a 0.3-radius capsule from the pivot down 2.05 (1.45 when crouched), ignoring the
        // Player layer.
        if (Physics.CheckCapsule(transform.position, new Vector3(transform.position.x, transform.position.y - (crouching ? 1.45f : 2.05f), transform.position.z), 0.3f, ~LayerMask.GetMask("Player"))) {
            return true;
        }
        return false;
    }

    private void Update()
    {
        if (dead) {
            return;
        }

        // A left click at a target with an Animator within 2 units straight ahead starts the paired melee.
        if (Input.GetMouseButtonDown(0) && matchedAnimMoveTime <= 0 && !rootMotion && Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, 2f) && hit.transform.GetComponent<Animator>() != null) {
            BeginMatchedAnim(hit.transform);
        }

        if (Grounded()) {
            coyoteTime = 0.1f;
        }
        if (coyoteTime > 0) {
            if(Input.GetKeyDown(KeyCode.Space)) {
                // Adding 10 minus the current vertical speed as a velocity change sets it to
                // exactly 10; falling at -4 adds 14.
                rb.AddForce((Vector3.up * 10f) - (Vector3.up * rb.velocity.y), ForceMode.VelocityChange);
                armMotion.JumpShake();
                coyoteTime = 0;
                crouching = false;
            }
        }
        if (coyoteTime > 0) {
            coyoteTime -= Time.deltaTime;
        }

        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.C)) {
            crouching = !crouching;
            sprinting = false;
        }

        // Sprint toggles only while pushing forward past 0.5, and easing off forward cancels it.
        if (Input.GetAxis("Vertical") > 0.5f) {
            if (Input.GetKeyDown(KeyCode.LeftShift)) {
                sprinting = !sprinting;
                crouching = false;
            }
        }

        if (Input.GetAxis("Vertical") <= 0.5f) {
            if (sprinting) {
                sprinting = false;
            }
        }

        if (crouching) {
            float last = GetComponent<CapsuleCollider>().height;
            // Height eases toward 6 crouched or 12 standing; while shrinking, the body drops by a
            // tenth of the change, so 12 to 11 lowers it 0.1.
            GetComponent<CapsuleCollider>().height = Mathf.Lerp(GetComponent<CapsuleCollider>().height, 6f, Time.deltaTime * 12f);
            transform.position -= Vector3.up * (last - GetComponent<CapsuleCollider>().height) * 0.1f;
        } else {
            GetComponent<CapsuleCollider>().height = Mathf.Lerp(GetComponent<CapsuleCollider>().height, 12f, Time.deltaTime * 12f);
        }

        if (Walking) {
            bobMult += Time.deltaTime * 3f;
        } else {
            bobMult -= Time.deltaTime * 3f;
        }
        bobMult = Mathf.Clamp01(bobMult);
        if (crouching) {
            bobAmount = Mathf.Lerp(bobAmount, 0.8f, Time.deltaTime * 3f);
        } else if (sprinting) {
            bobAmount = Mathf.Lerp(bobAmount, 1.4f, Time.deltaTime * 3f);
        } else {
            bobAmount = Mathf.Lerp(bobAmount, 1f, Time.deltaTime * 3f);
        }
        bobTime += Time.deltaTime * BobAmount;
        // The side sway runs at half the vertical frequency with a quarter-cycle phase shift,
        // tracing a figure eight. Amplitude scales with bobMult squared, so 0.5 gives a quarter.
        bobPos = transform.TransformDirection(Mathf.Sin((bobTime * (bobSpeed / 2)) + (Mathf.PI / 2)) * 0.08f * bobMult * bobMult * BobAmount, Mathf.Sin(bobTime * bobSpeed) * 0.05f * bobMult * bobMult * BobAmount, 0);
        camOffset = Vector3.SmoothDamp(camOffset, camOffsetTarget, ref bobVel, 0.1f);
        camOffsetTarget = Vector3.Lerp(camOffsetTarget, Vector3.zero, Time.deltaTime * 14f);

        armOffset = Vector3.SmoothDamp(armOffset, armOffsetTarget, ref armVel, 0.2f);
        armOffsetTarget = Vector3.Lerp(armOffsetTarget, Vector3.zero, Time.deltaTime * 12f);
    }

    private void FixedUpdate() {
        if (dead) {
            return;
        }

        bool grounded = Grounded();
        if (grounded && (!lastGrounded) && rb.velocity.y < -3f) {
            // A new landing while falling faster than 3 dips the camera 2.3 and nudges the arms
            // 0.0075.
            camOffsetTarget.y -= 2.3f;
            armOffsetTarget.y += 0.0075f;
        }
        lastGrounded = grounded;

        bool air = !grounded;

        // Taken before this step's forces, so LateUpdate blends from the previous physics pose.
        lastPos = transform.position + camOffset + bobPos;

        Vector3 newVec = new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
        newVec.Normalize();
        // Converted to local space so it can ease toward the raw input axes, then back to world
        // space below. Air steering is slow, and grounded acceleration climbs back to 15 after
        // landing.
        moveVec = transform.InverseTransformDirection(moveVec);
        if (air && Input.GetAxisRaw("Horizontal") == 0 && Input.GetAxisRaw("Vertical") == 0) {
            moveVec.x = Mathf.Lerp(moveVec.x, newVec.x, Time.fixedDeltaTime * 0.5f);
            moveVec.z = Mathf.Lerp(moveVec.z, newVec.z, Time.fixedDeltaTime * 0.5f);
            accelMult = 0.5f;
        } else if (air) {
            moveVec.x = Mathf.Lerp(moveVec.x, newVec.x, Time.fixedDeltaTime);
            moveVec.z = Mathf.Lerp(moveVec.z, newVec.z, Time.fixedDeltaTime);
            accelMult = 1;
        } else {
            accelMult = Mathf.Lerp(accelMult, 15f, Time.fixedDeltaTime * 4f);
            moveVec.x = Mathf.Lerp(moveVec.x, newVec.x, Time.fixedDeltaTime * accelMult);
            moveVec.z = Mathf.Lerp(moveVec.z, newVec.z, Time.fixedDeltaTime * accelMult);
        }
        moveVec = transform.TransformDirection(moveVec);

        if (crouching) {
            moveSpeed = 70;
        } else if (sprinting) {
            moveSpeed = 240;
        } else {
            moveSpeed = 120;
        }
        // Horizontal velocity is then pulled toward zero at 30 × dt; with a 0.02 s step, that
        // removes 60% each step.
        rb.AddForce(moveVec * moveSpeed * Time.fixedDeltaTime, ForceMode.VelocityChange);

        Vector3 dampedVelocity = rb.velocity;
        dampedVelocity.x = Mathf.Lerp(dampedVelocity.x, 0, Time.fixedDeltaTime * 30f);
        dampedVelocity.z = Mathf.Lerp(dampedVelocity.z, 0, Time.fixedDeltaTime * 30f);
        rb.velocity = dampedVelocity;

        if (climbing) {
            // climbTime rises 10 per second, so the climb takes 0.1 s; hand IK stays on until
            // DisableHandIK is called.
            rb.MovePosition(Vector3.Slerp(ledgeOrigPos, ledgeClimbPos + Vector3.up * 2, climbTime));
            climbTime += Time.fixedDeltaTime * 10;
            if (climbTime >= 1) {
                climbing = false;
                StopClimbingAnim();
            }
        }
    }
}
