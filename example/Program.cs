/*
 * Drives the scene from text lines: Main prints, for each console line, the state Run returns.
 * Start hooks Load in as the scene loader and PlayClips as the animation step, then loads scene 0;
 * loading destroys every object and calls Load to build the level and wire the player's fields.
 * Run steps Engine.Frame at 1/60 s as many times as the line asks, so PlayClips runs between
 * Update and LateUpdate on each frame. The static fields are shared by these steps and set again
 * by each Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: builds the scene as the scene file and inspector would, runs the engine's frame loop on input lines,
/// plays the clip parts the scripts wait for and tells the player's state.
/// </summary>
public static class Game
{
    /// <summary>
    /// Words of an input line that name keys; "click" maps to Mouse0, which Input reports through
    /// GetMouseButtonDown(0).
    /// </summary>
    static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode> {
        ["w"] = KeyCode.W, ["a"] = KeyCode.A, ["s"] = KeyCode.S, ["d"] = KeyCode.D, ["space"] = KeyCode.Space,
        ["shift"] = KeyCode.LeftShift, ["ctrl"] = KeyCode.LeftControl, ["c"] = KeyCode.C, ["click"] = KeyCode.Mouse0,
    };
    /// <summary>
    /// Set by each Load; tests reach them to change the wall's tag or size and the target's turn
    /// after a load.
    /// </summary>
    public static GameObject wall, target;
    /// <summary>
    /// Step of the melee clip, 0 to 10, advanced by PlayClips while Melee is set.
    /// </summary>
    static int meleeFrame;
    /// <summary>
    /// The climbing flag as PlayClips saw it on the frame before, so it can catch the frame where
    /// climbing ends.
    /// </summary>
    static bool wasClimbing;

    static void Main() {
        Start();
        for (string line; (line = Console.ReadLine()) != null;) {
            Console.WriteLine(Run(line));
        }
    }

    public static void Start() {
        // Both hooks go in before LoadScene, which calls loader straight away; with loader unset
        // that call would throw.
        SceneManager.loader = Load;
        Engine.animate = PlayClips;
        SceneManager.LoadScene(0);
    }

    static GameObject Part(string name, Vector3 localPosition, Transform parent = null) {
        GameObject part = new GameObject(name);
        part.transform.parent = parent;
        part.transform.localPosition = localPosition;
        return part;
    }

    /// <summary>
    /// A solid block: the collider takes its size from localScale, so scale is the box's full size,
    /// centred on position. A layer name not seen before gets the next free layer number.
    /// </summary>
    static GameObject Box(string name, Vector3 position, Vector3 scale, string layer) {
        GameObject box = Part(name, position);
        box.transform.localScale = scale;
        box.AddComponent<BoxCollider>();
        box.layer = LayerMask.NameToLayer(layer);
        return box;
    }

    /// <summary>Ground and a low wall ahead on layer Ground, the target to the player's right, the player and its arms rig.</summary>
    static void Load(int buildIndex) {
        // Centred at -0.5 with height 1, so the ground's top is at y 0.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100), "Ground");
        // Spans x -3 to 3, y 0 to 1.5 and z 6 to 10: a 1.5-high block starting 6 ahead of the
        // player along +z.
        wall = Box("Wall", new Vector3(0, 0.75f, 8), new Vector3(6, 1.5f, 4), "Ground");
        wall.tag = "Climbable";
        target = Box("Target", new Vector3(2, 2, 0), new Vector3(1, 4, 1), "Default");
        // A yaw of -90 points the target's forward along -x, toward the player at x 0.
        target.transform.rotation = Quaternion.Euler(0, -90, 0);
        target.AddComponent<Animator>();

        GameObject body = Part("Player", new Vector3(0, 2, 0));
        // The capsule's height 12 and radius 1.5, scaled by 1/3, give a collider 1 wide and 4
        // tall; centred at y 2, its bottom rests on the ground's top.
        body.transform.localScale = new Vector3(1, 1, 1) * (1 / 3f);
        body.layer = LayerMask.NameToLayer("Player");
        PlayerController player = body.AddComponent<PlayerController>();
        player.rb = body.AddComponent<Rigidbody>();
        CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
        capsule.height = 12;
        capsule.radius = 1.5f;
        body.AddComponent<CameraShake>().modifier = Part("Camera Shake", Vector3.zero, body.transform).transform;
        player.meshRenderer = body.AddComponent<SkinnedMeshRenderer>();

        // Not parented to the body: the arms rig sits in world space at the body's starting
        // height.
        player.armsRoot = Part("Arms Root", new Vector3(0, 2, 0)).transform;
        player.cam = Part("Camera", Vector3.zero, player.armsRoot);
        GameObject arms = Part("Arms", Vector3.zero, player.armsRoot);
        player.playerAnim = arms.AddComponent<Animator>();
        player.armMotion = arms.AddComponent<ArmMotionController>();
        player.rigRoot = Part("Rig Root", Vector3.zero, arms.transform).transform;
        player.leftArm = Part("Left Arm", new Vector3(-0.3f, -0.3f, 0.4f), player.armsRoot).transform;
        player.rightArm = Part("Right Arm", new Vector3(0.3f, -0.3f, 0.4f), player.armsRoot).transform;
        player.leftHandIK = Part("Left Hand", Vector3.forward * 0.3f, player.leftArm).AddComponent<IKSolver>();
        player.rightHandIK = Part("Right Hand", Vector3.forward * 0.3f, player.rightArm).AddComponent<IKSolver>();
        // These statics outlive a reload, so each load starts them afresh.
        meleeFrame = 0;
        wasClimbing = false;
    }

    /// <summary>Runs one input line: `N words` for N frames of 1/60 s, else one frame; returns the player's state.</summary>
    public static string Run(string line) {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = 1, first = 0;
        // A leading whole number is the frame count, so "30 w" runs 30 frames holding W. A failed
        // TryParse leaves frames at 0, so the else branch sets it back to 1. A count of 0 or less
        // runs no frame but still reports the state.
        if (words.Length > 0 && int.TryParse(words[0], out frames)) {
            first = 1;
        } else {
            frames = 1;
        }
        List<KeyCode> held = new List<KeyCode>();
        float mouseX = 0, mouseY = 0;
        for (int i = first; i < words.Length; i++) {
            // mouse takes the next two words as X and Y motion; without two numbers after it, it
            // falls through to the key lookup and is reported as unknown.
            if (words[i] == "mouse" && i + 2 < words.Length && float.TryParse(words[i + 1], out mouseX) && float.TryParse(words[i + 2], out mouseY)) {
                i += 2;
            } else if (keys.TryGetValue(words[i], out KeyCode key)) {
                held.Add(key);
            } else {
                Console.Error.WriteLine("unknown word: " + words[i]);
            }
        }
        // Every frame of the line gets the same keys and mouse motion. The mouse turn repeats on
        // each frame, but a key counts as pressed down only on the first, because Input compares
        // with the keys of the frame before.
        for (int i = 0; i < frames; i++) {
            Input.SetFrame(held, mouseX, mouseY);
            Engine.Frame(1 / 60f);
        }
        return State(PlayerController.instance);
    }

    /// <summary>
    /// The melee clip moves rigRoot forward for ten frames and back to zero; the climb clip's end event calls DisableHandIK.
    /// </summary>
    static void PlayClips() {
        PlayerController player = PlayerController.instance;
        // While Melee stays set, meleeFrame runs 1 to 10 and moves rigRoot forward 0.1 to 1.0. On
        // the eleventh frame it wraps to 0, which puts rigRoot back and clears the trigger.
        if (player.playerAnim.GetBool("Melee")) {
            meleeFrame = (meleeFrame + 1) % 11;
            player.rigRoot.localPosition = Vector3.forward * (meleeFrame * 0.1f);
            if (meleeFrame == 0) {
                player.playerAnim.ResetTrigger("Melee");
            }
        }
        // Climbing going from true to false stands for the end of the climb clip, whose event
        // turns hand IK off.
        if (wasClimbing && !player.playerAnim.GetBool("climbing")) {
            player.DisableHandIK();
        }
        wasClimbing = player.playerAnim.GetBool("climbing");
    }

    static string State(PlayerController player) {
        // eulerAngles gives 0 to 360; angles above 180 are shown as negative, so 350 prints as
        // -10.
        float pitch = player.armsRoot.localRotation.eulerAngles.x;
        Animator anim = player.playerAnim;
        return $"pos {player.transform.position} arms {player.armsRoot.position} vel {player.rb.velocity} yaw {player.transform.rotation.eulerAngles.y:F1}"
            + $" pitch {(pitch > 180 ? pitch - 360 : pitch):F1} height {player.GetComponent<CapsuleCollider>().height:F2} walking {player.Walking}"
            + $" climbing {anim.GetBool("climbing")} melee {anim.GetBool("Melee")} id {anim.GetInteger("MatchedAnimID")} ik {player.leftHandIK.active && player.rightHandIK.active}";
    }
}
