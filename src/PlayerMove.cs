/*
 * Moves a four-legged rigidbody. Update reads move and run input, turns the body toward the input
 * direction relative to the main camera, and raycasts down from four corner points to record the
 * floor under each. FixedUpdate pushes the body forward and applies a damped spring force at each
 * corner to hold it at Height. That height rises while HoovesManager reports the corner's hoof
 * mid-step. The index order 0 to 3 (back right, back left, front left, front right) must match
 * across FloorHits, the offsets and HoovesManager.Hooves.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputAction;

public class PlayerMove : MonoBehaviour
{
    private Rigidbody rb;

    private MyControls Inputs;

    private HoovesManager HoovesManager;

    /// <summary>
    /// Stops turning and forward thrust; the hover springs keep running.
    /// </summary>
    public bool isLocked;

    private Vector3 direction;
    [SerializeField] private float TrotSpeed = 450f;
    [SerializeField] private float GallopSpeed = 700f;
    private float CurrentSpeed;
    private float YawSpeed = 4f;

    [SerializeField] private float UpForce = 5.5f;

    /// <summary>
    /// Keeps the last floor point when a raycast misses, so a corner over a gap uses its previous
    /// hit.
    /// </summary>
    private Vector3[] FloorHits = new Vector3[4];

    private Vector3 BackRightOffset = new Vector3(0.5f, 0f, -0.5f);
    private Vector3 BackLeftOffset = new Vector3(-0.5f, 0f, -0.5f);
    private Vector3 FrontLeftOffset = new Vector3(-0.5f, 0f, 0.5f);
    private Vector3 FrontRightOffset = new Vector3(0.5f, 0f, 0.5f);

    [SerializeField] private float SpringStrength = 50f;
    [SerializeField] private float Damping = 10f;
    [SerializeField] private float MaxForce = 30f;
    [SerializeField] private LayerMask mask;
    /// <summary>
    /// Zero means Start measures it once, from the body down to the first mask hit.
    /// </summary>
    [SerializeField] private float Height;

    #region Inputs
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

    #endregion

    private void Start()
    {
        HoovesManager = GetComponent<HoovesManager>();
        rb = GetComponent<Rigidbody>();

        if (Height == 0 && Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, Mathf.Infinity, mask))
        {
            Height = Vector3.Distance(transform.position, hit.point);
        }
    }

    private void Update()
    {
        DirectionSet();
        
        if (!isLocked)
            RotateYawAxis();

        if (Inputs.PlayerControl.Run.IsPressed())
        {
            CurrentSpeed = GallopSpeed;
        }
        else
        {
            CurrentSpeed = TrotSpeed;
        }
        
        DefineFloorHit(0, BackRightOffset);
        DefineFloorHit(1, BackLeftOffset);
        DefineFloorHit(2, FrontLeftOffset);
        DefineFloorHit(3, FrontRightOffset);
    }

    private void FixedUpdate()
    {
        if (!isLocked)
            rb.AddRelativeForce(Vector3.forward * direction.magnitude * CurrentSpeed);
        
        Hover(0, BackRightOffset);
        Hover(1, BackLeftOffset);
        Hover(2, FrontLeftOffset);
        Hover(3, FrontRightOffset);
    }

    private void DirectionSet()
    {
        Vector2 moveInput = Inputs.PlayerControl.Move.ReadValue<Vector2>();

        direction = new Vector3(moveInput.x, 0, moveInput.y);
    }

    private void RotateYawAxis()
    {
        if (direction.magnitude > 0.1f)
        {
            // Stick right (1,0) gives 90 degrees, which is then added to the camera's yaw.
            float angle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;

            Vector3 rotation = transform.rotation.eulerAngles;

            Vector3 cameraFlatDirection = Camera.main.transform.TransformDirection(Vector3.forward);
            float cameraFlatAngle = Mathf.Atan2(cameraFlatDirection.x, cameraFlatDirection.z) * Mathf.Rad2Deg;
            angle += cameraFlatAngle;

            rotation.y = angle;

            // At 100 fps the factor is 0.04, so the body closes about 4% of the remaining turn
            // each frame.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotation), Time.deltaTime * YawSpeed);
        }
    }

    private void Hover(int id, Vector3 offset)
    {
        Vector3 hoofPosition = transform.TransformPoint(offset);
        float currentDistance = Vector3.Distance(FloorHits[id], hoofPosition);

        float lerpHeight = 0;
        // A lerp below 1 means mid-step. At trot, sin(lerp·π) lifts the target by up to 1 at lerp
        // 0.5, returning to Height at both ends. An unlisted gait leaves the multiplier at 0.
        float lerp = HoovesManager.Hooves[id].lerp;
        if (lerp < 1)
        {
            float sin = Mathf.Sin(lerp * Mathf.PI);
            float multip = 0f;
            switch (HoovesManager.Gait)
            {
                case HorseGait.Walk:
                    multip = 0.05f;
                    break;
                case HorseGait.Trot:
                    multip = 1f;
                    break;
                case HorseGait.Gallop:
                    multip = 2f;
                    break;
            }
            lerpHeight = sin * multip;
        }
        float heightCheck = Height + lerpHeight;
        // With Height 1 this fires below 0.3. It gives support even when the hoof can't reach its
        // goal, at double strength.
        bool mustHelp = currentDistance < heightCheck * 0.3f;
        if (HoovesManager.Hooves[id].CanReachGoal || mustHelp)
        {
            float offsetDistance = heightCheck - currentDistance;

            if (offsetDistance > 0)
            {
                float forceValue = offsetDistance * SpringStrength;
                // Damping slows the spring while the corner is already rising. An offset of 0.2
                // gives 10, and rising at 0.5 subtracts 5, for a net of 5.
                float dampingStrength = Vector3.Dot(Vector3.up, rb.GetPointVelocity(hoofPosition)) * Damping;

                float velocity = forceValue - dampingStrength;
                if (mustHelp) velocity *= 2f;
                // The clamp at 0 means the spring only pushes up. Acceleration mode makes the push
                // independent of mass.
                velocity = Mathf.Clamp(velocity, 0, MaxForce);
                rb.AddForceAtPosition(Vector3.up * velocity, hoofPosition, ForceMode.Acceleration);
            }
        }
    }

    private void DefineFloorHit(int id, Vector3 vec)
    {
        // Casts along the body's own down axis, so the floor point follows any tilt.
        if (Physics.Raycast(transform.TransformPoint(vec), -transform.up, out RaycastHit hit, Mathf.Infinity, mask))
            FloorHits[id] = hit.point;
    }
}
