/*
 * Steers the camera pivot. Update turns it by the Look input times lookSpeed and a sensitivity,
 * which is read from PlayerPrefs at Start and changed by SetSensitivity. LateUpdate then eases the
 * pivot toward the player or a set target point.
 */
using UnityEngine;

public class CameraPivotCtrl : MonoBehaviour
{
    [SerializeField] private float followSpeed = 5f;
    [SerializeField] private float lookSpeed = 0.15f;
    [SerializeField] private float minPitch = -20f;
    [SerializeField] private float maxPitch = 50f;

    private Transform Player;
    private Vector3 targetPoint;
    private MyControls Inputs;
    private float sensitivity;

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
        Player = FindAnyObjectByType<PlayerControl>().transform;
        sensitivity = PlayerPrefs.GetFloat("SensitivityModifier", 1f);
    }

    public void SetTargetPoint(Vector3 point)
    {
        targetPoint = point;
    }

    // Called by the pause screen's sensitivity slider.
    public void SetSensitivity(float value)
    {
        sensitivity = value;
        PlayerPrefs.SetFloat("SensitivityModifier", value);
    }

    private void Update()
    {
        Vector2 look = Inputs.PlayerControl.Look.ReadValue<Vector2>() * lookSpeed * sensitivity;
        if (Time.timeScale > 0 && look != Vector2.zero)
        {
            Vector3 angles = transform.rotation.eulerAngles;
            // Euler x comes back as 0 to 360, so 350 becomes -10 before the -20 to 50 clamp.
            float pitch = angles.x > 180 ? angles.x - 360 : angles.x;
            transform.rotation = Quaternion.Euler(Mathf.Clamp(pitch - look.y, minPitch, maxPitch), angles.y + look.x, 0);
        }
    }

    private void LateUpdate()
    {
        // A zero target counts as unset, so the pivot follows the player then.
        Vector3 goal = targetPoint == Vector3.zero ? Player.position : targetPoint;
        // At 60 frames per second t is about 0.083, closing roughly 8% of the gap each frame.
        transform.position = Vector3.Lerp(transform.position, goal, Time.deltaTime * followSpeed);
    }
}
