/*
 * Chases the player only while the player is inside this object's trigger. It pushes forward until
 * within approximetly, turns by torque, and fires a random left or right attack trigger every
 * AttackCooldown seconds. Update computes Rot, which FixedUpdate then consumes. The left and right
 * flags are set through the int-taking methods and read by HandPhysics to decide whether a hand
 * hit counts.
 */
using UnityEngine;

public class TestEnemy : MonoBehaviour
{

    [SerializeField] private float speed = 10;
    [SerializeField] private float approximetly = 3;
    [SerializeField] private float AttackCooldown = 5;
    public float rotationSpeed = 500f;
    public float rotationDamp = 2f;

    private Transform Target;
    private float attackTimer;
    private bool see;
    public bool left, right;

    private Quaternion Rot;

    private Rigidbody rb;
    private Animator anim;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        Target = FindAnyObjectByType<PlayerControl>().transform;
    }

    public void LeftAtack(int active)
    {
        left = (active != 0);
    }
    public void RightAtack(int active)
    {
        right = (active != 0);
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 vec = Target.position - transform.position;
        Rot = Quaternion.LookRotation(vec, Vector3.up);

        if (see)
        {
            // The timer starts at 0, so the first attack fires on the first frame the player is
            // seen. It keeps its remaining value when the player leaves.
            attackTimer -= Time.deltaTime;
            if(attackTimer <= 0)
            {
                attackTimer = AttackCooldown;
                // The integer Range excludes the upper bound, giving 0 or 1 with equal odds.
                if(Random.Range(0, 2) == 0)
                {
                    anim.SetTrigger("left");
                }
                else
                {
                    anim.SetTrigger("right");

                }
            }
        }
    }
    private void FixedUpdate()
    {
        if (see)
        {
            // Once within range, the enemy only steers and stops pushing forward.
            if (Vector3.Distance(transform.position, Target.position) > approximetly)
            {
                rb.AddRelativeForce(Vector3.forward * speed);

            }
            ApplyTorqueToReachTarget();
        }

    }
    private void ApplyTorqueToReachTarget()
    {
        Quaternion rotationDifference = Rot * Quaternion.Inverse(rb.rotation);

        // Calculate in rotation axis, calculate how to get there 
        rotationDifference.ToAngleAxis(out float angleInDegrees, out Vector3 rotationAxis);

        // ToAngleAxis returns 0–360 degrees, so 270 becomes -90 to turn the short way.
        if (angleInDegrees > 180)
        {
            angleInDegrees -= 360;
        }

        // More stability
        if (Mathf.Approximately(angleInDegrees, 0f))
        {
            rb.angularVelocity = Vector3.zero;
            return;
        }

        float angleInRadians = angleInDegrees * Mathf.Deg2Rad;

        // Torque add
        Vector3 torque = ((rotationAxis.normalized * angleInRadians / Time.fixedDeltaTime) - rb.angularVelocity) *
                         rotationSpeed * rotationDamp;

        rb.AddTorque(torque);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            see = true;
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            see = false;
        }
    }
}
