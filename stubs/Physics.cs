/*
 * Stand-in for the game engine's physics (UnityEngine), which does not run here: no simulation.
 * Box colliders are axis-aligned boxes at their transform's world position; rays hit the nearest
 * box they enter; a body's velocity changes only by AddForce and what scripts set.
 */
using System;
using System.Linq;

namespace UnityEngine {
    public abstract class Collider : Behaviour {
        public bool isTrigger;

        internal abstract (Vector3 min, Vector3 max) Bounds { get; }

        internal bool Overlaps (Collider other) {
            var (a, b) = (Bounds, other.Bounds);
            return Enumerable.Range (0, 3).All (i => a.min[i] <= b.max[i] && b.min[i] <= a.max[i]);
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center, size = new Vector3 (1, 1, 1);

        internal override (Vector3 min, Vector3 max) Bounds {
            get {
                var middle = transform.position + transform.rotation * center;
                return (middle - size / 2, middle + size / 2);
            }
        }
    }

    public class Rigidbody : Component {
        public Vector3 velocity;
        public bool isKinematic;

        /// <summary>
        /// The mode is ignored, the change is immediate and kinematic bodies are not skipped,
        /// unlike Unity, which applies the force at the next physics step and ignores forces on
        /// kinematic bodies.
        /// </summary>
        public void AddForce (Vector3 force, ForceMode mode) => velocity = velocity + force * Time.fixedDeltaTime;
    }

    public enum ForceMode { Acceleration }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct RaycastHit {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform;
    }

    public static class LayerMask {
        /// <summary>
        /// Only "Default" is known here; every other name gives -1, unlike Unity, which also knows
        /// its other built-in layers.
        /// </summary>
        public static int NameToLayer (string layerName) => layerName == "Default" ? 0 : -1;
    }

    public static class Physics {
        public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            hitInfo = default;
            foreach (var collider in Host.Components<Collider> ()) {
                if (!collider.enabled || (layerMask & 1 << collider.gameObject.layer) == 0 || collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) {
                    continue;
                }
                var (min, max) = collider.Bounds;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++) {
                    float t1 = (min[i] - ray.origin[i]) / ray.direction[i], t2 = (max[i] - ray.origin[i]) / ray.direction[i];
                    if (ray.direction[i] == 0 && (ray.origin[i] < min[i] || ray.origin[i] > max[i])) {
                        exit = float.NegativeInfinity;
                    } else if (ray.direction[i] != 0) {
                        enter = Math.Max (enter, Math.Min (t1, t2));
                        exit = Math.Min (exit, Math.Max (t1, t2));
                    }
                }
                if (enter >= 0 && enter <= exit && enter <= maxDistance && (hitInfo.collider == null || enter < hitInfo.distance)) {
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * enter, distance = enter, collider = collider, transform = collider.transform };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
