/*
 * Runs the enemy's pal grab and carry. Update fires the grab animation on a cooldown while the
 * manager is in GrabTarget and nothing is held. A hand's trigger then calls Grabed, which attaches
 * the pal's bone to the nearer hand and switches to HoldTarget. LateUpdate places the two rig
 * targets on either side of the target while grabbing, then in a fixed carry pose, or on the send
 * point once SendTarget has replaced Target.
 */
using UnityEngine;

public class EnemyGrabing : MonoBehaviour
{
    [SerializeField] private Transform LeftRigTarget;
    [SerializeField] private Transform RightRigTarget;
    [SerializeField] private float XOffset = 2f;

    [SerializeField] private float GrabCooldown = 3f;
    [SerializeField] private float GrabDistance = 5.5f;

    private Animator anim;
    private EnemyManager EnemyManager;
    private EnemySounds EnemySounds;
    private EnemyHand[] EnemyHands;

    [System.NonSerialized] public bool isWorking = false;

    [SerializeField] private Transform Target;
    private float grabTimer;
    [SerializeField] private bool grab;
    private bool grabing;
    private bool isHold;
    private bool isRightHolding;
    private int holdingHandID;
    private bool sending;
    private PalManager grabbedPal;

    public bool isSending { get { return sending; } }
    public bool Grab { get { return grab; } } 
    public bool Holding { get { return isHold; } }

    void Start()
    {
        anim = GetComponent<Animator>();
        EnemyManager = GetComponent<EnemyManager>();
        EnemySounds = GetComponent<EnemySounds>();
        EnemyHands = GetComponentsInChildren<EnemyHand>();
    }

    void Update()
    {
        if(isWorking && !isHold && !EnemyManager.isStun)
        {
            GrabWithTimer();
        }
    }

    /// <summary>
    /// Runs after the frame's Update calls; the hold branch returns early while sending, so the
    /// carry pose is skipped and both hands reach for the send point.
    /// </summary>
    private void LateUpdate()
    {
        if(isWorking && !EnemyManager.isStun && grabing)
        {
            LeftRigTarget.position = Target.position - (transform.right * XOffset);
            RightRigTarget.position = Target.position + (transform.right * XOffset);
        }

        if (isHold)
        {
            
            if (sending)
            {
                LeftRigTarget.position = Target.position;
                RightRigTarget.position = Target.position;
                return;
            }
            
            if (isRightHolding)
            {
                // In local space the holding hand goes 3 forward and 2.15 up and the other hand 3
                // forward at base height, each pushed outward by XOffset toward its own side.
                RightRigTarget.position = transform.TransformPoint(Vector3.forward * 3 + Vector3.up * 2.15f) + transform.right * XOffset;
                LeftRigTarget.position = transform.TransformPoint(Vector3.forward * 3) - transform.right * XOffset;
                
            }
            else
            {
                LeftRigTarget.position = transform.TransformPoint(Vector3.forward * 3 + Vector3.up * 2.15f) + transform.right * XOffset;
                RightRigTarget.position = transform.TransformPoint(Vector3.forward * 3) - transform.right * XOffset;
                
            }
        }
    }

    public void SetTarget(Transform target)
    {
        Target = target;
    }

    private void GrabWithTimer()
    {
        if(EnemyManager.State == EnemyManager.EnemyStates.GrabTarget)
        {
            // The cooldown only counts down in GrabTarget, so time spent in other states does not
            // shorten it.
            grabTimer -= Time.deltaTime;

            if (grabTimer <= 0f && Vector3.Distance(transform.position, Target.position) <= GrabDistance)
            {
                grabTimer = GrabCooldown;
                EnemySounds.PlayHigh();
                anim.SetTrigger("Grab");
            }
        }
    }

    public void Grabed()
    {
        grabbedPal = Target.GetComponent<PalManager>();
        grabbedPal.BeGrabed();
        Rigidbody PalRB = grabbedPal.Bone;

        // Compares only the first two hands; on equal distances index 1 is chosen.
        float distance1 = Vector3.Distance(EnemyHands[0].transform.position, PalRB.transform.position);
        float distance2 = Vector3.Distance(EnemyHands[1].transform.position, PalRB.transform.position);

        if (distance1 < distance2)
        {
            holdingHandID = 0;
        }
        else
        {
            holdingHandID = 1;
        }
        
        EnemyHands[holdingHandID].Attach(PalRB);
        isRightHolding = EnemyHands[holdingHandID].isRightHand;
        isHold = true;
        EnemyManager.ChangeState(EnemyManager.EnemyStates.HoldTarget);
    }

    /// <summary>
    /// Clears sending but leaves Target on the send point until SetTarget is called again.
    /// </summary>
    public void Drop()
    {
        if (isHold)
        {
            grabbedPal.BeDroped();
            EnemyHands[holdingHandID].Detach();
            isHold = false;
            sending = false;
        }
    }

    public void SendTarget(Transform SendPoint)
    {
        sending = true;
        Target = SendPoint;
    }

    private void Grabing(int active)
    {
        grabing = active != 0;
    }
    /// <summary>
    /// Nonzero opens the grab window read through Grab; EnemyHand only calls Grabed while it is
    /// open and that hand holds nothing.
    /// </summary>
    private void GrabEvent(int active)
    {
        grab = active != 0;
    }
}
