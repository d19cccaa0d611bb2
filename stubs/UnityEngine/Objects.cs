// A plain stand-in for the Unity engine: objects, components and what the scripts set on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// Takes effect at once here, and the children of a destroyed object remain. Unity destroys
        /// after the current update loop and destroys the children too.
        /// </summary>
        public static void Destroy(Object obj) {
            obj.destroyed = true;
            if (obj is GameObject gameObject) {
                GameObject.all.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
            }
        }

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public Transform transform;

        /// <summary>
        /// The name is ignored; Unity stores it as the object's name.
        /// </summary>
        public GameObject(string name) {
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        /// <summary>
        /// Awake waits for the next Engine.Frame here, whereas Unity calls Awake inside
        /// AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal static List<T> Every<T>() => all.ToList().SelectMany(o => o.components).OfType<T>().ToList();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class MonoBehaviour : Component
    {
        internal bool awake;

        /// <summary>Calls the message method of that name, private or not, as the engine does.</summary>
        internal void Send(string message, params object[] args) {
            if (!destroyed) {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
            }
        }
    }

    /// <summary>Position and rotation relative to the parent; the scale only sizes colliders.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.Euler(0, 0, 0);
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent;

        public Vector3 position {
            // The parent's scale is left out, unlike Unity, which scales localPosition by it.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.inverse * (value - parent.position);
        }

        public Quaternion rotation {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.inverse * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void Rotate(Vector3 eulers) {
            localRotation *= Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }

        public void LookAt(Transform target) {
            Vector3 direction = target.position - position;
            rotation = Quaternion.Euler(-MathF.Asin(direction.y / direction.magnitude) * Mathf.Rad2Deg, MathF.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => rotation.inverse * direction;
    }

    public enum ForceMode { VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        internal Vector3 velocityChange;
        internal Vector3? movePosition;

        /// <summary>Gathers a velocity change for the next physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode) {
            velocityChange += force;
        }

        public void MovePosition(Vector3 position) {
            movePosition = position;
        }
    }

    /// <summary>An axis-aligned box centred on its transform.</summary>
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>
        /// An axis-aligned box that ignores rotation; Unity's box collider turns with its
        /// transform.
        /// </summary>
        internal virtual Vector3 size => transform.localScale;
        internal Vector3 min => transform.position - size * 0.5f;
        internal Vector3 max => transform.position + size * 0.5f;
    }

    public class BoxCollider : Collider { }

    public class CapsuleCollider : Collider
    {
        public float height;
        public float radius;

        /// <summary>
        /// A box, not a capsule: radius 1.5 and height 12 at scale 1/3 give 1 by 4 by 1.
        /// </summary>
        internal override Vector3 size => new Vector3(2 * radius * transform.localScale.x, height * transform.localScale.y, 2 * radius * transform.localScale.z);
    }

    /// <summary>Keeps parameters and plays nothing: a trigger reads as a bool until it is reset.</summary>
    public class Animator : Component
    {
        readonly Dictionary<string, int> parameters = new Dictionary<string, int>();

        public void SetBool(string name, bool value) { parameters[name] = value ? 1 : 0; }
        public void SetTrigger(string name) { parameters[name] = 1; }
        public void ResetTrigger(string name) { parameters[name] = 0; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public bool GetBool(string name) => GetInteger(name) != 0;
        public int GetInteger(string name) => parameters.GetValueOrDefault(name);
    }

    public class SkinnedMeshRenderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component { }

    public class HideInInspectorAttribute : Attribute { }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
