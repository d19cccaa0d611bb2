/*
 * Tests drive the example the way its console would. The constructor calls Game.Start and runs one
 * empty line, which sends Awake to the new behaviours, then keeps PlayerController.instance. Each
 * test sends lines such as "30 w" and checks velocity, transform, collider and animator parameters
 * against numbers that follow from the scene Load builds. Trace samples a value after each
 * single-frame line, and Climbs sets up a jump against the wall and polls for a climb.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Each test loads the example's scene and feeds it input lines, as a user of the example would.</summary>
public class PlayerControllerTests
{
    readonly PlayerController player;

    public PlayerControllerTests() {
        Game.Start();
        Game.Run("");
        player = PlayerController.instance;
    }

    float Speed => player.rb.velocity.magnitude;

    /// <summary>
    /// Raw 0 to 360, so looking up 10 degrees reads 350.
    /// </summary>
    float Pitch => player.armsRoot.localRotation.eulerAngles.x;

    /// <summary>Runs a line frame by frame and returns a value after each frame.</summary>
    float[] Trace(int frames, string keys, Func<float> value) => Enumerable.Range(0, frames).Select(i => { Game.Run(keys); return value(); }).ToArray();

    /// <summary>Turns, jumps and lands holding Space, then walks holding Space until a climb starts or 120 frames pass.</summary>
    bool Climbs(string turn, string walk) {
        // A lone "space" is one press; "130 space" keeps Space held without pressing it again,
        // letting the jump land over 130 frames, about 2.2 s. Then come up to 120 single frames of
        // walking, stopping at the first with climbing set.
        Game.Run(turn);
        Game.Run("space");
        Game.Run("130 space");
        // The player is read from PlayerController.instance because a test may reload the scene
        // with Game.Start, which leaves the field on the destroyed one.
        return Enumerable.Range(0, 120).Any(i => { Game.Run(walk); return PlayerController.instance.playerAnim.GetBool("climbing"); });
    }

    [Fact]
    public void MouseTurnsTheBodyAndPitchesTheViewUpTo90() {
        // X 10 turns the yaw to 20 and Y 5 pitches up to 350. Y -100 would pitch down 200 degrees,
        // so the pitch must stop near 90.
        Game.Run("mouse 10 5");
        Assert.Equal(20, player.transform.rotation.eulerAngles.y, 2);
        Assert.Equal(350, Pitch, 2);
        Game.Run("mouse 0 -100");
        Assert.InRange(Pitch, 89.5, 90.5);
    }

    [Fact]
    public void WalkingMovesAlongTheFacingAtASteadySpeed() {
        // X -45 turns the yaw to 270, so forward is -x and a walking speed of 4 shows as velocity
        // x -4; in 0.5 s the body must pass x -1.5.
        Game.Run("mouse -45 0");
        Game.Run("30 w");
        Assert.True(player.Walking);
        Assert.Equal(-4, player.rb.velocity.x, 1);
        Assert.True(player.transform.position.x < -1.5);
        Game.Run("30");
        Assert.False(player.Walking);
    }

    [Fact]
    public void ShiftSprintsOnlyWithForwardInputUntilItEases() {
        Game.Run("mouse 90 0");
        // Shift pressed without W does not start a sprint. A fresh Shift with W then gives 8, and
        // one empty frame followed by W alone drops back to 4.
        Game.Run("shift");
        Game.Run("20 w");
        Assert.Equal(4, Speed, 1);
        Game.Run("20 w shift");
        Assert.Equal(8, Speed, 1);
        Game.Run("");
        Game.Run("20 w");
        Assert.Equal(4, Speed, 1);
    }

    [Fact]
    public void CrouchShrinksTheCapsuleLowersAndSlowsTheBodyUntilAJump() {
        CapsuleCollider capsule = player.GetComponent<CapsuleCollider>();
        // One press of C, then 60 frames: height 12 becomes 6, so the collider is 2 tall at scale
        // 1/3 and its centre settles at y 1.
        Game.Run("c");
        Game.Run("60");
        Assert.Equal(6, capsule.height, 1);
        Assert.Equal(1, player.transform.position.y, 1);
        Game.Run("30 w");
        Assert.Equal(2.33, Speed, 1);
        // The jump ends the crouch; after landing, the height is back to 12 and the centre at 2.
        Game.Run("space");
        Game.Run("120");
        Assert.Equal(12, capsule.height, 1);
        Assert.Equal(2, player.transform.position.y, 1);
    }

    [Fact]
    public void SpaceJumpsFromTheGroundOrWithinCoyoteTimeOnly() {
        // From the ground, two frames after Space the upward speed is 9.5 to 10 and the arms are
        // kicked below their rest.
        Game.Run("space");
        Game.Run("2");
        Assert.InRange(player.rb.velocity.y, 9.5, 10);
        Assert.True(player.armMotion.transform.localPosition.y < 0);
        Game.Run("120");
        Assert.Equal(2, player.transform.position.y, 2);

        // Set 2 above the ground right after standing on it, the player may still jump.
        player.transform.position = new Vector3(0, 4, 0);
        Game.Run("space");
        Game.Run("2");
        Assert.InRange(player.rb.velocity.y, 9.5, 10);

        Game.Run("120");
        // After 10 frames of falling from y 10, Space no longer jumps, so the body is still
        // falling.
        player.transform.position = new Vector3(0, 10, 0);
        Game.Run("10");
        Game.Run("space");
        Game.Run("2");
        Assert.True(player.rb.velocity.y < 0);
    }

    [Fact]
    public void WalkingSwaysTheViewAndLandingDipsIt() {
        // Facing -z after the X 90 turn, sideways sway shows as the x gap between arms and body.
        Func<float> sway = () => Math.Abs(player.armsRoot.position.x - player.transform.position.x);
        Game.Run("mouse 90 0");
        Game.Run("60 w");
        float walking = Trace(60, "w", sway).Max();
        float[] z = Trace(20, "w", () => player.armsRoot.position.z);
        // Walking at 4 moves the arms about 4/60, 0.067, along -z each frame.
        Assert.All(z.Zip(z.Skip(1), (a, b) => a - b), step => Assert.InRange(step, 0.06, 0.075));
        Game.Run("w shift");
        Game.Run("60 w");
        float sprinting = Trace(60, "w", sway).Max();
        Game.Run("w c");
        Game.Run("60 w");
        float crouching = Trace(60, "w", sway).Max();
        Assert.InRange(walking, 0.05, 0.085);
        Assert.True(sprinting > walking && crouching < walking);

        // With nothing held, the landing must drop the arms more than 0.5 below the body and lift
        // the left arm above its rest at -0.3.
        Game.Run("space");
        float nudge = 0;
        float dip = Trace(160, "", () => {
            nudge = Math.Max(nudge, player.leftArm.localPosition.y + 0.3f);
            return player.armsRoot.position.y - player.transform.position.y;
        }).Min();
        Assert.True(dip < -0.5 && nudge > 0);
    }

    [Fact]
    public void HoldingSpaceAgainstTheWallClimbsOntoItsTop() {
        // The wall is 1.5 high from z 6 to 10. The hand targets must sit near its top, and
        // IKSolver holds the right hand on its target.
        Assert.True(Climbs("", "w space"));
        Assert.True(player.leftHandIK.active && player.rightHandIK.active && !player.armMotion.active);
        Assert.InRange(player.leftHandIK.TargetPos.y, 1.4, 1.5);
        Assert.True((player.rightHandIK.transform.position - player.rightHandIK.TargetPos).magnitude < 1e-3);
        // After 30 more frames the climb has ended and PlayClips has turned IK off. A body centre
        // of 3.5 is the wall top 1.5 plus half the collider's height of 4, and the body is past
        // the wall's near face at z 6.
        Game.Run("30");
        Assert.False(player.playerAnim.GetBool("climbing") || player.leftHandIK.active || player.rightHandIK.active);
        Assert.Equal(3.5, player.transform.position.y, 1);
        Assert.True(player.transform.position.z > 6);
    }

    [Fact]
    public void NoClimbOnAnUntaggedWallAWallAboveTheHeadOrFacingAway() {
        // Game.Start rebuilds the scene between cases. A wall 10 high reaches y 5.75, and the last
        // case turns round and walks backward into the wall with S.
        Game.wall.tag = "Untagged";
        Assert.False(Climbs("", "w space"));
        Game.Start();
        Game.wall.transform.localScale = new Vector3(6, 10, 4);
        Assert.False(Climbs("", "w space"));
        Game.Start();
        Assert.False(Climbs("mouse 90 0", "s space"));
    }

    [Fact]
    public void ClickAtTheTargetBlendsToItThenPlaysPairedMeleeWithRootMotion() {
        Animator targetAnim = Game.target.GetComponent<Animator>();
        CapsuleCollider capsule = player.GetComponent<CapsuleCollider>();
        int[] ids = new int[2];
        // X 45 turns the yaw to 90, facing +x toward the target at x 2. Over the two clicks, the
        // ids must be 0 and 1, one each. During the clip the body stays kinematic with its capsule
        // off and follows rigRoot; afterwards it faces the target, whose forward is -x.
        Game.Run("mouse 45 0");
        for (int i = 0; i < 2; i++) {
            Game.Run("click");
            Assert.True(player.rb.isKinematic);
            Game.Run("8");
            ids[i] = player.playerAnim.GetInteger("MatchedAnimID");
            Assert.True(player.playerAnim.GetBool("Melee") && targetAnim.GetBool("Melee"));
            Assert.Equal(ids[i], targetAnim.GetInteger("MatchedAnimID"));
            Assert.NotEqual(Vector3.zero, player.rigRoot.localPosition);
            Assert.True(player.rb.isKinematic && !capsule.enabled);
            Assert.True((player.transform.position - player.rigRoot.position).magnitude < 1e-3);
            Game.Run("15");
            Assert.True(!player.rb.isKinematic && capsule.enabled && player.armMotion.active);
            Assert.Equal(-1, Vector3.Dot(player.transform.forward, Game.target.transform.forward), 3);
        }
        Assert.Equal(new[] { 0, 1 }, ids.OrderBy(id => id));
    }

    [Fact]
    public void MeleeFromBehindUsesID2AndAClickWithNothingInReachStartsNothing() {
        // Facing +z, the target at x 2 is not in reach, so the click starts nothing.
        Game.Run("click");
        Game.Run("10");
        Assert.False(player.rb.isKinematic || player.playerAnim.GetBool("Melee"));
        // Turned to face +x, the target now has its back to the player, which gives id 2.
        Game.target.transform.rotation = Quaternion.Euler(0, 90, 0);
        Game.Run("mouse 45 0");
        Game.Run("click");
        Game.Run("8");
        Assert.Equal(2, player.playerAnim.GetInteger("MatchedAnimID"));
    }

    [Fact]
    public void LineOfSightIsClearUnlessTheWallStandsBetween() {
        // A point at z 14 and height 0.5 lies behind the wall, which spans z 6 to 10 up to a
        // height of 1.5.
        Assert.True(player.IsInLOS(new Vector3(0, 2, -5)));
        Assert.False(player.IsInLOS(new Vector3(0, 0.5f, 14)));
    }

    [Fact]
    public void DeadFreezesThePlayerAndRespawnBringsANewLivingOne() {
        // Neither 30 frames of W nor the mouse moves or turns a dead player.
        player.dead = true;
        Game.Run("30 w mouse 10 10");
        Assert.Equal(0, player.transform.position.z, 3);
        Assert.Equal(0, player.transform.rotation.eulerAngles.y, 3);
        player.Respawn();
        Game.Run("");
        PlayerController fresh = PlayerController.instance;
        // Once destroyed, the old controller reads as null by the engine's null rule.
        Assert.True(player == null && fresh != null && !fresh.dead);
        Assert.Equal(0, fresh.transform.position.z, 3);
    }

    [Fact]
    public void ASecondPlayerControllerDestroysItsOwnObject() {
        // One frame sends Awake to the new controller, after which it must read as null while the
        // first stays the instance.
        PlayerController second = new GameObject("Second Player").AddComponent<PlayerController>();
        Game.Run("");
        Assert.True(second == null);
        Assert.Same(player, PlayerController.instance);
    }
}
