/*
 * Drives one enemy's melee swings and its struggle against being lifted. Update counts down the
 * attack cooldown while a target is set. While any child PickableObject is held and the enemy is
 * not stunned, it also builds up hold time, which first shakes the body and then triggers
 * BreakFree. Pick and release events from child parts keep grabbedPartsCount, which decides
 * whether hold time grows or resets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemyAttack : MonoBehaviour
{
    [SerializeField] private float AttackCooldown = 3f;
    [SerializeField] private float AttackDistance = 5.5f;


    private LevitationCtrl PlayerLevitationCtrl;

    private Animator anim;
    private Rigidbody rb;
    /// <summary>
    /// Every child Rigidbody except the first one returned, which is the root body when the root
    /// has one; these are the parts moved by BreakFree and ApplyGlobalShake.
    /// </summary>
    private Rigidbody[] AllParts;

    private EnemySounds EnemySounds;
    private EnemyManager EnemyManager;

    [SerializeField] private Transform Target;

    private float attackTimer;
    private bool left;
    private bool right;
    public bool LeftHit { get { return left; } }
    public bool RightHit { get { return right; } }


    //physical shaking
    [SerializeField] private float shakeThreshold = 2f; // Начало слабой дрожи
    [SerializeField] private float breakThreshold = 4f; // Момент вырывания
    [SerializeField] private float shakeFrequency = 25f;
    [SerializeField] private float maxIntense = 50f;
    [SerializeField] private float limit = 0.5f;

    private float holdTimer = 0f;
    private int grabbedPartsCount = 0;
    /// <summary>
    /// Joints with a loosening coroutine running; stops a second call from recording an already
    /// weakened spring as the value to restore.
    /// </summary>
    private readonly HashSet<ConfigurableJoint> loosenedJoints = new HashSet<ConfigurableJoint>();

    void OnEnable()
    {
        // Subscribes to every PickableObject in the hierarchy; OnDisable removes the same handlers
        // so re-enabling does not count each pick twice.
        PickableObject[] pickables = GetComponentsInChildren<PickableObject>();
        foreach (PickableObject part in pickables)
        {
            part.OnObjectPicked += SomePicked;
            part.OnObjectReleased += SomeReleased;
        }
    }

    private void OnDisable()
    {
        PickableObject[] pickables = GetComponentsInChildren<PickableObject>();
        foreach (PickableObject part in pickables)
        {
            part.OnObjectPicked -= SomePicked;
            part.OnObjectReleased -= SomeReleased;
        }
    }

    void Start()
    {
        anim = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        EnemySounds = GetComponent<EnemySounds>();
        EnemyManager = GetComponent<EnemyManager>();
        AllParts = GetComponentsInChildren<Rigidbody>().Skip(1).ToArray();

        PlayerLevitationCtrl = FindAnyObjectByType<LevitationCtrl>();
    }

    void Update()
    {
        if(Target != null)
        {
            AttackWithTimer();
        }

        // Hold time grows only while something is held and the enemy is free; a stun or a full
        // release restarts the shake sequence from zero.
        if (grabbedPartsCount > 0 && !EnemyManager.isStun)
        {
            SomeGrabed();
        }
        else
        {
            holdTimer = 0;
        }
    }

    private void AttackWithTimer()
    {
        // The cooldown keeps running out of range, so once it has elapsed the swing starts on the
        // first frame the target comes within AttackDistance.
        attackTimer -= Time.deltaTime;

        if (attackTimer <= 0f && !EnemyManager.isStun && Vector3.Distance(transform.position, Target.position) <= AttackDistance)
        {
            attackTimer = AttackCooldown;
            EnemySounds.PlayLow();
            if (Random.Range(0, 2) == 0)
            {
                anim.SetTrigger("Left");
            }
            else
            {
                anim.SetTrigger("Right");
            }
        }
    }

    private void SomeGrabed()
    {
        holdTimer += Time.deltaTime;

        if (holdTimer >= shakeThreshold && holdTimer < breakThreshold)
        {
            EnemySounds.PlayHum();

            // Intensity runs from 0 to 1 across the shake window; with thresholds 2 and 4, a hold
            // time of 3 gives 0.5 and a strength of Lerp(5, 50, 0.5) = 27.5.
            float intensity = (holdTimer - shakeThreshold) / (breakThreshold - shakeThreshold);
            float strength = Mathf.Lerp(5f, maxIntense, intensity);
            ApplyGlobalShake(strength);
        }

        if (holdTimer >= breakThreshold)
        {
            BreakFree();
        }
    }

    public void BreakFree()
    {
        EnemySounds.PlayBurst();

        holdTimer = 0f;
        PlayerLevitationCtrl.ReleaseAllObjects();

        float explosionForce = 20f;
        float explosionRadius = 10f;

        foreach (Rigidbody p in AllParts)
        {
            p.AddExplosionForce(explosionForce, transform.position, explosionRadius, 1f, ForceMode.VelocityChange);

            if (p.TryGetComponent<ConfigurableJoint>(out ConfigurableJoint joint))
            {
                StartCoroutine(TemporaryLosenJoint(joint));
            }
        }

        PlayerMove player = FindAnyObjectByType<PlayerMove>();
        Vector3 throwDir = player.transform.position - transform.position;
        player.GetComponent<Rigidbody>().AddForce(throwDir.normalized * 20f, ForceMode.Impulse);
    }

    private IEnumerator TemporaryLosenJoint(ConfigurableJoint joint)
    {
        if (!loosenedJoints.Add(joint))
            yield break;

        // Only xDrive is read, then written to all three axes, so the y and z drives end up with
        // the x drive's settings after the restore.
        JointDrive drive = joint.xDrive;
        float oldSpring = drive.positionSpring;
        drive.positionSpring = oldSpring * 0.1f;
        joint.xDrive = drive;
        joint.yDrive = drive;
        joint.zDrive = drive;

        yield return new WaitForSeconds(0.5f);

        drive.positionSpring = oldSpring;
        joint.xDrive = drive;
        joint.yDrive = drive;
        joint.zDrive = drive;
        loosenedJoints.Remove(joint);
    }

    private void ApplyGlobalShake(float intensity)
    {
        Vector3 randomDir = Random.insideUnitSphere * intensity;
        rb.AddForce(randomDir * limit, ForceMode.Acceleration);

        // The loop variable hides the rb field and is each part here. Time.time is fixed within a
        // frame, so every part gets the same oscillation size but its own random axis.
        foreach (Rigidbody rb in AllParts)
        {
            float osc = Mathf.Sin(Time.time * shakeFrequency) * intensity;
            rb.AddTorque(Random.onUnitSphere * osc, ForceMode.Acceleration);
        }
    }

    public void BreakFreeChange()
    {
        shakeThreshold = 3;
        breakThreshold = 5;
    }

    public void SetTarget(Transform target)
    {
        Target = target;
    }

    private void SomePicked()
    {
        grabbedPartsCount++;
    }

    private void SomeReleased()
    {
        // Clamped at zero so an unmatched release cannot push the count negative; the abrupt sound
        // plays only when the last part is dropped after shaking had begun.
        grabbedPartsCount = Mathf.Max(0, grabbedPartsCount - 1);
        if (grabbedPartsCount == 0)
        {
            if (holdTimer >= shakeThreshold)
            {
                EnemySounds.PlayAbrupt();
            }
            holdTimer = 0f;
        }
    }

    private void LeftAtack(int active)
    {
        left = active != 0;
    }
    private void RightAtack(int active)
    {
        right = active != 0;
    }
}
