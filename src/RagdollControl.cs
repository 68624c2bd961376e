using UnityEngine;

public class RagdollControl : MonoBehaviour
{
    [SerializeField] private float recoverTime = 2f;

    private PlayerMove PlayerMove;
    private Rigidbody rb;

    private void Start()
    {
        PlayerMove = GetComponent<PlayerMove>();
        rb = GetComponent<Rigidbody>();
    }

    public void RagdollOn(Vector3 force)
    {
        PlayerMove.enabled = false;
        rb.AddForce(force, ForceMode.VelocityChange);
        CancelInvoke(nameof(RagdollOff));
        Invoke(nameof(RagdollOff), recoverTime);
    }

    private void RagdollOff()
    {
        PlayerMove.enabled = true;
    }
}
