/*
 * Moves one physics hand toward a target point and handles what it touches. FixedUpdate pulls the
 * hand's body toward TargetPoint with a clamped spring-damper, limited to the reach the arm chain
 * had at startup. Pick and release events soften the hand, switch gravity along the chain and
 * change the enemy body's mass and damping. Attach and Detach pin a grabbed body with a locked
 * joint, and trigger contacts either knock the player down or start a pal grab.
 */
using System.Collections;
using UnityEngine;

public class EnemyHand : MonoBehaviour
{
    [SerializeField] private Transform TargetPoint;

    private ConfigurableJoint[] AllJoints;

    private Rigidbody rb;

    private EnemyAttack EnemyAttack;
    private EnemyGrabing EnemyGrabing;
    private EnemyManager EnemyManager;
    private EnemySounds EnemySounds;
    private Rigidbody EnemyRB;

    private ConfigurableJoint configurableJoint;

    private float strength = 1f;
    [SerializeField] private float AttackForce = 20f;
    [SerializeField] private float springForce = 1000f;
    [SerializeField] private float damping = 20f;
    private bool isWeak;

    private float maxChainLength;
    private Transform chainRoot;
    private bool isRight;
    private Rigidbody[] allRigidbodies;
    public bool isRightHand { get { return isRight; } }
    



    void Awake()
    {
        // The side comes from the first character of the target point's name; 'R' marks a right
        // hand, and anything else a left one.
        isRight = TargetPoint.name[0] == 'R';
    }

    void OnEnable()
    {
        GetComponent<PickableObject>().OnObjectPicked += Picked;
        GetComponent<PickableObject>().OnObjectReleased += Release;
    }

    private void OnDisable()
    {
        GetComponent<PickableObject>().OnObjectPicked -= Picked;
        GetComponent<PickableObject>().OnObjectReleased -= Release;
        Release();
    }

    void Start()
    {
        // GetComponentsInParent lists this object first and then its ancestors; reversing the
        // array puts the topmost joint at index 0, which becomes the chain root.
        AllJoints = GetComponentsInParent<ConfigurableJoint>();
        System.Array.Reverse(AllJoints);

        allRigidbodies = new Rigidbody[AllJoints.Length];
        for (int i = 0; i < AllJoints.Length; i++)
        {
            allRigidbodies[i] = AllJoints[i].GetComponent<Rigidbody>();
        }


        chainRoot = AllJoints[0].transform;
        maxChainLength = Vector3.Distance(chainRoot.position, transform.position);

        rb = GetComponent<Rigidbody>();
        EnemyAttack = transform.root.GetComponent<EnemyAttack>();
        EnemyGrabing = transform.root.GetComponent<EnemyGrabing>();
        EnemyManager = transform.root.GetComponent<EnemyManager>();
        EnemySounds = transform.root.GetComponent<EnemySounds>();
        EnemyRB = transform.root.GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        //Move Control
        Vector3 targetPos = TargetPoint.position;
        Vector3 vectorToTarget = targetPos - chainRoot.position;
        // Targets out of reach are pulled back onto the reach sphere: with a reach of 3 and a
        // target 5 units straight ahead of the root, the hand aims 3 units ahead.
        if (vectorToTarget.magnitude > maxChainLength)
        {
            targetPos = chainRoot.position + (vectorToTarget.normalized * maxChainLength);
        }

        Vector3 displacement = targetPos - rb.position;
        if (displacement.magnitude > 0.01f)
        {
            // The force is clamped to springForce and then scaled by strength; as an acceleration
            // it ignores the hand's mass. A 1 unit gap at rest gives 1000 before clamping, and 150
            // while the hand is picked.
            Vector3 force = (displacement * springForce) - (rb.linearVelocity * damping);
            force = Vector3.ClampMagnitude(force, springForce);
            rb.AddForce(force * strength, ForceMode.Acceleration);
        }
    }

