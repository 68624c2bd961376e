// Stand-in for Unity (physics: colliders, queries, layers, Rigidbody, Collision, joints): a plain replacement so the game's scripts build and run outside the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { ContinuousDynamic }
    // Bits as in Unity: FreezePosition X, Y, Z are 2, 4, 8; FreezeRotation X, Y, Z are 16, 32, 64.
    public enum RigidbodyConstraints { FreezeRotationX = 16, FreezeRotationZ = 64 }
    public enum ConfigurableJointMotion { Locked }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Select" };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This is always the collider's own transform; Unity returns the transform of the hit
        /// collider's Rigidbody when it has one.
        /// </summary>
        public Transform transform => collider?.transform;
    }

    // Shapes are tested in their transform's space: boxes as oriented boxes, spheres as spheres. The only contact is Rigidbody's resting one.
    public abstract class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        public abstract Bounds bounds { get; }
        public abstract Vector3 ClosestPoint(Vector3 position);
        internal abstract bool Hit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n);

        // The points a resting contact holds up: a box's corners, a sphere's lowest point.
        internal abstract IEnumerable<Vector3> Bottom();

        // How far p must rise to leave this collider (0 when outside).
        internal float Depth(Vector3 p)
        {
            if ((ClosestPoint(p) - p).sqrMagnitude > 1e-8f)
            {
                return 0;
            }
            float top = bounds.max.y + 0.01f;
            return Hit(new Vector3(p.x, top, p.z), Vector3.down, 0, out float t, out _) ? Mathf.Max(top - t - p.y, 0) : 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 x = transform.TransformVector(new Vector3(size.x, 0, 0)), y = transform.TransformVector(new Vector3(0, size.y, 0)), z = transform.TransformVector(new Vector3(0, 0, size.z));
                return new Bounds(transform.TransformPoint(center), new Vector3(Abs(x.x) + Abs(y.x) + Abs(z.x), Abs(x.y) + Abs(y.y) + Abs(z.y), Abs(x.z) + Abs(y.z) + Abs(z.z)));
            }
        }

        static float Abs(float f) => Mathf.Abs(f);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position) - center;
            for (int i = 0; i < 3; i++)
            {
                p[i] = Mathf.Clamp(p[i], -size[i] / 2, size[i] / 2);
            }
            return transform.TransformPoint(center + p);
        }

        internal override IEnumerable<Vector3> Bottom()
        {
            for (int i = 0; i < 8; i++)
            {
                yield return transform.TransformPoint(center + Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
            }
        }

        internal override bool Hit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 a = transform.InverseTransformPoint(o) - center, b = transform.InverseTransformPoint(o + d) - center - a, s = transform.lossyScale;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            n = -d;
            for (int i = 0; i < 3; i++)
            {
                // A swept sphere is tested against the box grown by r on every axis, so near edges
                // and corners it hits earlier than in Unity, whose sweep rounds them.
                float h = size[i] / 2 + r / Abs(s[i]);
                if (Abs(b[i]) < 1e-9f)
                {
                    if (Abs(a[i]) > h)
                    {
                        far = -1;
                    }
                    continue;
                }
                float t1 = (-h - a[i]) / b[i], t2 = (h - a[i]) / b[i], side = -1;
                if (t1 > t2)
                {
                    (t1, t2, side) = (t2, t1, 1);
                }
                if (t1 > near)
                {
                    near = t1;
                    Vector3 axis = Vector3.zero;
                    axis[i] = side;
                    n = transform.rotation * axis;
                }
                far = Mathf.Min(far, t2);
            }
            t = near;
            return near <= far && far >= 0;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        Vector3 Center => transform.TransformPoint(center);
        float Radius => radius * Mathf.Max(Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y)), Mathf.Abs(transform.lossyScale.z));
        public override Bounds bounds => new Bounds(Center, Vector3.one * Radius * 2);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 d = position - Center;
            return d.magnitude <= Radius ? position : Center + d.normalized * Radius;
        }

        internal override IEnumerable<Vector3> Bottom()
        {
            yield return Center + Vector3.down * Radius;
        }

        internal override bool Hit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 m = o - Center;
            float R = Radius + r, b = Vector3.Dot(m, d), c = m.sqrMagnitude - R * R, disc = b * b - c;
            t = -b - Mathf.Sqrt(Mathf.Max(disc, 0));
            n = (o + d * t - Center).normalized;
            return disc >= 0 && (c <= 0 || b < 0);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        // Hits of a ray (r = 0) or a swept sphere; a ray starting inside a collider misses it, a sphere overlapping at the start hits at distance 0.
        static IEnumerable<RaycastHit> Cast(Vector3 o, Vector3 d, float r, float max, int mask)
        {
            d = d.normalized;
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (c.enabled && (mask >> c.gameObject.layer & 1) != 0 && c.Hit(o, d, r, out float t, out Vector3 n) && t <= max && (t >= 0 || r > 0))
                {
                    yield return t < 0
                        ? new RaycastHit { collider = c, normal = -d }
                        : new RaycastHit { collider = c, distance = t, normal = n, point = r > 0 ? c.ClosestPoint(o + d * t) : o + d * t };
                }
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = Cast(origin, direction, 0, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, direction, 0, maxDistance, layerMask).ToArray();

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance) =>
            Cast(origin, direction, radius, maxDistance, DefaultRaycastLayers).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        internal static void Step(float dt)
        {
            Collider[] colliders = Object.FindObjectsByType<Collider>(FindObjectsSortMode.None);
            foreach (Rigidbody rb in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                rb.Step(dt, colliders);
            }
        }
    }

    // Plain bodies: gravity and a resting contact on static colliders, no other contacts; the inertia tensor is taken as (mass, mass, mass).
    public class Rigidbody : Component
    {
        public float mass = 1, linearDamping, angularDamping = 0.05f;
        public Vector3 linearVelocity, angularVelocity, centerOfMass;
        public bool isKinematic, useGravity = true, automaticCenterOfMass = true;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 worldCenterOfMass => position + rotation * centerOfMass;
        public Vector3 GetPointVelocity(Vector3 worldPoint) => linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        Vector3 Change(Vector3 f, ForceMode mode) =>
            mode == ForceMode.Force ? f * (Time.fixedDeltaTime / mass) : mode == ForceMode.Acceleration ? f * Time.fixedDeltaTime : mode == ForceMode.Impulse ? f / mass : f;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                // The velocity changes at once; in Unity forces are accumulated, and a velocity
                // read before the next physics step does not yet show them.
                linearVelocity += Change(force, mode);
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                angularVelocity += Change(torque, mode);
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(rotation * force, mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 d = worldCenterOfMass - (explosionPosition - Vector3.up * upwardsModifier);
            if (explosionRadius <= 0 || d.magnitude <= explosionRadius)
            {
                AddForce(d.normalized * explosionForce * (explosionRadius > 0 ? 1 - d.magnitude / explosionRadius : 1), mode);
            }
        }

        // One fixed step: gravity, damping, the constraints, then velocity moves and turns the body (angular speed capped at Unity's default
        // 50 rad/s), and the resting contact.
        internal void Step(float dt, Collider[] colliders)
        {
            if (isKinematic)
            {
                return;
            }
            if (useGravity)
            {
                linearVelocity += Physics.gravity * dt;
            }
            linearVelocity *= 1 / (1 + linearDamping * dt);
            angularVelocity = Vector3.ClampMagnitude(angularVelocity * (1 / (1 + angularDamping * dt)), 50);
            for (int i = 0; i < 3; i++)
            {
                if (((int)constraints & 2 << i) != 0)
                {
                    linearVelocity[i] = 0;
                }
                if (((int)constraints & 16 << i) != 0)
                {
                    angularVelocity[i] = 0;
                }
            }
            position += linearVelocity * dt;
            if (angularVelocity != Vector3.zero)
            {
                rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * rotation;
            }
            Rest(colliders);
        }

        // A body whose own solid colliders sink into a static solid one (no body, or a kinematic one, outside its own hierarchy)
        // is pushed back out upward and loses its downward speed: no bounce, no friction.
        void Rest(Collider[] colliders)
        {
            Collider[] solid = colliders.Where(c => c.enabled && !c.isTrigger).ToArray();
            Collider[] statics = solid.Where(c => c.transform.root != transform.root && !(c.attachedRigidbody?.isKinematic == false)).ToArray();
            float lift = 0;
            foreach (Collider own in solid.Where(c => c.attachedRigidbody == this))
            {
                foreach (Collider c in statics)
                {
                    lift = own.Bottom().Aggregate(lift, (l, p) => Mathf.Max(l, c.Depth(p)));
                }
            }
            if (lift > 0)
            {
                position += Vector3.up * lift;
                linearVelocity.y = Mathf.Max(linearVelocity.y, 0);
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    // The stand-in's constructor: the host builds the collision the receiver reads (the other collider, relative velocity, contact point, impulse).
    public class Collision
    {
        public Collision(Collider collider, Vector3 relativeVelocity, Vector3 point, Vector3? impulse = null)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            contacts = new[] { new ContactPoint { point = point } };
            // Without a given impulse, this stub makes it the relative velocity times the other
            // body's mass, or 1 with no body; Unity reports the impulse its solver applied.
            this.impulse = impulse ?? relativeVelocity * (rigidbody ? rigidbody.mass : 1);
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public ContactPoint[] contacts { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public GameObject gameObject => rigidbody ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct JointDrive
    {
        public float positionSpring, positionDamper, maximumForce;
    }

    /// <summary>
    /// Joints here only hold their settings and never act on any body; Unity's joints constrain the
    /// connected Rigidbody.
    /// </summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
        public JointDrive xDrive, yDrive, zDrive, slerpDrive;
        public Quaternion targetRotation = Quaternion.identity;
        public Vector3 targetPosition;
    }
}
