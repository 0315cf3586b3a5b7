// Stand-in for the engine (Unity is not rebuilt): rigid bodies integrated by semi-implicit Euler,
// axis-aligned box colliders with enter/exit messages, and ray casts against the boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum ForceMode { Force = 0 }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public bool useGravity = true;
        public Vector3 velocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
        public RigidbodyConstraints constraints = RigidbodyConstraints.None;
        Vector3 force = Vector3.zero, torque = Vector3.zero;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { force += f; }
        public void AddRelativeForce(Vector3 f) { force += rotation * f; }
        public void AddRelativeTorque(Vector3 t) { torque += rotation * t; }

        bool Frozen(RigidbodyConstraints c) { return (constraints & c) != 0; }

        internal void Integrate(float dt)
        {
            Vector3 a = force / mass;
            if (useGravity) a += Physics.gravity;
            velocity = (velocity + a * dt) * (1f / (1f + drag * dt));
            if (Frozen(RigidbodyConstraints.FreezePositionX)) velocity.x = 0f;
            if (Frozen(RigidbodyConstraints.FreezePositionY)) velocity.y = 0f;
            if (Frozen(RigidbodyConstraints.FreezePositionZ)) velocity.z = 0f;
            position += velocity * dt;

            // The inertia of the body's box about its own axes (a unit cube's without one).
            Collider box = GetComponent<Collider>();
            Vector3 s = box != null ? box.size : Vector3.one;
            Vector3 inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
            Vector3 t = Quaternion.Inverse(rotation) * torque;
            Vector3 w = angularVelocity + rotation * new Vector3(t.x / inertia.x, t.y / inertia.y, t.z / inertia.z) * dt;
            w = w * (1f / (1f + angularDrag * dt));
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            if (Frozen(RigidbodyConstraints.FreezeRotationX)) w.x = 0f;
            if (Frozen(RigidbodyConstraints.FreezeRotationY)) w.y = 0f;
            if (Frozen(RigidbodyConstraints.FreezeRotationZ)) w.z = 0f;
            angularVelocity = w;
            if (w != Vector3.zero) rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rotation;
            force = torque = Vector3.zero;
        }
    }

    /// <summary>An axis-aligned box around its transform's position.</summary>
    public class Collider : Component
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public bool isTrigger;
        public bool enabled = true;

        internal Vector3 min { get { return transform.position + center - size * 0.5f; } }
        internal Vector3 max { get { return transform.position + center + size * 0.5f; } }

        internal bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x > a.x && p.x < b.x && p.y > a.y && p.y < b.y && p.z > a.z && p.z < b.z;
        }
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        const float touching = 0.01f;
        const float friction = 0.6f;
        internal static readonly HashSet<Tuple<Collider, Collider>> contacts = new HashSet<Tuple<Collider, Collider>>();

        static List<Collider> Colliders() { return PlayerLoop.Live<Collider>().Where(c => c.enabled).ToList(); }

        internal static void Step()
        {
            foreach (Rigidbody body in PlayerLoop.Live<Rigidbody>()) body.Integrate(Time.fixedDeltaTime);

            List<Collider> all = Colliders();
            HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
            for (int i = 0; i < all.Count; i++)
            {
                Rigidbody body = all[i].GetComponent<Rigidbody>();
                if (body == null) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || (j < i && b.GetComponent<Rigidbody>() != null)) continue;
                    Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
                    Vector3 lo = new Vector3(bmax.x - amin.x, bmax.y - amin.y, bmax.z - amin.z);
                    Vector3 hi = new Vector3(amax.x - bmin.x, amax.y - bmin.y, amax.z - bmin.z);
                    if (Math.Min(Math.Min(lo.x, hi.x), Math.Min(Math.Min(lo.y, hi.y), Math.Min(lo.z, hi.z))) < -touching) continue;
                    Tuple<Collider, Collider> pair = Tuple.Create(a, b);
                    now.Add(pair);
                    if (!a.isTrigger && !b.isTrigger) PushOut(body, lo, hi);
                    if (!contacts.Contains(pair)) Send(pair, "Enter");
                }
            }
            foreach (Tuple<Collider, Collider> gone in contacts.Where(p => !now.Contains(p)).ToList()) Send(gone, "Exit");
            contacts.Clear();
            contacts.UnionWith(now);
        }

        /// <summary>
        /// Moves the body out along the axis of least penetration and stops it going further in; the
        /// stop's impulse brakes the sliding velocity by the friction coefficient.
        /// </summary>
        static void PushOut(Rigidbody body, Vector3 lo, Vector3 hi)
        {
            float[] depth = { lo.x, hi.x, lo.y, hi.y, lo.z, hi.z };
            int k = Array.IndexOf(depth, depth.Min());
            if (depth[k] <= 0f) return;
            Vector3 axis = new Vector3(k / 2 == 0 ? 1 : 0, k / 2 == 1 ? 1 : 0, k / 2 == 2 ? 1 : 0) * (k % 2 == 0 ? 1f : -1f);
            body.position += axis * depth[k];
            float into = Vector3.Dot(body.velocity, axis);
            if (into >= 0f) return;
            body.velocity -= axis * into;
            Vector3 slide = body.velocity - axis * Vector3.Dot(body.velocity, axis);
            body.velocity -= slide.normalized * Math.Min(slide.magnitude, -into * friction);
        }

        static void Send(Tuple<Collider, Collider> pair, string phase)
        {
            Collider a = pair.Item1, b = pair.Item2;
            if (a.isTrigger || b.isTrigger)
            {
                a.gameObject.SendMessage("OnTrigger" + phase, b);
                b.gameObject.SendMessage("OnTrigger" + phase, a);
                return;
            }
            a.gameObject.SendMessage("OnCollision" + phase, new Collision { gameObject = b.gameObject });
            b.gameObject.SendMessage("OnCollision" + phase, new Collision { gameObject = a.gameObject });
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, ~0);
        }

        /// <summary>The nearest box on the mask's layers hit within maxDistance; boxes that hold the origin are skipped.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.Contains(origin)) continue;
                float near = 0f, far = maxDistance;
                float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
                float[] lo = { c.min.x, c.min.y, c.min.z }, hi = { c.max.x, c.max.y, c.max.z };
                for (int k = 0; k < 3 && near <= far; k++)
                {
                    if (Math.Abs(dir[k]) < 1e-8f)
                    {
                        if (o[k] < lo[k] || o[k] > hi[k]) far = -1f;
                        continue;
                    }
                    float t1 = (lo[k] - o[k]) / dir[k], t2 = (hi[k] - o[k]) / dir[k];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < hitInfo.distance)
                    hitInfo = new RaycastHit { collider = c, distance = near, point = origin + d * near };
            }
            return hitInfo.collider != null;
        }
    }
}
