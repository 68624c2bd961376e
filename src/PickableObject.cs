using System;
using UnityEngine;

public class PickableObject : MonoBehaviour
{
    // Input
    private Transform cam; // Camera that follows the character

    // Line Renderer
    private LineRenderer Line;

    // Visual selection
    private Material LineMaterial; // material of Line

    // Values
    private float liftPower = 2.3f; // constant that defines how much will it be lifted according to camera forward
    private float Force = 50f; // Intensity to transport the Item on x,y,z axis
    private float MaxDistance = 80f; // Max distance to the player then the picked object follows him
    private float MaxForceDistance = 15f; // Max distance to the picked object on the way it will try to go

    //Rigidbody
    private Rigidbody rb;

    //Selection CGs
    private GameObject SelectionGO;
    private GameObject SelectedGO;
    private GameObject PickedGO;
    private GameObject AdoptedGO;
    private GameObject RippleGO;

    private LevitationCtrl LevitationCtrl;

    //Picked Object vars
    private Transform Player;
    private Vector3 Offset;
    private float AdditionalDistance = 0f;
    private Vector3 LockPoint;
    [SerializeField] private Mesh Mesh;
    [SerializeField] private bool canBeTakenThroughWalls;
    private bool isLock = false;
    private float initDrag;

    public System.Action OnObjectPicked;
    public System.Action OnObjectReleased;

    public bool throughWalls => canBeTakenThroughWalls;


    private void Start()
    {
        //setup the line
        SetUpLine();

        //get the cam
        cam = Camera.main.transform;

        // get rigidbody
        rb = GetComponent<Rigidbody>();

        // instanciate the go as children
        CreateAllSelectionGOs();
        gameObject.tag = "Pickable";
        // This is read before any pick changes it, so release restores the original angular
        // damping. Linear damping is set to 2 instead.
        initDrag = rb.angularDamping;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        LevitationCtrl = FindAnyObjectByType<LevitationCtrl>();
    }
    private void FixedUpdate()
    {
        if (Player != null)
        {
            if (Vector3.Distance(Player.position, transform.position) > MaxDistance)
            {
                // The controller is told first. ReleaseObject is then called without the flag, so
                // the controller is not notified twice.
                LevitationCtrl.ReleaseFarAwayObject(this);
                ReleaseObject();
            }
            else
            {
                if (isLock)
                {
                    FollowLockedPoint();
                }
                else
                {
                    FollowThePlayer();
                }
                SetRipple();
            }
        }
    }

    private void SetRipple()
    {
        RaycastHit hit;
        LayerMask mask = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        if (Physics.Raycast(transform.position, Vector3.down, out hit, Mathf.Infinity, mask))
        {
            // This lifts the ripple 0.1 above the hit. Without a hit on the listed layers, the
            // ripple keeps its last position.
            RippleGO.transform.position = hit.point + Vector3.up * 0.1f;
        }
    }


    private void CreateAllSelectionGOs()
    {
        SelectionGO = Resources.Load("Selection") as GameObject;
        SelectionGO = Instantiate(SelectionGO, transform);
        // Strips "(Clone)" so child names equal the prefab names.
        SelectionGO.name = SelectionGO.name.Replace("(Clone)", "");
        SelectionGO.GetComponent<MeshFilter>().mesh = Mesh == null ? this.GetComponent<MeshFilter>().mesh : Mesh;
        SelectionGO.SetActive(true);

        SelectedGO = Resources.Load("Selected") as GameObject;
        SelectedGO = Instantiate(SelectedGO, transform);
        SelectedGO.name = SelectedGO.name.Replace("(Clone)", "");
        SelectedGO.GetComponent<MeshFilter>().mesh = Mesh == null ? this.GetComponent<MeshFilter>().mesh : Mesh;
        SelectedGO.SetActive(false);

        PickedGO = Resources.Load("Picked") as GameObject;
        PickedGO = Instantiate(PickedGO, transform);
        PickedGO.name = PickedGO.name.Replace("(Clone)", "");
        PickedGO.GetComponent<MeshFilter>().mesh = Mesh == null ? this.GetComponent<MeshFilter>().mesh : Mesh;

        PickedGO.SetActive(false);

        AdoptedGO = Resources.Load("Adopted") as GameObject;
        AdoptedGO = Instantiate(AdoptedGO, transform);
        AdoptedGO.name = AdoptedGO.name.Replace("(Clone)", "");
        AdoptedGO.GetComponent<MeshFilter>().mesh = Mesh == null ? this.GetComponent<MeshFilter>().mesh : Mesh;
        AdoptedGO.transform.GetChild(0).GetComponent<MeshFilter>().mesh = Mesh == null ? this.GetComponent<MeshFilter>().mesh : Mesh;
        AdoptedGO.SetActive(false);
        
        RippleGO = Resources.Load("Ripple") as GameObject;
        RippleGO = Instantiate(RippleGO, transform);
        RippleGO.name = RippleGO.name.Replace("(Clone)", "");
        RippleGO.SetActive(false);
    }

