/*
 * Hovers a rigidbody by pushing up at four corner points, each push scaled by how that corner's
 * ground distance compares to a height measured at start. Update turns input into the shared
 * direction vector and turns the yaw toward it relative to the camera. FixedUpdate then applies a
 * camera-relative move force and the four corner forces.
 */
using UnityEngine;

public class HoverTest : MonoBehaviour
{
    [SerializeField] private float UpForce = 5.5f;
    [SerializeField] private float Height;

    private Vector3 BackRightOffset = new Vector3(0.5f, 0f, -1.25f);
    private Vector3 BackLeftOffset = new Vector3(-0.5f, 0f, -1.25f);
    private Vector3 FrontLeftOffset = new Vector3(-0.5f, 0f, 1.25f);
    private Vector3 FrontRightOffset = new Vector3(0.5f, 0f, 1.25f);

    private Rigidbody rig;

    private Vector3 direction;

    // Start is called before the first frame update
    void Start()
    {
        rig = GetComponent<Rigidbody>();

        //Start Height
        RaycastHit hit;
        // Casts from the pivot straight down; if nothing is hit, Height keeps its serialized
        // value.
        if (Physics.Raycast(transform.position, Vector3.down, out hit))
        {
            Height = Vector3.Distance(transform.position, hit.point);
        }
    }

    // Update is called once per frame
    void Update()
    {
        DirectionSet();
        RotateYawAxis();
    }
    private void FixedUpdate()
    {
        rig.AddForce(Camera.main.transform.TransformDirection(direction) * direction.magnitude * Time.deltaTime * 200, ForceMode.Force);
        Hover(0, BackRightOffset);
        Hover(1, BackLeftOffset);
        Hover(2, FrontLeftOffset);
        Hover(3, FrontRightOffset);

    }
    void Hover(int id, Vector3 vec)
    {
        Vector3 Point = transform.TransformPoint(vec);
        RaycastHit hit;

        if (Physics.Raycast(Point, -transform.up, out hit))
        {

            // With Height 2, a corner 1 above ground gets power 2, while one 2.5 above gets 1 -
            // 0.5 = 0.5; beyond Height + 1 power turns negative and pushes down.
            float power = Height / Vector3.Distance(hit.point, Point);
            if (Vector3.Distance(hit.point, Point) > Height)
            {
                power = 1 - (Vector3.Distance(hit.point, Point) - Height);
            }
            print(id.ToString() + ": " + power.ToString());
            rig.AddForceAtPosition((Vector3.up * UpForce) * power, Point, ForceMode.Force);
        }
    }

    void DirectionSet()
    {
        direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        // A diagonal input of (1, 1) has magnitude 1.41, so it is scaled back to 1.
        if (direction.magnitude >= 1f)
        {
            direction.Normalize();


        }
    }

    void RotateYawAxis()
    {

        // Below this dead zone the last heading is kept.
        if (direction.magnitude > 0.1f)
        {
            // Input angle from +z, such as 90 for (1, 0), plus camera yaw, makes the heading
            // camera-relative.
            float rot = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            Vector3 rotation = transform.rotation.eulerAngles;

            Vector3 camVec = Camera.main.transform.TransformDirection(Vector3.forward);
            float cam = Mathf.Atan2(camVec.x, camVec.z) * Mathf.Rad2Deg;

            rot += cam;

            rotation.y = rot;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(rotation), Time.deltaTime * 4);
        }
    }




}
