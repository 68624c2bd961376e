/*
 * Holds an enemy's core at an anchor and runs its extraction. While the core is held, FixedUpdate
 * makes it dynamic, pulls it toward the anchor and wears down stability when it is stretched.
 * While it is not held, it slides back, regains stability and turns kinematic again. Each rip
 * counts toward defeated: the first two make the enemy break free and start a conversation, and
 * the third calls Extract, after which FixedUpdate does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnemyCore : MonoBehaviour
{
    [Header("Extraction Settings")]
    [SerializeField] private float stability = 100f;
    [SerializeField] private float wearRate = 40f;
    [SerializeField] private float attractionForce = 500f;
    [SerializeField] private float ripDistance = 2.5f;

    [Header("Physical Connection")]
    [SerializeField] private Transform anchorPoint;

    [Header("Events")]
    public UnityEvent OnCoreExtracted;
    public UnityEvent OnCoreStruggling;

    private Rigidbody rb;
    private PickableObject pickable;

    private bool isExtracted = false;
    private bool isBeingHeld = false;

    private float currentStability;
    public int defeated;

    private EnemyAttack EnemyAttack;
    private EnemyManager EnemyManager;
    private EnemySounds EnemySounds;

    private MansonFirstPlayerActor PlayerActor;




    void Start()
    {
        rb = GetComponent<Rigidbody>();
        pickable = GetComponent<PickableObject>();
        EnemyAttack = transform.root.GetComponent<EnemyAttack>();
        EnemySounds = transform.root.GetComponent<EnemySounds>();
        EnemyManager = transform.root.GetComponent<EnemyManager>();
        PlayerActor = FindAnyObjectByType<MansonFirstPlayerActor>();
        currentStability = stability;


        pickable.OnObjectPicked += () => isBeingHeld = true;
        pickable.OnObjectReleased += () => isBeingHeld = false;

        rb.isKinematic = true;
    }

    void FixedUpdate()
    {
        if (isExtracted) return;

        if (isBeingHeld)
        {
            HandleStruggle();
        }
        else
        {
            ReturnToAnchor();
        }
    }

    private void HandleStruggle()
    {
        rb.isKinematic = false;
        float currentDist = Vector3.Distance(transform.position, anchorPoint.position);

        if (currentDist > 0.1f)
        {
            Vector3 pullDir = (anchorPoint.position - transform.position);
            // pullDir is not normalized, so the pull grows with distance; at 1 unit with the
            // default 500 it adds 500 × fixedDeltaTime of acceleration.
            rb.AddForce(pullDir * attractionForce * Time.fixedDeltaTime, ForceMode.Acceleration);

            if(currentDist > ripDistance * 0.5f)
            {
                EnemySounds.PlayCore();
                float stretchFactor = currentDist / ripDistance;
                // Wear starts past half the rip distance and scales with stretch: with ripDistance
                // 2.5 and a distance of 2, stretch is 0.8 and 40 × 0.8 = 32 stability is lost per
                // second.
                currentStability -= wearRate * stretchFactor * Time.fixedDeltaTime;
                OnCoreStruggling?.Invoke();
            }
        }

        if (currentStability <= 0 || currentDist > ripDistance)
        {
            EnemySounds.ReleaseCore();
            defeated++;
            // Stability refills after every rip, so each of the three rips needs either a full
            // wear-down or a pull beyond ripDistance.
            currentStability = stability;
            if(defeated >= 3)
            {
                Extract();
            }
            else
            {
                EnemyAttack.BreakFree();
                EnemyAttack.BreakFreeChange();
                EnemyManager.CancelStun();
                switch (defeated)
                {
                    case 1:
                        PlayerActor.StartConversation("Core1");
                        break;
                    case 2:
                        PlayerActor.StartConversation("Core2");
                        break;
                }

            }
        }
    }

    private void ReturnToAnchor()
    {
        float dist = Vector3.Distance(transform.position, anchorPoint.position);

        if (dist > 0.2f)
        {
            transform.position = Vector3.Lerp(transform.position, anchorPoint.position, Time.fixedDeltaTime * 30f);
            transform.rotation = Quaternion.Lerp(transform.rotation, anchorPoint.rotation, Time.fixedDeltaTime * 10f);

            // Stability regains 20 per second only while the core is still travelling back; once
            // it has snapped into place, stability stays where it is.
            currentStability = Mathf.MoveTowards(currentStability, stability, Time.fixedDeltaTime * 20f);
        }
        else
        {
            transform.position = anchorPoint.position;
            rb.isKinematic = true;
        }
    }

    public void Extract()
    {
        isExtracted = true;
        rb.isKinematic = false;
        transform.SetParent(null);

        // If the core sits exactly on the anchor, the normalized direction is zero and no impulse
        // is applied.
        Vector3 releaseDir = (transform.position - anchorPoint.position).normalized;
        rb.AddForce(releaseDir * 5f, ForceMode.Impulse);

        OnCoreExtracted?.Invoke();
        EnemyManager.ShutDown();
        Debug.Log("Ядро вырвано!");
    }
}
