/*
 * Knocks the player off its feet. RagdollOn disables PlayerMove, adds a velocity change, starts
 * dizzy eyes when a FaceControl child exists, and schedules RagdollOff to restore movement
 * recoverTime seconds later.
 */
using UnityEngine;

public class RagdollControl : MonoBehaviour
{
    [SerializeField] private float recoverTime = 2f;

    private PlayerMove PlayerMove;
    private Rigidbody rb;
    private FaceControl Face;

    private void Start()
    {
        PlayerMove = GetComponent<PlayerMove>();
        rb = GetComponent<Rigidbody>();
        Face = GetComponentInChildren<FaceControl>();
    }

    public void RagdollOn(Vector3 force)
    {
        PlayerMove.enabled = false;
        rb.AddForce(force, ForceMode.VelocityChange);
        if (Face != null)
        {
            Face.MakeDizzyEyes();
        }
        // Restarting the timer keeps a later hit from being cut short: hits at 0 and 1.5 seconds
        // recover at 3.5.
        CancelInvoke(nameof(RagdollOff));
        Invoke(nameof(RagdollOff), recoverTime);
    }

    private void RagdollOff()
    {
        PlayerMove.enabled = true;
        if (Face != null)
        {
            Face.StartRecover(recoverTime);
        }
    }
}
