/*
 * Each physics step pulls this rigidbody toward the Point transform like a spring, with force
 * growing with distance. The pull drops to a tenth while the PickableObject on the same object
 * reports it picked. When the hand's trigger touches a "Player"-tagged collider, it checks the
 * root TestEnemy's flag for this hand's side. If that flag is set, it ragdolls the hit object's
 * root with a push away from the hand.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class HandPhysics : MonoBehaviour
{
    [SerializeField] private Transform Point;
    private Rigidbody rb;

    [SerializeField] private float AttackForce = 20;
    [SerializeField] private float Force = 200;
    private float damp = 1;

    private bool isRight;
    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        GetComponent<PickableObject>().OnObjectPicked += Picked;
        GetComponent<PickableObject>().OnObjectReleased += Release;
        // Only a point named exactly "Right" makes this the right hand; any other name makes it
        // the left.
        isRight = Point.name == "Right";

    }
    void Picked()
    {
        damp = 0.1f;

    }
    void Release()
    {
        damp = 1f;
    }
    private void FixedUpdate()
    {
        Vector3 dir = Point.position - rb.position;

        // The force has no damping term, so it can overshoot. For example, 0.5 units away with
        // Force 200 gives 100, or 10 while picked.
        rb.AddForce(dir * Force * damp);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (isRight)
            {
                if (transform.root.GetComponent<TestEnemy>().right)
                {
                    Vector3 vec = other.transform.position - transform.position;
                    // The direction is normalized so AttackForce alone sets the push strength.
                    other.transform.root.GetComponent<RagdollControl>().RagdollOn(vec.normalized * AttackForce);
                }
            }
            else if(transform.root.GetComponent<TestEnemy>().left)
            {
                Vector3 vec = other.transform.position - transform.position;
                other.transform.root.GetComponent<RagdollControl>().RagdollOn(vec.normalized * AttackForce);
            
            }
        }
    }
}