    private void SetUpLine()
    {
        LineMaterial = new Material(Shader.Find("Sprites/Default"));
        Line = gameObject.AddComponent<LineRenderer>();
        Line.material = LineMaterial;
        Line.positionCount = 2;
        Line.startWidth = 0.4f;
        Line.endWidth = 0;
    }

    private Vector3 CalculateGoalPosition()
    {
        // update offset
        Vector3 localOffset = Offset;

        // rotate offset
        // send camera to player
        Vector3 originalCamPos = cam.position;
        // The shared camera is moved to the player and put back below. Its forward and right do
        // not depend on position, so only the base point changes. Any early return must restore it
        // first.
        cam.position = Player.position;

        // find camera orientatio ON XZ plane
        Vector3 goalCamForward = Vector3.Scale(cam.forward, new Vector3(1, 0, 1)).normalized;
        Vector3 goalCamRight = Vector3.Scale(cam.right, new Vector3(1, 0, 1)).normalized;

        // this makes the picked object to dance a little
        Vector3 goalPos = cam.position + goalCamForward * localOffset.z + goalCamRight * localOffset.x;

        // lift/down the object 
        float lookingAt = cam.forward.y;
        // Looking up is amplified and looking down is not. With offset.z 4, forward.y 0.5 raises
        // the goal by 0.5*2.3*4 = 4.6, while -0.5 lowers it by 2.
        float lift = lookingAt > 0 ? lookingAt * liftPower : lookingAt;
        float distToDown = cam.position.y + localOffset.y + lift * localOffset.z;

        //final goal 
        Vector3 goal = new Vector3(goalPos.x, distToDown, goalPos.z);
        
        // send rotated camera back
        cam.position = originalCamPos;

        // make thrusters dance - finall movement is a combination of  goal + additional push/pull 
        Vector3 pushPull = cam.transform.position;
        // The push/pull is horizontal only. A positive AdditionalDistance moves the goal away from
        // the camera, and a negative one moves it closer.
        pushPull.y = transform.position.y;
        pushPull -= transform.position;
        pushPull = pushPull.normalized * AdditionalDistance;
        goal -= pushPull;

        // cap distance so block wont go behind player
        Vector3 dirFromThis = goal - transform.position;
        // The goal stays within 15 units of the object, so the spring force below never exceeds
        // 15*50 = 750.
        if (dirFromThis.magnitude >= MaxForceDistance)
        {
            goal = transform.position + dirFromThis.normalized * MaxForceDistance;
        }

        return goal;
    }

    private Vector3 CalculateOffset(Vector3 point)
    {
        Vector3 originalCamPos = cam.position;
        cam.position = Player.position;

        // find vector differece
        Vector3 dif = point - cam.position;
        // A point at the player's position yields a zero offset. The camera is restored before
        // returning.
        if(dif.magnitude < 0.001f) 
        { 
            cam.position = originalCamPos;
            return Vector3.zero; 
        }

        // find camera orientatio ON XZ plane
        Vector3 goalCamForward = Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
        Vector3 goalCamRight = Vector3.ProjectOnPlane(cam.right, Vector3.up).normalized;

        // Safety check for straight up/down camera
        if (goalCamForward.sqrMagnitude < 0.001f)
        {
            // With the camera looking straight up or down, forward projects to nearly zero, so its
            // up vector supplies the horizontal forward.
            goalCamForward = Vector3.ProjectOnPlane(cam.up, Vector3.up).normalized;
        }

        float x = Vector3.Dot(dif, goalCamRight);
        float z = Vector3.Dot(dif, goalCamForward);

        // Calculate the total height difference from Offset Pickup to the Point  in destination
        // Solve for y (The true geometric difference)
        float totalHeightDiff = point.y - cam.position.y;
        // This must match the lift in CalculateGoalPosition. Subtracting lookingAt*z here cancels
        // the lift added there, so an unchanged camera returns the object's own position as the
        // goal.
        float lookingAt = cam.forward.y > 0 ? cam.forward.y * liftPower : cam.forward.y;

        // K = lookingAt * Z 
        // y_geometric = TotalDiff - K
        // here we are cancelling the benfits of lift. 
        // we will add it again in placement in position - CalculateGoalPosition()
        float heightOfPickUp = totalHeightDiff - (lookingAt * z);

        cam.position = originalCamPos;

        return new Vector3(x, heightOfPickUp, z);
    } // the return is the offset.