    private void Picked()
    {
        strength = 0.15f;
        foreach (Rigidbody RB in allRigidbodies)
        {
            RB.useGravity = false;
        }

        // While stunned, the enemy body drops to mass 30 with little angular damping so the player
        // can swing it; Release sets fixed values of 150 and 8, whatever they were before.
        if (EnemyManager.isStun)
        {
            EnemyRB.angularDamping = 0.5f;
            EnemyRB.mass = 30f;
        }
        else
        {
            EnemySounds.PlayRandomNoise();
        }
    }
    private void Release()
    {
        strength = 1f;
        foreach (Rigidbody RB in allRigidbodies)
        {
            RB.useGravity = true;
        }

        EnemyRB.angularDamping = 8f;
        EnemyRB.mass = 150f;
    }

    public void Attach(Rigidbody targetRB)
    {
        if (configurableJoint != null)
        {
            print("Already got something!");
            return;
        }

        ConfigurableJoint joint = gameObject.AddComponent<ConfigurableJoint>();
        joint.connectedBody = targetRB;
        joint.autoConfigureConnectedAnchor = false;
        // Zero anchors with every axis locked pin the held body's origin to the hand's origin.
        joint.anchor = Vector3.zero;
        joint.connectedAnchor = Vector3.zero;

        joint.xMotion = ConfigurableJointMotion.Locked;
        joint.yMotion = ConfigurableJointMotion.Locked;
        joint.zMotion = ConfigurableJointMotion.Locked;

        joint.angularXMotion = ConfigurableJointMotion.Locked;
        joint.angularYMotion = ConfigurableJointMotion.Locked;
        joint.angularZMotion = ConfigurableJointMotion.Locked;

        JointDrive strongDrive = new JointDrive
        {
            positionSpring = 1000f, 
            positionDamper = 800f, //Damper just for connection
            maximumForce = float.MaxValue
        };

        joint.xDrive = strongDrive;
        joint.yDrive = strongDrive;
        joint.zDrive = strongDrive;

        joint.targetPosition = Vector3.zero;

        configurableJoint = joint;
        foreach(Collider col in GetComponents<Collider>())
        {
            col.enabled = false;
        }
    }

    public void Detach()
    {
        if (configurableJoint != null)
        {
            Destroy(configurableJoint);
            // Destroy takes effect later in the frame, so the field is cleared at once to let
            // Attach accept a new body right away.
            configurableJoint = null;
            foreach (Collider col in GetComponents<Collider>())
            {
                col.enabled = true;
            }
        }
    }

    public void TemporaryWeakHand(float waitTime)
    {
        // Ignoring calls while the hand is weak keeps oldForce from capturing the already reduced
        // spring.
        if(isWeak) return;
        StartCoroutine(TemporaryWeak(waitTime));
    }

    public void CancelWeak()
    {
        isWeak = false;
    }

    private IEnumerator TemporaryWeak(float waitTime)
    {
        float oldForce = springForce;
        springForce *= 0.1f;
        isWeak = true;

        // CancelWeak ends the wait early, and springForce is restored either way. Because the
        // clamp in FixedUpdate also uses springForce, the maximum pull drops to a tenth as well.
        for (float elapsedTime = 0f; isWeak && elapsedTime < waitTime; elapsedTime += Time.deltaTime)
        {
            yield return null;
        }

        springForce = oldForce;
        isWeak = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        //For player grab
        if (other.CompareTag("Player"))
        {
            RagdollControl player = other.transform.root.GetComponent<RagdollControl>();
            Vector3 otherDir = other.transform.position - transform.position;

            // Only the hand whose strike window is open in EnemyAttack knocks the player along the
            // hand-to-player direction and switches the enemy to GrabTarget.
            if (isRight)
            {
                if (EnemyAttack.RightHit && !EnemyManager.isStun)
                {
                    player.RagdollOn(otherDir.normalized * AttackForce);
                    EnemyManager.ChangeState(EnemyManager.EnemyStates.GrabTarget);
                }
            }
            else
            {
                if (EnemyAttack.LeftHit && !EnemyManager.isStun)
                {
                    player.RagdollOn(otherDir.normalized * AttackForce);
                    EnemyManager.ChangeState(EnemyManager.EnemyStates.GrabTarget);
                }
            }
        }
        
        //For pal grab
        if (configurableJoint == null)
        {
            if (other.CompareTag("Pal") && EnemyGrabing.Grab && !EnemyManager.isStun)
            {
                EnemyGrabing.Grabed();
            }
        }
    }
}
