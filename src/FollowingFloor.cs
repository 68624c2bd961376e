/*
 * Tilts this object to match the ground below it, using one of six methods picked by choose. Each
 * method casts a ray downward from one unit above the pivot, with no distance limit, and does
 * nothing when the ray misses.
 */
using UnityEngine;

public class FollowingFloor : MonoBehaviour
{
    [SerializeField][Range(0, 5)] private int choose;

    void Update()
    {
        // Rotates the object's up toward the surface normal, easing in by deltaTime*10 each frame,
        // so it turns rather than snapping.
        if (choose == 0 && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit))
        {
            Quaternion targetRot = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * 10);
        }

        if (choose == 1 && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit2))
        {
            // Vector3.Angle is unsigned, from 0 to 180, so only the slope steepness goes into
            // local pitch and the tilt direction is lost.
            float hitNormalAngle = Vector3.Angle(Vector3.up, hit2.normal);
            Vector3 eulerRot = transform.localRotation.eulerAngles;
            eulerRot.x = hitNormalAngle;
            transform.localRotation = Quaternion.Euler(eulerRot);
        }

        if (choose == 2 && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit3))
        {
            float hitNormalAngle = Vector3.Angle(Vector3.up, hit3.normal);
            Vector3 eulerRot = transform.rotation.eulerAngles;
            eulerRot.x = hitNormalAngle;
            transform.rotation = Quaternion.Euler(eulerRot);
        }

        if (choose == 3 && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit4))
        {
            // This mode and the next two measure from the root's up rather than this object's own
            // up, then take the resulting Euler angles.
            Vector3 eulerRot = Quaternion.FromToRotation(transform.root.up, hit4.normal).eulerAngles;

            // World yaw is kept, so only pitch and roll follow the ground.
            eulerRot.y = transform.rotation.eulerAngles.y;
            transform.rotation = Quaternion.Euler(eulerRot);
        }

        if (choose == 4 && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit5))
        {
            Vector3 eulerRot = Quaternion.FromToRotation(transform.root.up, hit5.normal).eulerAngles;

            // This mode takes local yaw and writes a local rotation.
            eulerRot.y = transform.localRotation.eulerAngles.y;
            transform.localRotation = Quaternion.Euler(eulerRot);
        }

        if (choose == 5 && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out RaycastHit hit6))
        {
            Vector3 eulerRot = Quaternion.FromToRotation(transform.root.up, hit6.normal).eulerAngles;

            // This mode reads local yaw but writes it into the world rotation.
            eulerRot.y = transform.localRotation.eulerAngles.y;
            transform.rotation = Quaternion.Euler(eulerRot);
        }
    }
}
