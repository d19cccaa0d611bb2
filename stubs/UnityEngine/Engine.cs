// A plain stand-in for the Unity engine: the frame loop, time, input, the cursor and scene loading.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The engine's frame loop, which the host runs.</summary>
    public static class Engine
    {
        /// <summary>The host's animation step, which plays the clips between Update and LateUpdate.</summary>
        public static Action animate;

        /// <summary>
        /// Awake for each new behaviour; fixed steps (FixedUpdate on all, the physics step) while one is due; then Update on
        /// all, the animation step and LateUpdate on all.
        /// </summary>
        public static void Frame(float deltaTime) {
            foreach (MonoBehaviour behaviour in GameObject.Every<MonoBehaviour>().Where(b => !b.awake)) {
                behaviour.awake = true;
                behaviour.Send("Awake");
            }
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
                Time.fixedTime += Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Step();
            }
            SendAll("Update");
            animate?.Invoke();
            SendAll("LateUpdate");
        }

        static void SendAll(string message) => GameObject.Every<MonoBehaviour>().Where(b => b.awake).ToList().ForEach(b => b.Send(message));
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
    }

    public enum KeyCode { A, C, D, S, W, Space, LeftShift, LeftControl, Mouse0 }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static float mouseX, mouseY;

        /// <summary>The host's feed for one frame: the keys and mouse buttons held, and the mouse motion.</summary>
        public static void SetFrame(IEnumerable<KeyCode> keys, float mouseDeltaX, float mouseDeltaY) {
            down = new HashSet<KeyCode>(keys.Except(held));
            held = new HashSet<KeyCode>(keys);
            mouseX = mouseDeltaX;
            mouseY = mouseDeltaY;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        /// <summary>The mouse motion, or the input manager's keys: D and A for Horizontal, W and S for Vertical.</summary>
        public static float GetAxisRaw(string axisName) => axisName switch {
            "Mouse X" => mouseX,
            "Mouse Y" => mouseY,
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            _ => throw new ArgumentException("Input axis " + axisName + " is not set up"),
        };
    }

    public enum CursorLockMode { Locked }

    public static class Cursor
    {
        public static bool visible;
        public static CursorLockMode lockState;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        static Scene active;

        /// <summary>The host's loader, which builds the scene of a build index.</summary>
        public static Action<int> loader;

        /// <summary>Destroys every object and builds the scene again through the loader.</summary>
        public static void LoadScene(int sceneBuildIndex) {
            GameObject.all.ToList().ForEach(Object.Destroy);
            active.buildIndex = sceneBuildIndex;
            loader(sceneBuildIndex);
        }

        public static Scene GetActiveScene() => active;
    }
}
