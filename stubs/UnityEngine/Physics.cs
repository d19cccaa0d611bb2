// A plain stand-in for the Unity engine: box colliders, rays, layers and the physics step.
using System;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        internal ContactPoint[] contacts;

        public ContactPoint GetContact(int index) => contacts[index];
    }

    public static class LayerMask
    {
        static readonly List<string> names = new List<string> { "Default" };

        /// <summary>A layer's number; a name gets the next free one when first named, as the project's layer settings would give it.</summary>
        public static int NameToLayer(string layerName) {
            if (!names.Contains(layerName)) {
                names.Add(layerName);
            }
            return names.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, name) => mask | 1 << NameToLayer(name));
    }

    public static class Physics
    {
        const float gravity = -9.81f;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1) {
            direction.Normalize();
            hitInfo = default;
            foreach (Collider collider in Colliders(origin, layerMask)) {
                float? distance = Distance(collider, origin, direction);
                if (distance <= maxDistance) {
                    maxDistance = distance.Value;
                    hitInfo = new RaycastHit { point = origin + direction * maxDistance, transform = collider.transform };
                }
            }
            return hitInfo.transform != null;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask) {
            N.Vector3 reach = new N.Vector3(radius);
            return Colliders(start, layerMask).Any(c => Overlaps(Depth(N.Vector3.Min(start, end) - reach, N.Vector3.Max(start, end) + reach, c)));
        }

        /// <summary>Enabled colliders in the mask, less any that holds the origin.</summary>
        static IEnumerable<Collider> Colliders(Vector3 origin, int layerMask) =>
            GameObject.Every<Collider>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && N.Vector3.Clamp(origin, c.min, c.max) != (N.Vector3)origin);

        /// <summary>How deep a box reaches into a collider along each axis; it overlaps where all three are above 0.</summary>
        static N.Vector3 Depth(N.Vector3 min, N.Vector3 max, Collider collider) => N.Vector3.Min(max, collider.max) - N.Vector3.Max(min, collider.min);

        static bool Overlaps(N.Vector3 depth) => depth.X > 0 && depth.Y > 0 && depth.Z > 0;

        static float[] Axes(Vector3 v) => new[] { v.x, v.y, v.z };

        /// <summary>How far along the ray it enters the collider, or null where it misses.</summary>
        static float? Distance(Collider collider, Vector3 origin, Vector3 direction) {
            float[] from = Axes(origin), along = Axes(direction), min = Axes(collider.min), max = Axes(collider.max);
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++) {
                if (along[i] == 0) {
                    if (from[i] < min[i] || from[i] > max[i]) {
                        return null;
                    }
                } else {
                    float t1 = (min[i] - from[i]) / along[i], t2 = (max[i] - from[i]) / along[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
            }
            return near <= far ? near : null;
        }

        /// <summary>
        /// Moves each non-kinematic body by its gathered velocity change, gravity and velocity (or to its MovePosition), then
        /// pushes it out of each collider it overlaps along the shallowest axis and sends that collider's OnCollisionStay.
        /// </summary>
        internal static void Step() {
            foreach (Rigidbody body in GameObject.Every<Rigidbody>()) {
                Vector3 velocityChange = body.velocityChange;
                Vector3? movePosition = body.movePosition;
                body.velocityChange = Vector3.zero;
                body.movePosition = null;
                if (body.isKinematic) {
                    continue;
                }
                body.velocity += velocityChange + Vector3.up * (gravity * Time.fixedDeltaTime);
                body.transform.position = movePosition ?? body.transform.position + body.velocity * Time.fixedDeltaTime;

                Collider own = body.GetComponent<Collider>();
                if (own == null || !own.enabled) {
                    continue;
                }
                foreach (Collider other in GameObject.Every<Collider>().Where(c => c.enabled && c.gameObject != body.gameObject)) {
                    float[] depth = Axes(Depth(own.min, own.max, other));
                    if (!Overlaps(new N.Vector3(depth))) {
                        continue;
                    }
                    int axis = Array.IndexOf(depth, depth.Min());
                    float[] normal = new float[3];
                    normal[axis] = Axes(body.transform.position)[axis] >= Axes(other.transform.position)[axis] ? 1 : -1;
                    ContactPoint contact = new ContactPoint { normal = new N.Vector3(normal) };
                    body.transform.position += contact.normal * depth[axis];
                    body.velocity -= contact.normal * Math.Min(0, Vector3.Dot(body.velocity, contact.normal));
                    Collision collision = new Collision { collider = other, contacts = new[] { contact } };
                    body.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Send("OnCollisionStay", collision));
                }
            }
        }
    }
}
