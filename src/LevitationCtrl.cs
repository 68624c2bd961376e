/*
 * Lets the player pick up tagged physics objects in front of the camera, hold them, spin and push
 * them with scroll and yaw input, and throw or align them. Update reads the input actions every
 * frame and sends them to picking, selecting, locking, throwing, scrolling and camera-focus
 * routines. FixedUpdate applies alignment torque while Release or Change is held and ThrowForce is
 * zero. All routines share the Pickeds list of held objects and the single Selected candidate.
 * Start caches the camera, player, camera pivot, ring image and horn sound, and later calls depend
 * on those references.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class LevitationCtrl : MonoBehaviour
{
    [SerializeField] private GameObject Horn;
    private CameraPivotCtrl cameraPivot;
    [SerializeField] private Transform TargetToThrow;

    [SerializeField] private bool DrawGizmo = true;
    /// <summary>
    /// Objects currently held, in pick order; ThrowPicked only ever acts on index 0, the oldest
    /// held object.
    /// </summary>
    private List<PickableObject> Pickeds = new List<PickableObject>();
    /// <summary>
    /// When false, Update ignores all input, but FixedUpdate can still align held objects.
    /// </summary>
    public bool working = true;
    public bool hasSomePicked => Pickeds.Count > 0;
    /// <summary>
    /// Radius, distance and offset define three probe spheres along the camera's forward axis,
    /// centred at offset+distance, offset+distance/1.5 and offset+distance/3. With the defaults 5,
    /// 12 and 0 the centres sit 12, 8 and 4 units out, and a picked object is held at 12 + 5*2 + 0
    /// = 22.
    /// </summary>
    [SerializeField] private float SelectRadius = 5f;
    [SerializeField] private float SelectDistance = 12f;
    [SerializeField] float SelectOffset = 0f;
    /// <summary>
    /// Both sensitivities stay zero until a Scroll or Yaw action is performed by a keyboard, mouse
    /// or gamepad. After that they keep the values of the last such device.
    /// </summary>
    private float YawSensitivity;
    private float ScrollSensitivity;
    /// <summary>
    /// Zero changes Release/Change from throwing into aligning held objects in FixedUpdate.
    /// </summary>
    [SerializeField] public float ThrowForce = 80f;

    private Transform Player;
    private Transform cam;
    private Image RingIMG;
    private AudioSource HornSound;
    /// <summary>
    /// Either an unpicked object highlighted by SelectObject or a locked held object highlighted by
    /// AltSelectObject.
    /// </summary>
    private PickableObject Selected;

    private bool AltSelection = false;

    /// <summary>
    /// Set through LockLevitation; while true, Update still releases everything when no button is
    /// held but skips all other handling.
    /// </summary>
    private bool isLock = false;

    private MyControls Inputs;
    private void Awake()
    {
        // Created in Awake so that OnEnable, which runs after it, has actions to enable and
        // subscribe to.
        Inputs = new MyControls();
    }
    private void OnEnable()
    {
        Inputs.Enable();
        // These callbacks only detect the device type; the actual values are read each frame in
        // ScrollObject and YawObject.
        Inputs.PlayerControl.Scroll.performed += OnActionPerfomed;
        Inputs.PlayerControl.Yaw.performed += OnActionPerfomed;
    }
    private void OnDisable()
    {
        Inputs.PlayerControl.Scroll.performed -= OnActionPerfomed;
        Inputs.PlayerControl.Yaw.performed -= OnActionPerfomed;
        Inputs.Disable();
    }
    private void OnActionPerfomed(InputAction.CallbackContext context)
    {
        // Keyboard and mouse use yaw 8 and scroll 25, gamepads use 10 for both; any other device
        // leaves the previous values.
        if (context.control.device is Keyboard || context.control.device is Mouse)
        {
            YawSensitivity = 8f;
            ScrollSensitivity = 25f;
        }
        else if (context.control.device is Gamepad)
        {
            YawSensitivity = 10f;
            ScrollSensitivity = 10f;
        }
    }
    /// <summary>
    /// Affects the probe spheres and the hold distance for later picks only; objects already held
    /// keep their distance.
    /// </summary>
    public void SetNewDistance(float distance)
    {
        SelectDistance = distance;
    }
    void Start()
    {
        cam = Camera.main.transform;
        Player = FindAnyObjectByType<PlayerControl>().transform;
        cameraPivot = FindAnyObjectByType<CameraPivotCtrl>();
        // Needs a Canvas with a child named "Ring" carrying an Image; the ring stays hidden until
        // select mode turns it on.
        RingIMG = FindAnyObjectByType<Canvas>().transform.Find("Ring").GetComponent<Image>();
        RingIMG.enabled = false;
        HornSound = Horn.GetComponent<AudioSource>();
    }

    void Update()
    {
        if (Time.timeScale != 0 && working) 
        {
            // Holding needs Pick or Select to be pressed continuously; letting go of both drops
            // everything. This check sits before the isLock test, so it also runs while levitation
            // is locked.
            if (!Inputs.PlayerControl.Pick.IsPressed() && !Inputs.PlayerControl.Select.IsPressed())
            {
                ReleaseAllObjects();
            }
            if (!isLock)
            {
                if (Pickeds.Count > 0)
                {
                    Horn.SetActive(true);
                }
                else
                {
                    Horn.SetActive(false);
                }

                // With Select held, the highlighted candidate is picked; otherwise the best object
                // inside the probe spheres is picked.
                if (Inputs.PlayerControl.Pick.WasPressedThisFrame())
                {
                    if (AltSelection)
                    {
                        AltPickNearObject();
                    }
                    else if (Inputs.PlayerControl.Select.IsPressed())
                    {
                        PickSelectedObject();
                    }
                    else
                    {
                        PickNearObject();
                    }
                }
                // Locking on the press frame makes ScrollObject and YawObject skip held objects
                // while selecting; the release check further down unlocks them.
                if (Inputs.PlayerControl.Select.WasPressedThisFrame())
                {
                    LockAllObjects();
                }
                // Holding Select refreshes the highlighted candidate every frame. Otherwise the
                // normal camera mask is restored and the alternate highlights on held objects are
                // cleared.
                if (Inputs.PlayerControl.Select.IsPressed())
                {
                    if (AltSelection)
                    {
                        AltSelectObject();
                    }
                    else
                    {
                        SelectObject();
                    }
                }
                else
                {
                    SetCameraMask();
                    ResetPickedSelection();
                }
                // Throws only on the frame the button goes down; with ThrowForce zero the same
                // buttons align objects in FixedUpdate instead.
                if (Inputs.PlayerControl.Release.WasPressedThisFrame() || Inputs.PlayerControl.Change.WasPressedThisFrame())
                {
                    if (ThrowForce != 0)
                    {
                        ThrowPicked();
                    }
                }
                if (Inputs.PlayerControl.Select.WasReleasedThisFrame())
                {
                    LockAllObjects(false);
                }
                // Runs after picking and throwing, so objects picked this frame are already
                // scrolled, spun and counted in the camera focus.
                ScrollObject();
                YawObject();
                CameraFocus();
            }
        }
    }
    private void FixedUpdate()
    {
        if (Time.timeScale != 0)
        {
            // Torque is computed from fixedDeltaTime, so it is applied per physics step; this path
            // does not check working or isLock.
            if (Inputs.PlayerControl.Release.IsPressed() || Inputs.PlayerControl.Change.IsPressed())
            {
                if (ThrowForce == 0)
                {
                    AllignAllPickeds();
                }
            }
        }
    }
    /// <summary>
    /// Moves the camera pivot toward the average position of the held objects. The offset from the
    /// player is clamped to 7 and then only 30% of it is used. For example, with the player at the
    /// origin and an average of (10,0,0), the clamped target is (7,0,0) and the focus point is
    /// (2.1,0,0). With nothing held, Vector3.zero is passed.
    /// </summary>
    private void CameraFocus()
    {
        if (Pickeds.Count > 0)
        {
            Vector3 pickedsSum = Vector3.zero;
            foreach (PickableObject P in Pickeds)
            {
                pickedsSum += P.transform.position;
            }
            pickedsSum /= Pickeds.Count;
            Vector3 distance = pickedsSum - Player.transform.position;

            float maxDistanceAllowed = 7f;
            
            Vector3 clampedTarget = Player.transform.position + Vector3.ClampMagnitude(distance, maxDistanceAllowed);
            Vector3 focusPoint = Vector3.Lerp(Player.transform.position, clampedTarget, 0.3f);

            cameraPivot.SetTargetPoint(focusPoint);
        }
        else
        {
            cameraPivot.SetTargetPoint(Vector3.zero);
        }
    }

    public void LockLevitation(bool locking = true)
    {
        isLock = locking;
    }
    /// <summary>
    /// Also clears AltSelection each time, on both lock and unlock.
    /// </summary>
    void LockAllObjects(bool locking = true)
    {
        AltSelection = false;
        foreach(PickableObject obj in Pickeds)
        {
            obj.LockObject(locking);
        }
    }
    /// <summary>
    /// LookRotation(forward, up) is the identity rotation, so every held body is driven toward
    /// world-aligned orientation on each physics step while the button is held.
    /// </summary>
    void AllignAllPickeds()
    {
        foreach (PickableObject p in Pickeds)
        {
            Rigidbody rb = p.GetComponent<Rigidbody>();
            Quaternion targetRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
            AddTorqueToReachTarget(rb, targetRotation);
        }
    }
    IEnumerator AllignPickeds()
    {
        float elapsedTime = 0f;
        if(Pickeds.Count > 0)
        {
            while (elapsedTime < 1f)
            {
                foreach (PickableObject p in Pickeds)
                {
                    Rigidbody rb = p.GetComponent<Rigidbody>();

                    Quaternion targetRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);

                    AddTorqueToReachTarget(rb, targetRotation);
                }
                elapsedTime += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Finds the rotation still needed and converts it to angle and axis. Angles above 180 are
    /// wrapped to negative so the body turns the short way. It then asks for the angular velocity
    /// that would close the gap in one physics step, minus the current spin, doubled. For example,
    /// a 90° gap with a 0.02 step gives 1.571/0.02 ≈ 78.5 rad/s; from rest that is a velocity
    /// change of about 157 rad/s.
    /// </summary>
    void AddTorqueToReachTarget(Rigidbody rb, Quaternion targetRotation)
    {
        Quaternion rotationDifference = targetRotation * Quaternion.Inverse(rb.rotation);

        rotationDifference.ToAngleAxis(out float angle, out Vector3 axis);

        if (angle > 180f)
        {
            angle -= 360f;
        }

        // At roughly zero angle the spin is stopped outright, which avoids turning along an
        // unreliable axis.
        if (Mathf.Approximately(angle, 0f))
        {
            rb.angularVelocity = Vector3.zero;
            return;
        }

        float angleRadians = angle * Mathf.Deg2Rad;

        Vector3 torque = (axis.normalized * angleRadians / Time.fixedDeltaTime - rb.angularVelocity) * 2f;

        rb.AddTorque(torque, ForceMode.VelocityChange);
    }
    /// <summary>
    /// Throws only the first held object. A TargetToThrow within 50 units of this transform is
    /// aimed at directly. Otherwise the aim comes from a screen-centre ray of up to 100 units, and
    /// its hit is used only if it lies ahead of the object's own forward axis; failing that, the
    /// aim is a point 1000 units along the camera's forward axis.
    /// </summary>
    void ThrowPicked()
    {
        if (Pickeds.Count > 0)
        {
            Vector3 direction;

            if (TargetToThrow != null && Vector3.Distance(transform.position, TargetToThrow.position) <= 50f)
            {
                direction = TargetToThrow.position - Pickeds[0].transform.position;
                direction.Normalize();
            }
            else
            {
                Ray ray = cam.GetComponent<Camera>().ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));

                Vector3 targetRayDestination = cam.TransformPoint(Vector3.forward * 1000);
                if (Physics.Raycast(ray, out RaycastHit hit, 100f))
                {
                    if (Vector3.Dot(hit.point - Pickeds[0].transform.position, Pickeds[0].transform.forward) > 0)
                    {
                        targetRayDestination = hit.point;
                    }
                }
                direction = targetRayDestination - Pickeds[0].transform.position;
                direction.Normalize();
            }

            Pickeds[0].GetComponent<Rigidbody>().AddForce(direction * ThrowForce, ForceMode.Impulse);
            Pickeds[0].ReleaseMe();
        }
    }
    /// <summary>
    /// Unlocks the current candidate so that scroll and yaw move it again; does nothing when there
    /// is none.
    /// </summary>
    void AltPickNearObject()
    {
        if(Selected != null)
        {
            Selected.LockObject(false);
        }
    }
    /// <summary>
    /// Input is scaled by sensitivity and frame time: a delta of 1 with sensitivity 25 at 0.016 s
    /// gives an offset of 0.4. Locked objects are skipped.
    /// </summary>
    void ScrollObject()
    {
        float scrollDelta = Inputs.PlayerControl.Scroll.ReadValue<float>();
        if (scrollDelta == 0)
        {
            return;
        }
        foreach (PickableObject P in Pickeds)
        {
            if (!P.isLocked())
            {
                P.ScrollOffset(scrollDelta * ScrollSensitivity * Time.deltaTime);
            }
        }
    }
    void YawObject()
    {
        float delta = Inputs.PlayerControl.Yaw.ReadValue<float>();
        if (delta == 0)
        {
            return;
        }
        foreach (PickableObject P in Pickeds)
        {
            if (!P.isLocked())
            {
                P.YawObject(delta * YawSensitivity * Time.deltaTime);
            }
        }
    }
    /// <summary>
    /// Uses the same hold distance as PickNearObject. Clearing Selected stops the same object from
    /// being added twice on later presses.
    /// </summary>
    void PickSelectedObject()
    {
        if (Selected != null)
        {
            Selected.PickObject(transform, SelectDistance + SelectRadius * 2 + SelectOffset);
            Pickeds.Add(Selected);
            Selected = null;
        }
    }
    void PickNearObject()
    {
        // Three one-unit sphere casts are joined into one array, so a collider can appear more
        // than once; this is harmless because only the single best index is kept.
        RaycastHit[] hitdetecteds = Physics.SphereCastAll(transform.position + cam.forward * SelectOffset + cam.forward * SelectDistance, SelectRadius, cam.forward, 1f);
        hitdetecteds = hitdetecteds.Concat(Physics.SphereCastAll(transform.position + cam.forward *(SelectOffset) + cam.forward * SelectDistance / 1.5f, SelectRadius, cam.forward, 1f)).ToArray();
        hitdetecteds = hitdetecteds.Concat(Physics.SphereCastAll(transform.position + cam.forward *(SelectOffset) + cam.forward * SelectDistance / 3, SelectRadius, cam.forward, 1f)).ToArray();

        if (hitdetecteds.Length > 0)
        {
            int ID = -1;
            // Starts at SelectDistance, so a candidate wins only if its score is below that bound.
            float dist = SelectDistance;

            for (int i = 0; i < hitdetecteds.Length; i++)
            {
                // A collider tagged Pickable is expected to carry a PickableObject component.
                if(hitdetecteds[i].collider.tag == "Pickable")
                {
                    PickableObject P = hitdetecteds[i].collider.GetComponent<PickableObject>();
                    if (!P.isPicked())
                    {
                        float newdist = Vector3.Distance(P.transform.position, transform.position + cam.forward);

                        // Checks line of sight from one unit ahead of this transform to the object
                        // on the listed layers. Any hit on another transform blocks the object
                        // unless its throughWalls flag is set.
                        RaycastHit[] hitLines = Physics.RaycastAll(transform.position + cam.forward, P.transform.position - (transform.position + cam.forward), newdist, LayerMask.GetMask("Default", "TransparentFX", "Water", "UI"));
                        bool isblocked = false;

                        if (!P.throughWalls)
                        {
                            foreach (RaycastHit blockhit in hitLines)
                            {
                                if (blockhit.transform != P.transform)
                                {
                                    Debug.DrawLine(transform.position + cam.forward, blockhit.point, Color.red);
                                    isblocked = true;
                                    break;
                                }
                            }
                        }
                        if (!isblocked)
                        {
                            float currentdist = Vector3.Distance(P.transform.position, transform.position);
                            // Score is the distance from the point one unit ahead minus the
                            // distance from this transform, so it always lies between -1 and 1. An
                            // object straight ahead at 10 scores 9 - 10 = -1, and one directly
                            // behind scores 11 - 10 = +1. The lowest score marks the object most
                            // in line with the camera, and with SelectDistance above 1 every
                            // unblocked candidate can win.
                            float thisdist = Vector3.Distance(P.transform.position, transform.position + cam.forward) - currentdist;
                            if (thisdist < dist)
                            {
                                dist = thisdist;
                                ID = i;
                            }
                        }
                    }
                }
            }

            if (ID != -1)
            {
                PickableObject P = hitdetecteds[ID].collider.GetComponent<PickableObject>();

                P.PickObject(transform, SelectDistance + SelectRadius * 2 + SelectOffset);
                Pickeds.Add(P);
            }
        }
    }
    /// <summary>
    /// Tells each object it is released, then empties the list in one step.
    /// </summary>
    public void ReleaseAllObjects()
    {
        for(int i = 0; i < Pickeds.Count; i++)
        {
            Pickeds[i].ReleaseObject();
        }
        Pickeds.Clear();
    }
    void ReleaseSelectedObject()
    {
        Selected.ReleaseObject();
        Pickeds.Remove(Selected);
        Selected = null;
    }
    /// <summary>
    /// Releases the object and removes it from the held list.
    /// </summary>
    public void ReleaseSpecificObject(PickableObject specific)
    {
        specific.ReleaseObject();
        Pickeds.Remove(specific);
    }
    /// <summary>
    /// Removes the object from the list without calling ReleaseObject on it.
    /// </summary>
    public void ReleaseFarAwayObject(PickableObject P)
    {
        Pickeds.Remove(P);
    }
    /// <summary>
    /// Turns on the Select camera layer, drops the previous highlight and probes with overlap
    /// spheres instead of casts. Every tagged candidate is unhighlighted first, so only the winner
    /// ends up highlighted. Scoring matches PickNearObject.
    /// </summary>
    void SelectObject()
    {
        SetCameraMask("Select");
        if(Selected != null)
        {
            Selected.SelectObject(false);
            Selected = null;
        }

        Collider[] hitdetecteds = Physics.OverlapSphere(transform.position + cam.forward * SelectOffset + cam.forward * SelectDistance, SelectRadius);
        hitdetecteds = hitdetecteds.Concat(Physics.OverlapSphere(transform.position + cam.forward *(SelectOffset) + cam.forward * SelectDistance / 1.5f, SelectRadius)).ToArray();
        hitdetecteds = hitdetecteds.Concat(Physics.OverlapSphere(transform.position + cam.forward * (SelectOffset) + cam.forward * SelectDistance / 3, SelectRadius)).ToArray();

        if (hitdetecteds.Length > 0)
        {
            int ID = -1;
            float dist = SelectDistance;

            for (int i = 0; i < hitdetecteds.Length; i++)
            {
                if(hitdetecteds[i].tag == "Pickable")
                {
                    PickableObject P = hitdetecteds[i].GetComponent<PickableObject>();

                    P.SelectObject(false);

                    if (!P.isPicked())
                    {
                        float newdist = Vector3.Distance(P.transform.position, transform.position + cam.forward);

                        RaycastHit[] hitLines = Physics.RaycastAll(transform.position + cam.forward, P.transform.position - (transform.position + cam.forward), newdist, LayerMask.GetMask("Default", "TransparentFX", "Water", "UI"));

                        // Unlike PickNearObject, a candidate is considered only when the
                        // line-of-sight ray hits something; an empty result rules it out.
                        if(hitLines.Length > 0)
                        {
                            bool isblocked = false;

                            if (!P.throughWalls)
                            {
                                foreach (RaycastHit blockhit in hitLines)
                                {
                                    if (blockhit.transform != P.transform)
                                    {
                                        Debug.DrawLine(transform.position + cam.forward, blockhit.point, Color.red);
                                        isblocked = true;
                                        break;
                                    }
                                }
                            }
                            if (!isblocked)
                            {
                                Debug.DrawLine(transform.position + cam.forward, P.transform.position, Color.blue);
                                float currentdist = Vector3.Distance(P.transform.position, transform.position);
                                float thisdist = Vector3.Distance(P.transform.position, transform.position + cam.forward) - currentdist;
                                if (thisdist < dist)
                                {
                                    dist = thisdist;
                                    ID = i;
                                }
                            }
                        }
                    }
                }
            }

            if (ID != -1)
            {
                PickableObject P = hitdetecteds[ID].GetComponent<PickableObject>();

                P.SelectObject(true);
                Selected = P;
            }
        }
    }
    void ResetPickedSelection()
    {
        foreach(PickableObject P in Pickeds)
        {
            P.AltSelection(false);
        }
    }
    /// <summary>
    /// Only locked held objects take part, scored like unpicked ones. The winner gets the alternate
    /// highlight and becomes Selected; all others are cleared first.
    /// </summary>
    void AltSelectObject()
    {
        if(Selected != null)
        {
            Selected.SelectObject(false);
            Selected = null;
        }

        float dist = SelectDistance;
        int ID = -1;
        for(int i = 0; i < Pickeds.Count; i++)
        {

            PickableObject P = Pickeds[i];
            
            P.AltSelection(false);

            if (P.isLocked())
            {
                float currentdist = Vector3.Distance(P.transform.position, transform.position);
                float thisdist = Vector3.Distance(P.transform.position, transform.position + cam.forward) - currentdist;
                if (thisdist < dist)
                {
                    dist = thisdist;
                    ID = i;
                }
            }
        }
        if(ID != -1)
        {
            PickableObject NewSelected = Pickeds[ID];
            NewSelected.AltSelection(true);
            Selected = NewSelected;
        }
    }

    /// <summary>
    /// "Select" adds the Select layer to the culling and volume masks, shows the ring and enables
    /// the NoPostCamera child. Any name other than "Default" or "Select" leaves the mask at 0.
    /// </summary>
    void SetCameraMask(string layer = "Default")
    {
        int bitMask = 0;
        switch (layer)
        {
            case "Default":
                bitMask = LayerMask.GetMask("Default", "TransparentFX", "Ignore Raycast", "Water", "UI");
                RingIMG.enabled = false;
                break;
            case "Select":
                bitMask = LayerMask.GetMask("Default", "TransparentFX", "Ignore Raycast", "Water", "UI", "Select");
                RingIMG.enabled = true;
                break;
        }
        Camera.main.cullingMask = bitMask;
        Camera.main.GetComponent<UniversalAdditionalCameraData>().volumeLayerMask = bitMask;

        // The camera must have a child named "NoPostCamera" with a Camera component. It is looked
        // up on every call, and Update calls this method every frame in either branch.
        Camera noPostCamera = cam.Find("NoPostCamera").GetComponent<Camera>();

        if(layer == "Select")
            noPostCamera.enabled = true;
        else
            noPostCamera.enabled = false;
    }

    /// <summary>
    /// Draws the spheres at SelectDistance + 1, one unit past the actual probe centres.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (DrawGizmo)
        {
            Transform thiscam = Camera.main.transform;

            Gizmos.color = Color.green;

            Gizmos.DrawWireSphere(transform.position + thiscam.forward * SelectOffset + thiscam.forward * (SelectDistance + 1f), SelectRadius);
            Gizmos.DrawWireSphere(transform.position + thiscam.forward * SelectOffset + thiscam.forward * (SelectDistance + 1f) / 1.5f, SelectRadius);
            Gizmos.DrawWireSphere(transform.position + thiscam.forward * SelectOffset + thiscam.forward * (SelectDistance + 1f) / 3, SelectRadius);
            Gizmos.DrawLine(transform.position, transform.position + thiscam.forward * (SelectDistance + 1f));
        }
    }
}
