/*
 * Moves one IK hoof target. It keeps a ground-snapped goal point that leads the hoof in the move
 * direction. After StartStepping, it arcs the hoof from where it stood to that goal while lerp
 * runs from 0 to 1, then pins it to the ground each frame. HoovesManager reads lerp and
 * distanceToGoal and sets speed, slowdown, height and goalMaxDistance each frame. StartStepping
 * resets those four values to the defaults captured in Start. Player hooves aim along
 * camera-relative input, while other hooves aim along the root's forward axis.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class HoofControl : MonoBehaviour
{
    [SerializeField] private float GoalDistance;

    public enum HoofSide {Front, Back}
    private HoofSide Side;
    public HoofSide side => Side;
    
    private Transform GoalPoint;

    private HoovesManager HoovesManager;

    #region HoofMovement
    /// <summary>
    /// Step progress: exactly 1 means planted and is the only value that makes Update ground the
    /// hoof; Clamp01 in Stepping lands on 1 exactly.
    /// </summary>
    private float Lerp = 1;
    [SerializeField] private float SpeedModifier = 1;
    [SerializeField] private float HeightModifier = 1;
    /// <summary>
    /// Scales BackOffset, which pulls the target back toward the old position early in a step and
    /// fades to zero at lerp 1.
    /// </summary>
    [SerializeField] private float BackOffsetRatio = 1;

    [SerializeField] private TwoBoneIKConstraint TwoBoneIK;


    public float lerp => Lerp;

    private Vector3 OldPosition;

    private Vector3 BackOffset;

    private Vector3 StandingPosition;

    private bool isPlayer;
    #endregion
    [SerializeField] private LayerMask mask;

    private float Speed = 3f;
    private float Slowdown = 0.5f;
    private float Height = 0.375f;
    private float BendMaxAngle = -30f;
    private float GoalMaxDistance = 0.5f;


    public float distanceToGoal => Vector3.Distance(transform.position, GoalPoint.position);

    /// <summary>
    /// True when the hoof lies within 0.02 of the IK chain's tip.
    /// </summary>
    public bool CanReachGoal => Vector3.Distance(transform.position, TwoBoneIK.data.tip.position) <= 0.02f;
    private float DefaultSpeed;
    private float DefaultSlowdown;
    private float DefaultHeight;
    private float DefaultGoalMaxDistance;

    public float speed { set { Speed = value; } }
    /// <summary>
    /// Clamped to 0..1 so the slowed rate Speed*(1-slowdown) never falls below zero while Speed is
    /// positive.
    /// </summary>
    public float slowdown { set { Slowdown = Mathf.Clamp01(value); } }
    public float height { set { Height = value; } }
    public float goalMaxDistance { set { GoalMaxDistance = value; } }

    private MyControls Inputs;

    private void Awake()
    {
        Inputs = new MyControls();
    }

    private void OnEnable()
    {
        Inputs.Enable();
    }

    private void OnDisable()
    {
        Inputs.Disable();
    }

    private void Start()
    {
        DefaultSpeed = Speed;
        DefaultSlowdown = Slowdown;
        DefaultHeight = Height;
        DefaultGoalMaxDistance = GoalMaxDistance;

        // The pivot is parented to the root, not the hoof, so the goal travels with the body while
        // the hoof stays planted.
        GameObject pivot = new GameObject("GoalPivot (" + name + ")");
        pivot.transform.position = transform.position;
        pivot.transform.parent = transform.root;
        GoalPoint = new GameObject("GoalPoint ("+name+")").transform;
        GoalPoint.transform.parent = pivot.transform;
        GoalPoint.transform.localPosition = Vector3.zero;

        StandingPosition = transform.position + Vector3.up;

        // Side comes from the first character of the object name: 'F' is front, anything else is
        // back.
        if (name[0] == 'F') Side = HoofSide.Front;
        else Side = HoofSide.Back;

        isPlayer = transform.root.CompareTag("Player");
        HoovesManager = transform.root.GetComponent<HoovesManager>();
    }

    private void Update()
    {
        GoalDistance = Vector3.Distance(transform.position, GoalPoint.position);

        MakeGoalDirection();

        if (Lerp == 1)
        {
            SetOnGround();
        }
        else
        {
            Stepping();
        }
    }

    private void Stepping()
    {
        // The goal is re-read every frame, so a moving target is followed; the back offset shrinks
        // as (1 - Lerp).
        Vector3 newPos = Vector3.Lerp(OldPosition, GoalPoint.position + BackOffset * BackOffsetRatio * (1 - Lerp), Lerp);
        // Arc height is sin(Lerp*π)*Height*HeightModifier: with the defaults 0.375 and 1, the peak
        // is 0.375 at Lerp 0.5.
        newPos += Vector3.up * Mathf.Sin(Lerp * Mathf.PI) * Height * HeightModifier;
        transform.position = newPos;

        Vector3 newRotation = transform.localRotation.eulerAngles;
        // With BendMaxAngle -30, the hoof pitches up to +30 degrees on x at mid-step and back to 0
        // at both ends.
        newRotation.x = - Mathf.Sin(Lerp * Mathf.PI) * BendMaxAngle;
        transform.localRotation = Quaternion.Euler(newRotation);

        // i is 0.71 at Lerp 0, 1 at 0.1, 0 from 0.3 to 0.7, and rises to 0.71 at 1, so steps slow
        // at both ends. With Speed 3 and slowdown 0.5, the rate is 1.5 per second at Lerp 0.1 and
        // 3 in the middle.
        float i = Mathf.Clamp01(Mathf.Cos(2.5f * (Lerp - 0.1f) * Mathf.PI));
        Lerp = Mathf.Clamp01(Lerp + Time.deltaTime * (Speed * SpeedModifier - i*(Speed * SpeedModifier * Slowdown)));

        StandingPosition = transform.position + Vector3.up;
    }

    private void SetOnGround()
    {
        if (Physics.Raycast(StandingPosition, Vector3.down, out RaycastHit hit, Mathf.Infinity, mask))
        {
            transform.position = hit.point;
            transform.rotation = transform.root.rotation;
            transform.rotation = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
        }
        else
        {
            // On a miss, the next frame's ray starts 2 units above the hoof.
            StandingPosition = transform.position + Vector3.up * 2f;
            print("LOST CONTACT");
        }
    }

    /// <summary>
    /// Does nothing while a step is running. Values set before this call in the same frame are
    /// replaced by the defaults. offsetRatio sets the length of BackOffset, which stays until the
    /// next start.
    /// </summary>
    public void StartStepping(float offsetRatio = 0)
    {
        if (Lerp == 1)
        {
            OldPosition = transform.position;
            Lerp = 0;
            Speed = DefaultSpeed;
            Slowdown = DefaultSlowdown;
            Height = DefaultHeight;
            GoalMaxDistance = DefaultGoalMaxDistance;
            BackOffset = (OldPosition - GoalPoint.position).normalized * offsetRatio;
        }
    }

    private void MakeGoalDirection()
    {
        Vector2 moveInput = Inputs.PlayerControl.Move.ReadValue<Vector2>();

        Vector3 direction = new Vector3(moveInput.x, 0, moveInput.y);
        
        direction = Camera.main.transform.TransformDirection(direction);
        direction.y = 0;

        // Caps the direction length at 1; shorter input keeps the goal proportionally closer.
        if (direction.magnitude >= 1) direction.Normalize();

        if (!isPlayer)
        {
            direction = transform.root.forward;
            // A walking non-player has a zero direction, so the goal sits on the pivot and steps
            // come only from the body carrying the pivot away.
            if (HoovesManager.Gait == HorseGait.Walk) direction = Vector3.zero;
        }

        float goalMul = 1;
        // Front hooves reach twice as far while a nonzero back offset is set, which Gallop does by
        // passing 1.
        if (BackOffset != Vector3.zero && Side == HoofSide.Front) goalMul = 2;

        // GoalPoint has identity local rotation, so its own inverse yields the vector in the
        // pivot's frame; by default it lands 0.5 ahead.
        GoalPoint.localPosition = GoalPoint.InverseTransformDirection(direction * GoalMaxDistance * goalMul);

        // The goal is dropped onto ground from 2 units above; on a miss it keeps the unsnapped
        // position.
        if (Physics.Raycast(GoalPoint.position + Vector3.up * 2, Vector3.down, out RaycastHit hit, Mathf.Infinity, mask))
        {
            GoalPoint.position = hit.point;
        }
        else
        {
            print("Goal LOST CONTACT");
        }
    }
}
