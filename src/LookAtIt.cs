/*
 * Turns this object toward a target every frame. With no target assigned, it uses the main camera
 * in camera mode and the PlayerControl object otherwise. Camera mode also scales the object with
 * distance. Disabling it restores the rotation saved in Awake.
 */
using UnityEngine;

public class LookAtIt : MonoBehaviour
{
    [SerializeField] private bool ForCamera = false;
    [SerializeField] private Transform target;

    private Quaternion startRotation;
    private float MaxDistance = 134f;
    private float MaxScale = 10f;

    void Awake()
    {
        startRotation = transform.localRotation;
        if (target == null)
        {
            if (ForCamera)
            {
                target = Camera.main.transform;
            }
            else
            {
                target = FindAnyObjectByType<PlayerControl>().transform;
            }
        }
    }

    private void OnDisable()
    {
        transform.localRotation = startRotation;   
    }

    // Update is called once per frame
    void Update()
    {
        transform.LookAt(target);
        if (ForCamera)
        {
            float distance = Vector3.Distance(transform.position, target.position);

            // Example: at 67 units the scale is 67 × 10/134 = 5; the clamp keeps it between 1 and
            // 10.
            transform.localScale = Vector3.one * Mathf.Clamp(distance * (MaxScale / MaxDistance), 1, MaxScale); 
        }
    }
}
