/*
 * Moves a Rigidbody enemy toward a target, with the NavMeshAgent used only to plan paths, not to
 * move. Each physics step, the agent gets the target's position, and the next path corner becomes
 * the steering point. Forward acceleration and corrective torque are applied until the enemy is
 * within stoppingDistance. The agent's internal position is then synced to the body. SetTarget
 * picks the target; setting the enemy's own transform makes it only turn to face world forward.
 */
using UnityEngine;
using UnityEngine.AI;

public class EnemyMove : MonoBehaviour
{
    [SerializeField] private float movingSpeed = 60;
    [SerializeField] private float rotationSpeed = 1;
    [SerializeField] private float stoppingDistance = 5;
    Rigidbody rb;
    Animator anim;
    NavMeshAgent agent;
    private Transform Target;
    private Vector3 nextPathPoint;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        agent.updatePosition = false;
        agent.updateRotation = false;
    }
    private void OnDisable()
    {
        agent.isStopped = true;
    }
    private void FixedUpdate()
    {
        if(Target != null)
        {
            if(Target == transform)
            {
                AddTorqueToReachTarget(Quaternion.LookRotation(Vector3.forward, Vector3.up));
                return;
            }

            agent.SetDestination(Target.position);
            // Corner 0 is the agent's own position, so corner 1 is the first real turn on the
            // path.
            if (agent.path.corners.Length > 1)
                nextPathPoint = agent.path.corners[1];
            else
                nextPathPoint = Target.position;

            if(Vector3.Distance(transform.position, Target.position) > stoppingDistance)
            {
                rb.AddRelativeForce(Vector3.forward * movingSpeed, ForceMode.Acceleration);

                Vector3 dir = (nextPathPoint - transform.position);
                dir.y = 0;
                    
                Quaternion lookRotation = Quaternion.LookRotation(dir, Vector3.up);
                Vector3 rot = lookRotation.eulerAngles;
                float maxTiltAngle = 10f;
                float clampedX = rot.x;
                // Euler x comes back in 0..360, so it is wrapped to a signed angle before
                // clamping, e.g. 350 becomes -10.
                if (clampedX > 180f)
                    clampedX -= 360f;
                clampedX = Mathf.Clamp(clampedX, -maxTiltAngle, maxTiltAngle);

                Quaternion targetRotation = Quaternion.Euler(clampedX, rot.y, 0f);

                AddTorqueToReachTarget(targetRotation);
            }
            agent.nextPosition = transform.position;
        }
    }

    /// <summary>
    /// Finds the rotation still needed and the angular velocity that would cover it in one physics
    /// step. It applies the difference from the current velocity, scaled by rotationSpeed, which
    /// damps overshoot.
    /// </summary>
    private void AddTorqueToReachTarget(Quaternion targetRotation)
    {
        Quaternion deltaRotation = targetRotation * Quaternion.Inverse(rb.rotation);

        deltaRotation.ToAngleAxis(out float angle, out Vector3 axis);
        // Wraps to the short way round; e.g. 270 becomes -90.
        if (angle > 180f)
            angle -= 360f;

        if (Mathf.Approximately(angle, 0f))
        {
            rb.angularVelocity = Vector3.zero;
            return;
        }

        float angleRad = angle * Mathf.Deg2Rad;

        // With 90 degrees left and a 0.02 s step, the wanted speed is 1.571 / 0.02 ≈ 78.5 rad/s
        // before subtracting the current spin.
        Vector3 torqueVector = (axis.normalized * angleRad / Time.fixedDeltaTime - rb.angularVelocity) * rotationSpeed;

        rb.AddTorque(torqueVector, ForceMode.Acceleration);
    }

    public void SetTarget(Transform target)
    {
        Target = target;
    }
}
