// Stand-in for the Unity engine (UnityEngine), which can't be had here: colliders, rigidbodies and
// the physics queries, computed against every live collider. Box colliders are oriented boxes,
// spheres are exact, capsules (and any other collider) are taken as their world bounds (AABB).
// Simulate only moves bodies by their velocity and slows them by their drag: there is no gravity,
// no collision, no contact and no bounce.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class PhysicMaterial : Object
    {
        public float bounciness { get; set; }
        public float dynamicFriction { get; set; }
        public float staticFriction { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The world box the queries test; by default the bounds.</summary>
        internal virtual OrientedBox WorldBox => OrientedBox.Of(bounds);

        internal virtual bool Raycast(Ray ray, out float distance, out Vector3 normal) =>
            WorldBox.Raycast(ray, out distance, out normal);

        internal virtual bool Overlaps(OrientedBox box) => WorldBox.Overlaps(box);

        internal override void OnAttach() => Physics.colliders.Add(this);
        internal override void OnDetach() => Physics.colliders.Remove(this);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override OrientedBox WorldBox
        {
            get
            {
                var s = Vector3.Scale(transform.lossyScale, size) * 0.5f;
                var half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
                return new OrientedBox(transform.TransformPoint(center), transform.rotation, half);
            }
        }

        public override Bounds bounds => WorldBox.Bounds;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);

        /// <summary>The radius times the largest scale component, as in Unity.</summary>
        private float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));

        internal override bool Raycast(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var c = WorldCenter;
            float r = WorldRadius;
            var toOrigin = ray.origin - c;
            float b = Vector3.Dot(toOrigin, ray.direction);
            float k = toOrigin.sqrMagnitude - r * r;
            if (k <= 0f) return false; // a ray that starts inside doesn't hit it, as in Unity
            float disc = b * b - k;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }

        internal override bool Overlaps(OrientedBox box)
        {
            var c = WorldCenter;
            float r = WorldRadius;
            return (box.Closest(c) - c).sqrMagnitude <= r * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule runs along: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                float along = Math.Max(height * 0.5f, radius);
                var local = new Vector3(direction == 0 ? along : radius, direction == 1 ? along : radius, direction == 2 ? along : radius);
                var s = Vector3.Scale(transform.lossyScale, local);
                var half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
                return new OrientedBox(transform.TransformPoint(center), transform.rotation, half).Bounds;
            }
        }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector3 velocity { get; set; }
        /// <summary>Radians per second about each axis.</summary>
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        internal override void OnAttach() => Physics.bodies.Add(this);
        internal override void OnDetach() => Physics.bodies.Remove(this);
    }

    public static class Physics
    {
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
                                              QueryTriggerInteraction queryTriggerInteraction) =>
            RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Every collider the ray enters within maxDistance, in no particular order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask,
                                              QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in colliders)
            {
                if (!Queried(c, layerMask, queryTriggerInteraction)) continue;
                if (!c.Raycast(ray, out float distance, out var normal) || distance > maxDistance) continue;
                hits.Add(new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c });
            }
            return hits.ToArray();
        }

        /// <summary>Every collider touching the box.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask,
                                            QueryTriggerInteraction queryTriggerInteraction)
        {
            var box = new OrientedBox(center, orientation, halfExtents);
            var found = new List<Collider>();
            foreach (var c in colliders)
                if (Queried(c, layerMask, queryTriggerInteraction) && c.Overlaps(box)) found.Add(c);
            return found.ToArray();
        }

        /// <summary>
        /// Moves each non-kinematic body on an active object by its velocity over the step, then
        /// slows it by its drag; the same for spin and angular drag. No gravity, no collisions.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (var b in bodies)
            {
                if (b.isKinematic || !b.gameObject.activeInHierarchy) continue;
                b.transform.position += b.velocity * step;
                b.velocity *= Math.Max(0f, 1f - b.drag * step);
                float turn = b.angularVelocity.magnitude * step * Mathf.Rad2Deg;
                if (turn > 0f) b.transform.rotation = Quaternion.AngleAxis(turn, b.angularVelocity) * b.transform.rotation;
                b.angularVelocity *= Math.Max(0f, 1f - b.angularDrag * step);
            }
        }

        // Unity's default for UseGlobal is that queries hit triggers.
        private static bool Queried(Collider c, int layerMask, QueryTriggerInteraction q) =>
            c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0
            && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
    }

    /// <summary>A box in world space: a centre, three unit axes and the half size along each.</summary>
    internal readonly struct OrientedBox
    {
        private readonly Vector3 _center, _half;
        private readonly Vector3[] _axes;

        public OrientedBox(Vector3 center, Quaternion rotation, Vector3 half)
        {
            _center = center;
            _half = half;
            _axes = new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
        }

        public static OrientedBox Of(Bounds b) => new OrientedBox(b.center, Quaternion.identity, b.extents);

        private float Half(int axis) => axis == 0 ? _half.x : axis == 1 ? _half.y : _half.z;

        public Bounds Bounds
        {
            get
            {
                var e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    var a = _axes[i] * Half(i);
                    e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(_center, e * 2f);
            }
        }

        /// <summary>Slab test in the box's own frame. A ray that starts inside doesn't hit, as in Unity.</summary>
        public bool Raycast(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var offset = ray.origin - _center;
            for (int i = 0; i < 3; i++)
            {
                float o = Vector3.Dot(offset, _axes[i]), d = Vector3.Dot(ray.direction, _axes[i]), h = Half(i);
                if (Math.Abs(d) < 1e-8f)
                {
                    if (Math.Abs(o) > h) return false; // parallel to this slab and outside it
                    continue;
                }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = d > 0f ? -_axes[i] : _axes[i];
                }
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f || float.IsNegativeInfinity(near)) return false;
            distance = near;
            return true;
        }

        /// <summary>Separating-axis test: the two boxes overlap unless some axis keeps them apart.</summary>
        public bool Overlaps(OrientedBox other)
        {
            var between = other._center - _center;
            var tests = new List<Vector3>(_axes);
            tests.AddRange(other._axes);
            foreach (var a in _axes)
                foreach (var b in other._axes)
                    tests.Add(Vector3.Cross(a, b));
            foreach (var axis in tests)
            {
                if (axis.sqrMagnitude < 1e-10f) continue; // parallel edges give no axis
                if (Math.Abs(Vector3.Dot(between, axis)) > Reach(axis) + other.Reach(axis)) return false;
            }
            return true;
        }

        /// <summary>How far the box reaches from its centre along an axis.</summary>
        private float Reach(Vector3 axis)
        {
            float r = 0f;
            for (int i = 0; i < 3; i++) r += Math.Abs(Vector3.Dot(_axes[i], axis)) * Half(i);
            return r;
        }

        /// <summary>The point of the box nearest to p.</summary>
        public Vector3 Closest(Vector3 p)
        {
            var result = _center;
            var offset = p - _center;
            for (int i = 0; i < 3; i++)
                result += _axes[i] * Mathf.Clamp(Vector3.Dot(offset, _axes[i]), -Half(i), Half(i));
            return result;
        }
    }
}
