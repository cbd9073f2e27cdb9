// Stand-in for Unity: plain physics. Every collider is an axis-aligned box; CharacterController.Move
// stops at solid colliders and reports those it meets or overlaps, and trigger overlaps send enter,
// stay and exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        internal abstract Vector3 HalfSize { get; }

        internal bool IsLive => enabled && !m_Destroyed && gameObject.activeInHierarchy && !gameObject.isAsset;
        internal Vector3 Min => transform.TransformPoint(center) - Extents;
        internal Vector3 Max => transform.TransformPoint(center) + Extents;
        Vector3 Extents
        {
            get
            {
                var scale = transform.lossyScale;
                return Vector3.Scale(HalfSize, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        internal bool Overlaps(Collider other)
        {
            Vector3 min = Min, max = Max, otherMin = other.Min, otherMax = other.Max;
            for (var axis = 0; axis < 3; axis++)
                if (min[axis] >= otherMax[axis] || max[axis] <= otherMin[axis]) return false;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfSize => size / 2;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 HalfSize => new(radius, radius, radius);
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2;
        /// <summary>
        /// The capsule always stands along Y, while Unity's CapsuleCollider also has a direction
        /// setting for X or Z.
        /// </summary>
        internal override Vector3 HalfSize => new(radius, Mathf.Max(height / 2, radius), radius);
    }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2;
        internal override Vector3 HalfSize => new(radius, Mathf.Max(height / 2, radius), radius);
        public bool isGrounded { get; private set; }

        /// <summary>
        /// Moves one axis at a time, stopping each at the first solid collider in the way. Reports
        /// those blockers and the solid colliders it overlaps when the move starts or ends, once each.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // No skin width, step offset or slope limit is applied, unlike Unity's
            // CharacterController, so any blocker stops that axis and nothing is climbed.
            var flags = CollisionFlags.None;
            var hits = Overlapping();
            for (var axis = 0; axis < 3; axis++)
            {
                var delta = motion[axis];
                if (delta == 0) continue;
                Collider blocker = null;
                Vector3 min = Min, max = Max;
                foreach (var other in Engine.Live<Collider>().Where(IsSolidOther))
                {
                    Vector3 otherMin = other.Min, otherMax = other.Max;
                    var across = true;
                    for (var a = 0; a < 3; a++)
                        if (a != axis && (min[a] >= otherMax[a] || max[a] <= otherMin[a])) across = false;
                    if (!across) continue;
                    if (delta > 0 && otherMin[axis] >= max[axis] - 1e-4f && otherMin[axis] - max[axis] < delta)
                    {
                        delta = Mathf.Max(0, otherMin[axis] - max[axis]);
                        blocker = other;
                    }
                    else if (delta < 0 && otherMax[axis] <= min[axis] + 1e-4f && otherMax[axis] - min[axis] > delta)
                    {
                        delta = Mathf.Min(0, otherMax[axis] - min[axis]);
                        blocker = other;
                    }
                }
                var step = Vector3.zero;
                step[axis] = delta;
                transform.position += step;
                if (blocker == null) continue;
                flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                if (!hits.Contains(blocker)) hits.Add(blocker);
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            hits.AddRange(Overlapping().Except(hits));
            foreach (var hit in hits)
                Engine.SendToObject(gameObject, "OnControllerColliderHit", new ControllerColliderHit(this, hit, motion));
            return flags;
        }

        bool IsSolidOther(Collider other) => other != this && !other.isTrigger && other.IsLive && other.transform.root != transform.root;

        List<Collider> Overlapping() => Engine.Live<Collider>().Where(other => IsSolidOther(other) && Overlaps(other)).ToList();
    }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 moveDirection { get; }

        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 motion)
        {
            this.controller = controller;
            this.collider = collider;
            moveDirection = motion.normalized;
        }
    }

    public struct ContactPoint
    {
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = Array.Empty<ContactPoint>();
    }

    public static class Physics
    {
        public static Vector3 gravity = new(0, -9.81f, 0);
        static HashSet<(Collider, Collider)> s_Touching = new();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Engine.Live<Collider>().Where(c => c.IsLive).Where(c =>
            {
                Vector3 min = c.Min, max = c.Max, closest = default;
                for (var axis = 0; axis < 3; axis++) closest[axis] = Mathf.Clamp(position[axis], min[axis], max[axis]);
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        /// <summary>Sends trigger messages to both sides for pairs with a trigger, skipping pairs within one object tree.</summary>
        internal static void Step()
        {
            var colliders = Engine.Live<Collider>().Where(c => c.IsLive).ToList();
            var touching = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < colliders.Count; i++)
            for (var j = i + 1; j < colliders.Count; j++)
            {
                Collider a = colliders[i], b = colliders[j];
                // Any overlapping pair with a trigger counts here, while Unity sends trigger
                // messages only when one side has a Rigidbody or CharacterController.
                if ((a.isTrigger || b.isTrigger) && a.transform.root != b.transform.root && a.Overlaps(b)) touching.Add((a, b));
            }
            foreach (var (a, b) in touching)
            {
                var message = s_Touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter";
                Engine.SendToObject(a.gameObject, message, b);
                Engine.SendToObject(b.gameObject, message, a);
            }
            foreach (var (a, b) in s_Touching.Where(pair => !touching.Contains(pair)))
            {
                if (!a.IsLive || !b.IsLive) continue;
                Engine.SendToObject(a.gameObject, "OnTriggerExit", b);
                Engine.SendToObject(b.gameObject, "OnTriggerExit", a);
            }
            s_Touching = touching;
        }
    }
}