    private void FollowThePlayer()
    {
        Vector3 goalPos = CalculateGoalPosition(); 
        float distToPlayer = Vector3.Distance(transform.position, Player.position);

        DrawLine(goalPos);

        // follow the goal
        Vector3 dirToGoal = goalPos - rb.position;
        // The force grows with displacement like a spring. The linearDamping of 6 set in
        // PickObject keeps it from oscillating freely.
        rb.AddForce(dirToGoal * Force); // Here we add the force to get to the goal - Linear and distance independed
    }

    private void FollowLockedPoint()
    {
        DrawLine(LockPoint);
        // follow the goal
        Vector3 dirToGoal = LockPoint - rb.position;
        rb.AddForce(dirToGoal * Force);
    }

    private void DrawLine(Vector3 goalPos)
    {
        Line.enabled = true;

        // Draw the line
        Line.SetPosition(0, rb.position);
        Line.SetPosition(1, goalPos);

        // Proceed to change its color
        Vector3 dir = goalPos - rb.position;
        // Under 0.1 units the line ends exactly at the goal and keeps its previous colour.
        if (dir.magnitude > 0.1f)
        {
            float green = 2 - dir.magnitude / 2f;
            float red = 1;

            if (dir.magnitude > 4)
            {
                red = 4 - dir.magnitude / 4f;

                // The drawn line is at most 4 units long.
                dir = dir.normalized * 4;
            }

            // The value named red fills the green channel and green fills blue. At 2 units the
            // colour is white and at 4 it is yellow. Above 4 the green channel is 4 - d/4,
            // reaching 0 at 16 units.
            Color color = new Color(1, red, green);
            Line.startColor = color;
            Line.endColor = color;

            Vector3 dirPos = rb.position + dir;
            Line.SetPosition(1, dirPos);
        }
    }

    public void PickObject(Transform player, float maxDistance)
    {
        Player = player;
        MaxDistance = maxDistance;
        Offset = CalculateOffset(transform.position);
        AdoptedGO.SetActive(true);
        PickedGO.SetActive(true);
        RippleGO.SetActive(true);
        rb.angularDamping = 10;
        rb.linearDamping = 6;

        OnObjectPicked?.Invoke();
    }

    public void ScrollOffset(float scroll)
    {
        // The check runs before adding, so one step can pass MaxDistance. Decreasing is never
        // blocked.
        if (AdditionalDistance < MaxDistance)
        {
            AdditionalDistance += scroll;
        }
    }

    public void YawObject(float angle)
    {
        // Acceleration mode makes the spin ignore mass.
        rb.AddTorque(Vector3.up * angle * Force, ForceMode.Acceleration);
    }

    public void ReleaseObject(bool DeletFromPlayerPicked = false)
    {
        if (DeletFromPlayerPicked && Player != null)
        {
            LevitationCtrl.ReleaseFarAwayObject(this);
        }
        
        // post op
        LockObject(false);
        Player = null;
        AdditionalDistance = 0;
        AdoptedGO.SetActive(false);
        PickedGO.SetActive(false);
        RippleGO.SetActive(false);
        rb.angularDamping = initDrag;
        rb.linearDamping = 2;
        Line.enabled = false;

        OnObjectReleased?.Invoke();
    }

    public void ReleaseMe()
    {
        LevitationCtrl.ReleaseSpecificObject(this);
    }

    public bool isPicked()
    {
        if(Player != null) 
        {
            return true;
        }
        return false;
    }

    public bool isLocked()
    {
        return isLock;
    }

    public void SelectObject(bool select = true)
    {
        SelectedGO.SetActive(select);
        SelectionGO.SetActive(!select);
    }

    public void AltSelection(bool select = true)
    {
        SelectedGO.SetActive(select);
        PickedGO.SetActive(!select);
    }

    public void LockObject(bool locking = true)
    {
        if (locking)
        {
            isLock = true;
            // The lock point is the current goal, including push/pull and the 15-unit cap.
            LockPoint = CalculateGoalPosition();
        }
        else if (isLock)
        {
            isLock = false;
            // LockPoint is turned back into an offset so following resumes from the locked spot.
            // AdditionalDistance is reset because LockPoint already includes it.
            Offset = CalculateOffset(LockPoint);
            AdditionalDistance = 0;
        }
    }

   
    private void OnCollisionEnter(Collision collision)
    {
        // Collisions with the player count only while the object is held.
        if( Player != null && collision.gameObject.CompareTag("Player"))
        {
            collision.gameObject.GetComponentInChildren<Actor>().ShowShortSpeech("Ouch", 1f);
            ReleaseMe();
        }

    }
}
