/*
 * Drives a hovering patrol enemy: each physics step it pushes itself up off the ground and steers
 * toward the current goal, pausing five seconds at each goal before moving on. Start measures the
 * height above ground, and Hover pushes up harder as the ground gets closer. The core is detached
 * to a CorePoint anchor, as in BigEnemyPhysic; pulling it more than 2 units away breaks the enemy.
 * A hard enough collision stuns it for ten seconds, which stops hover and drive and moves its
 * center of mass.
 */
using UnityEngine;

public class EnemyPhysics : MonoBehaviour
{
    [SerializeField] private Material Eyes;
    [SerializeField] private Rigidbody Core;
    private Transform CorePoint;
    [SerializeField] float approximetly = 1;
    [SerializeField] float speed = 10;
    [SerializeField] float CoreSpeed = 100;
    [SerializeField] float RotSpeed = 10;
    [SerializeField] float UpForce = 5.5f;

    [SerializeField] Transform[] goals;
    float timer;
    int goalID = 0;

    private Rigidbody rb;
    /// <summary>
    /// Replaced in Start by the measured distance to the ground, but only if the downward raycast
    /// hits something.
    /// </summary>
    [SerializeField] float Height;

    bool corePicked;
    bool broken;
    private float UnconsciousTimer;
    /// <summary>
    /// Saved so the center of mass can be restored when a stun ends.
    /// </summary>
    private Vector3 initCenterMass;

    void OnDisable()
    {
        // The check skips unsubscribing once the core object has been destroyed.
        if (Core)
        {
            PickableObject po = Core.GetComponent<PickableObject>();
            po.OnObjectPicked -= CorePicked;
            po.OnObjectReleased -= CoreReleased;
        }

        Eyes.EnableKeyword("_EMISSION");
        Eyes.color = Color.black;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        initCenterMass = rb.centerOfMass;

        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit))
        {
            Height = Vector3.Distance(transform.position, hit.point);
        }

        GameObject obj = new GameObject("CorePoint");
        obj.transform.SetParent(Core.transform.parent);
        CorePoint = obj.transform;
        CorePoint.position = Core.position;
        Core.transform.parent = null;

        PickableObject po = Core.GetComponent<PickableObject>();
        po.OnObjectPicked += CorePicked;
        po.OnObjectReleased += CoreReleased;

        Core.isKinematic = true;
    }

    void Update()
    {
        if (broken)
        {
            return;
        }

        if(UnconsciousTimer <= 0)
        {
            // Reaching a goal starts a five-second pause. When the pause ends, goalID advances and
            // wraps, and FixedUpdate only drives while timer is not positive.
            if (timer <= 0 && Vector3.Distance(transform.position, goals[goalID].position) <= approximetly)
            {
                timer = 5;
            }

            if (timer > 0)
            {
                timer -= Time.deltaTime;

                if (timer <= 0)
                {
                    goalID++;

                    if (goalID == goals.Length)
                        goalID = 0;
                }
            }
        }

        // A core that is not picked is pinned to its anchor here every frame.
        if (!corePicked)
            Core.transform.position = CorePoint.position;

        if(UnconsciousTimer > 0)
        {
            UnconsciousTimer -= Time.deltaTime;
            if(UnconsciousTimer <= 0)
            {
                Eyes.color = Color.black;
                rb.centerOfMass = initCenterMass;
            }
        }
    }

    void FixedUpdate()
    {
        if (broken)
            return;

        if (corePicked)
            CoreToPoint();

        // While stunned, the enemy neither hovers nor steers, so it drops and tumbles.
        if (UnconsciousTimer <= 0)
        {
            Hover();

            if (timer <= 0)
            {
                rb.AddRelativeForce(Vector3.forward * speed * Time.fixedDeltaTime);

                Vector3 Dir = goals[goalID].position - transform.position;
                Vector3 rotAxis = Vector3.Cross(transform.forward, Dir);
                float Rot = Vector3.Angle(transform.forward, Dir) * RotSpeed;

                rb.AddTorque(rotAxis * Rot * Time.fixedDeltaTime);
            }
        }
    }

    void CoreToPoint()
    {
        Vector3 Force = CorePoint.position - Core.position;
        Core.AddForce(Force * CoreSpeed * Time.fixedDeltaTime);

        // Same break rule as BigEnemyPhysic: an offset over 2 units breaks the enemy permanently.
        if (Force.magnitude > 2)
        {
            rb.centerOfMass = Vector3.zero;
            Core.isKinematic = false;
            broken = true;

            Eyes.color = Color.black;
            Eyes.DisableKeyword("_EMISSION");
        }
    }

    void CorePicked()
    {
        Core.isKinematic = false;
        corePicked = true;
    }

    void CoreReleased()
    {
        if (!broken)
            Core.isKinematic = true;

        corePicked = false;
    }

    void Hover()
    {
        Vector3 position = transform.position;
        if (Physics.Raycast(position, -transform.up, out RaycastHit hit))
        {
            // Lift scales as Height over the current distance. At the resting height the factor is
            // 1; at half that height it is 2. The ray follows the body's down axis, so tilting
            // changes the reading.
            float Force = Height / Vector3.Distance(hit.point, position);
            rb.AddForceAtPosition(UpForce * Force * Vector3.up, position);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.rigidbody && !broken)
        {
            // Relative speed times the other body's mass must reach 30, for example 10 m/s with 3
            // kg.
            if(collision.relativeVelocity.magnitude * collision.rigidbody.mass >= 30f)
            {
                UnconsciousTimer = 10;
                Eyes.color = Color.green;
                // Moving the local center of mass 2 units forward makes the stunned body tip onto
                // its front.
                rb.centerOfMass = Vector3.forward * 2;
            }
        }
    }
}
