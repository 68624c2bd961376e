/*
 * Drives a rigidbody enemy that thrusts and turns toward a cycle of goal transforms, grabs objects
 * tagged "Finish" onto a pick point, and reacts when the player picks up its parts. Start
 * unparents the core and leaves a CorePoint anchor in its place, then subscribes to the pick and
 * release events of the core and of every other child PickableObject. While a non-core part is
 * held, FixedUpdate stops following the path and holds the rotation captured at pick time. After
 * five seconds, Update starts a coroutine that turns the enemy, shoves the target and resumes the
 * path. Dragging the core more than 2 units from its anchor breaks the enemy for good.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BigEnemyPhysic : MonoBehaviour
{
    private enum states { stand, followPath, takeTarget, attack };

    [SerializeField] float speed = 10;
    [SerializeField] float RotSpeed = 10;
    /// <summary>
    /// Distance to Target within which FollowGoal treats the goal as reached and hands over to
    /// BehaviorState.
    /// </summary>
    [SerializeField] float approximetly = 1;
    private states state = states.followPath;
    [SerializeField] float pRotSpeed = 10;
    /// <summary>
    /// Seconds left before the attack starts after a part is picked. While it is positive,
    /// OnTriggerEnter ignores new targets.
    /// </summary>
    float standTimer;
    /// <summary>
    /// Holds a grabbed target as its child. When the enemy breaks, CoreToPoint releases child 0.
    /// </summary>
    [SerializeField] Transform pickPoint;

    [SerializeField] Transform[] goals;
    int goalID = 0;

    Transform Target;
    [SerializeField] private Material Eyes;
    [SerializeField] private Rigidbody Core;
    /// <summary>
    /// Orientation that ApplyTorqueToReachTarget steers toward. AnyPicked sets it to the current
    /// rotation, and attackDelay sets it toward the target.
    /// </summary>
    Quaternion Rot;
    Vector3 Pos;
    [SerializeField] float CoreSpeed = 100;
    /// <summary>
    /// Stays under the core's former parent, so it moves with the body while the unparented core is
    /// pulled or pinned to it.
    /// </summary>
    Transform CorePoint;

    private Rigidbody rb;
    List<Rigidbody> rs = new List<Rigidbody>();

    bool SomePicked;

    bool broken;
    bool corePicked;

    public float rotationSpeedMultiplier = 500f; // Настройте чувствительность
    public float angularDragMultiplier = 2f;    // Демпфирование

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        // The anchor is created and placed before the core is unparented, so it marks the core's
        // resting spot inside the body's hierarchy.
        var obj = new GameObject("CorePoint");
        obj.transform.SetParent(Core.transform.parent);
        CorePoint = obj.transform;
        CorePoint.position = Core.position;
        Core.transform.parent = null;

        PickableObject po = Core.GetComponent<PickableObject>();
        po.OnObjectPicked += CorePicked;
        po.OnObjectReleased += CoreReleased;

        // The core stays kinematic until it is picked, so in FixedUpdate it follows the anchor by
        // position writes rather than by physics.
        Core.isKinematic = true;

        PickableObject[] pickables = GetComponentsInChildren<PickableObject>();

        foreach (var source in pickables)
        {
            // Leaving out the core keeps a core pick from also freezing the enemy through
            // AnyPicked.
            if (source != Core.GetComponent<PickableObject>())
            {
                source.OnObjectPicked += AnyPicked;
                source.OnObjectReleased += AnyReleased;
            }
        }

        // Requires at least one goal. goalID stays 0, so the first NextGoal moves on to goals[1]
        // (or wraps back to 0 when there is only one).
        Target = goals[0];

        EyeColor("00FFA5");
    }

    void Update()
    {
        if (broken)
            return;

        if (standTimer > 0)
        {
            standTimer -= Time.deltaTime;

            // Only the frame that crosses zero starts the coroutine. AnyReleased sets the timer to
            // 0, which cancels the attack before it begins.
            if(standTimer <= 0)
            {
                StartCoroutine(attackDelay());
            }
        }
    }

    IEnumerator attackDelay()
    {
        EyeColor("FF0019");
        float elapsedtime = 1;
        // dir is not normalized, so the later impulse grows with distance: a target 3 units away
        // gets an impulse of magnitude 30.
        Vector3 dir = Target.position - transform.position;
        Rot = Quaternion.LookRotation(dir, Vector3.up);

        // Runs about one second of frames, steering toward Rot each frame before the shove.
        while (elapsedtime > 0)
        {
            ApplyTorqueToReachTarget();

            yield return null;

            elapsedtime -= Time.deltaTime;
        }

        Target.GetComponent<Rigidbody>().AddForce(dir * 10, ForceMode.Impulse);

        NextGoal();
        state = states.followPath;
    }

    void FixedUpdate()
    {
        if (broken)
        {
            return;
        }

        // A picked core is pulled toward the anchor by force; otherwise it is placed at the
        // anchor.
        if (corePicked)
            CoreToPoint();
        else
            Core.position = Vector3.Lerp(CorePoint.position, CorePoint.position, Time.fixedDeltaTime);

        if (SomePicked)
        {
            ApplyTorqueToReachTarget();
            return;
        }

        FollowGoal();
    }

    void NextGoal()
    {
        goalID++;

        // Wraps the index, so with 3 goals the order is 0, 1, 2, 0.
        if (goalID == goals.Length)
            goalID = 0;

        Target = goals[goalID];
    }

    private void BehaviorState()
    {
        switch (state)
        {
            case states.followPath:
                NextGoal();
                break;

            case states.takeTarget:
                // Disables the target's NavMeshAgent so the agent stops moving it, then snaps the
                // target to the pick point.
                Target.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
                Target.SetParent(pickPoint);
                Target.localPosition = Vector3.zero;
                state = states.followPath;
                NextGoal();
                break;
        }
    }

    void FollowGoal()
    {
        // Arrival runs BehaviorState on every physics step spent within range; in followPath the
        // goal changes, which ends the arrival.
        if (Vector3.Distance(transform.position, Target.position) > approximetly)
        {
            rb.AddRelativeForce(Vector3.forward * speed * Time.fixedDeltaTime);
        }
        else
        {
            BehaviorState();
        }

        Vector3 Dir = Target.position - transform.position;
        // The cross product gives the turn axis, and its length also grows with distance and with
        // the sine of the angle. The angle in degrees times RotSpeed adds more gain, so wider
        // misses turn harder.
        Vector3 rotAxis = Vector3.Cross(transform.forward, Dir);
        float Rot = Vector3.Angle(transform.forward, Dir) * RotSpeed;

        rb.AddTorque(rotAxis * Rot * Time.fixedDeltaTime);
    }

    void ApplyTorqueToReachTarget()
    {
        Quaternion deltaRotation = Rot * Quaternion.Inverse(rb.rotation);

        deltaRotation.ToAngleAxis(out float angle, out Vector3 axis);

        // ToAngleAxis returns 0–360 degrees. Mapping values above 180 to negative ones makes the
        // body turn the shorter way.
        if (angle > 180) angle -= 360;

        if (Mathf.Approximately(angle, 0))
        {
            rb.angularVelocity = Vector3.zero;
            return;
        }

        float angleInRadians = angle * Mathf.Deg2Rad;

        // Aims for the angular velocity that would close the gap in one physics step, minus the
        // current spin, times both gains. Example: 10° with a 0.02 s step gives 0.1745 / 0.02 ≈
        // 8.7 rad/s.
        Vector3 torque = (axis.normalized * angleInRadians / Time.fixedDeltaTime - rb.angularVelocity) * rotationSpeedMultiplier * angularDragMultiplier;
        rb.AddTorque(torque);
    }

    void CoreToPoint()
    {
        Vector3 Force = CorePoint.position - Core.position;
        Core.AddForce(Force * CoreSpeed * Time.fixedDeltaTime);

        // Breaking frees the core, shifts the center of mass and sets broken, which stops both
        // update loops.
        if (Force.magnitude > 2)
        {
            rb.centerOfMass = Vector3.zero;
            Core.isKinematic = false;
            broken = true;

            Eyes.color = Color.black;
            Eyes.DisableKeyword("_EMISSION");

            if(pickPoint.childCount > 0)
            {
                Transform target = pickPoint.GetChild(0);
                target.SetParent(null);
                target.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = true;
            }
        }
    }

    void AnyPicked()
    {
        // Only the first of overlapping picks records the pose and targets the player. Releasing
        // any part clears the flag.
        if (!SomePicked)
        {
            SomePicked = true;
            Rot = rb.rotation;
            Pos = rb.position;

            EyeColor("FFC600");
            standTimer = 5;
            Target = FindAnyObjectByType<PlayerMove>().transform;
        }
    }

    void CorePicked()
    {
        Core.isKinematic = false;
        corePicked = true;
    }

    void CoreReleased()
    {
        // A broken enemy leaves the core dynamic, so it can fall freely after release.
        if (!broken)
            Core.isKinematic = true;

        corePicked = false;
    }

    void AnyReleased()
    {
        SomePicked = false;
        standTimer = 0;
        EyeColor("00FFA5");
    }

    void EyeColor(string hex)
    {
        Color color;
        // Callers pass bare hex digits; the "#" is added here for the HTML color parser.
        ColorUtility.TryParseHtmlString("#" + hex, out color);

        Eyes.SetColor("_EmissionColor", color);
    }

    void OnTriggerEnter(Collider other)
    {
        // Takes a "Finish" object only when it is not already carrying one and no attack countdown
        // is running.
        if(other.CompareTag("Finish") && state != states.takeTarget && standTimer <= 0)
        {
            Target = other.transform;
            state = states.takeTarget;
        }
    }
}
