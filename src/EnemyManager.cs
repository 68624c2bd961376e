/*
 * Runs the golem enemy as a small state machine: ChangeState performs exit actions for the old
 * state and entry actions for the new one, and Update pushes the current Target into the move,
 * attack and grab components each frame. Hard collisions start a stun coroutine that loosens every
 * joint, weakens both hands and flips between grabbing and attacking when it ends. ShutDown is the
 * one-way end: it sets broken, which blocks all later updates, stuns and collisions, then darkens
 * the shared materials, shatters the body and stores a "Defeated" flag in PlayerPrefs so a later
 * Start extracts the core straight away.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyManager : MonoBehaviour
{
    public enum EnemyStates { Stand, Wandering, AttackTarget, GrabTarget, HoldTarget }
    public EnemyStates State;

    /// <summary>
    /// Filled in Start from the two EnemyHand children, keyed by each hand's isRightHand flag; stun
    /// code indexes both keys directly.
    /// </summary>
    public Dictionary<HandSide, EnemyHand> EnemyHands = new Dictionary<HandSide, EnemyHand>();
    
    [SerializeField] private GameObject[] GOtoDisable;
    [SerializeField] private Material EyesMat, EmitPartMat, DecalMat;
    [SerializeField] private Transform DeployPoint;
    
    private Transform SweetieTarget, PlayerTarget;
    private MansonFirstPlayerActor PlayerActor;
    private ParticleSystem stunParticle;
    private EnemySounds EnemySounds;
    private EnemyMove EnemyMove;
    private EnemyAttack EnemyAttack;
    private EnemyFace EnemyFace;
    private EnemyWandering EnemyWandering;
    private EnemyGrabing EnemyGrabing;
    private EnemyCore EnemyCore;
    private ConfigurableJoint[] AllJoints;
    private Rigidbody rb;
    /// <summary>
    /// Counts down in Update, and collisions can only stun once it reaches zero, so the first two
    /// seconds cannot cause a stun.
    /// </summary>
    private float immuneTimer = 2f;
    private bool firstGrab = true, isStunned;

    [SerializeField] private Transform Target;
    [SerializeField] private float ThresholdForceToStun = 500;

    private int stunCount;
    private bool broken;
    /// <summary>
    /// Saved in Start so StunRoutine can restore it after moving the centre of mass to zero.
    /// </summary>
    private Vector3 oldCenterMass;

    public bool isStun { get { return isStunned; } }
    /// <summary>
    /// Undoes the emission and eye-colour changes ShutDown makes to these materials, so they are
    /// not left dark when the object is disabled.
    /// </summary>
    void OnDisable()
    {
        EmitPartMat.EnableKeyword("_EMISSION");
        EyesMat.EnableKeyword("_EMISSION");
        EyesMat.color = Color.white;
        DecalMat.SetFloat("_Emission", 1f);
    }
    private void Start()
    {
        SweetieTarget = FindAnyObjectByType<PalManager>().transform;
        PlayerTarget = FindAnyObjectByType<PlayerControl>().transform;
        EnemySounds = GetComponent<EnemySounds>();
        EnemyMove = GetComponent<EnemyMove>();
        EnemyAttack = GetComponent<EnemyAttack>();
        EnemyFace = GetComponentInChildren<EnemyFace>();
        EnemyWandering = GetComponent<EnemyWandering>();
        EnemyGrabing = GetComponent<EnemyGrabing>();
        EnemyCore = GetComponentInChildren<EnemyCore>();
        rb = GetComponent<Rigidbody>();
        AllJoints = GetComponentsInChildren<ConfigurableJoint>();
        PlayerActor = FindAnyObjectByType<MansonFirstPlayerActor>();
        stunParticle = GetComponentInChildren<ParticleSystem>();
        stunParticle.Stop();
        oldCenterMass = rb.centerOfMass;
        // Expects at least two hands; if the first one found is not the right hand, the second is
        // taken to be the right one.
        EnemyHand[] hands = GetComponentsInChildren<EnemyHand>();
        if (hands[0].isRightHand)
        {
            EnemyHands.Add(HandSide.Right, hands[0]);
            EnemyHands.Add(HandSide.Left, hands[1]);
        }
        else
        {
            EnemyHands.Add(HandSide.Left, hands[0]);
            EnemyHands.Add(HandSide.Right, hands[1]);
        }
        Target = SweetieTarget;
        // State starts at its default value Stand, so this call runs the GrabTarget entry actions:
        // aim at the PalManager target and face its Head.
        ChangeState(EnemyStates.GrabTarget);

        if (PlayerPrefs.HasKey("Defeated"))
            StartCoroutine(KILLIT());
    }
    /// <summary>
    /// Waits one frame so the core is extracted after the first frame rather than during Start.
    /// </summary>
    private System.Collections.IEnumerator KILLIT()
    {
        yield return null;
        EnemyCore.Extract();
    }

    void Update()
    {
        // Left Shift plus Delete clears the saved defeat, so the next Start no longer extracts the
        // core.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Delete))
        {
            PlayerPrefs.DeleteKey("Defeated");
            PlayerPrefs.Save();
            print("Defeated flag was deleted");
        }

        if (broken)
            return;
        switch (State)
        {
            // Targeting its own transform keeps the enemy where it is.
            case EnemyStates.Stand:
                EnemyMove.SetTarget(transform);
                break;

            case EnemyStates.Wandering:
                EnemyWandering.isWorking = true;
                EnemyMove.SetTarget(Target);
                break;
            case EnemyStates.AttackTarget:
                EnemyMove.SetTarget(Target);
                EnemyAttack.SetTarget(Target);
                break;
            case EnemyStates.GrabTarget:
                EnemyGrabing.isWorking = true;
                EnemyMove.SetTarget(Target);
                EnemyGrabing.SetTarget(Target);
                break;
            // Nothing per frame; the move target was set to DeployPoint when this state was
            // entered.
            case EnemyStates.HoldTarget:

                break;
        }

        if (immuneTimer > 0)
            immuneTimer -= Time.deltaTime;
    }

    /// <summary>
    /// Returns early on the same state, so entry sounds and conversations play only on a real
    /// change.
    /// </summary>
    public void ChangeState(EnemyStates newState)
    {
        if (State == newState)
            return;
        switch (State)
        {
            case EnemyStates.Wandering:
                EnemyWandering.isWorking = false;
                break;
            case EnemyStates.AttackTarget:
                EnemyAttack.SetTarget(null);
                break;
            case EnemyStates.GrabTarget:
                EnemyGrabing.isWorking = false;
                break;
            case EnemyStates.HoldTarget:
                State = EnemyStates.HoldTarget;
                break;
        }

        State = newState;
        switch (State)
        {
            case EnemyStates.AttackTarget:
                Target = PlayerTarget;
                EnemySounds.PlayLow();
                EnemySounds.PlayRandomNoise();
                EnemyFace.SetFollowTarget(Target.GetComponent<PlayerControl>().Head);
                break;

            case EnemyStates.GrabTarget:
                Target = SweetieTarget;
                EnemySounds.PlayMedium();
                EnemySounds.PlayRandomNoise();
                EnemyFace.SetFollowTarget(Target.GetComponent<PalManager>().Head);
                break;

            // The "Grabed" conversation runs only on the first hold, since firstGrab is cleared
            // below.
            case EnemyStates.HoldTarget:
                EnemyGrabing.isWorking = false;
                if (firstGrab)
                    PlayerActor.StartConversation("Grabed");
                EnemySounds.PlayHigh();
                EnemySounds.PlayRandomNoise();
                EnemyMove.SetTarget(DeployPoint);
                firstGrab = false;
            break;
        }
    }

    /// <summary>
    /// Only wandering accepts an outside target; the other states pick theirs in ChangeState.
    /// </summary>
    public void SetTarget(Transform target)
    {
        if (State == EnemyStates.Wandering)
            Target = target;
        else
            print("Can't change target because enemy is not wandering");
    }

    private void StunGolem(Vector3 hitDirection)
    {
        // Ignores repeat hits while stunned, after shutdown, or while EnemyGrabing reports it is
        // sending.
        if (isStunned || broken || EnemyGrabing.isSending)
            return;
        StartCoroutine(StunRoutine(hitDirection));
    }
    private System.Collections.IEnumerator StunRoutine(Vector3 hitDirection)
    {
        isStunned = true;

        EnemySounds.ChangeWorkingPitch(true);
        EnemySounds.ChangeMusicVolume(true);
        EnemySounds.PlayCrash();

        stunParticle.Play();

        if(State == EnemyStates.HoldTarget)
            EnemyGrabing.Drop();

        // The first stun and any stun while EnemyCore.defeated is zero last 100 seconds with a
        // conversation; the rest last 15 seconds.
        float waitTime = 15f;

        if (stunCount == 0)
        {
            waitTime = 100f;
            PlayerActor.StartConversation("Stun1");
        }
        else if(EnemyCore.defeated == 0)
        {
            waitTime = 100f;
            PlayerActor.StartConversation("StunN");
        }
        stunCount++;

        // Every joint coroutine and this routine use the same wait condition, so all of them end
        // together when the time runs out or CancelStun clears isStunned.
        foreach (ConfigurableJoint j in AllJoints)
            StartCoroutine(TemporaryLosenJoint(j, waitTime));

        EnemyMove.enabled = false;
        EnemyHands[HandSide.Right].TemporaryWeakHand(waitTime);
        EnemyHands[HandSide.Left].TemporaryWeakHand(waitTime);

        // hitDirection points from the contact towards the body, so a speed of 50 times that unit
        // vector is added directly, pushing the body away from the hit.
        rb.AddForce(hitDirection*50, ForceMode.VelocityChange);

        rb.centerOfMass = Vector3.zero;
        rb.linearDamping = 8;

        EnemyFace.StunHead(waitTime);

        //Wait loop
        for (float elapsedTime = 0f; isStunned && elapsedTime < waitTime; elapsedTime += Time.deltaTime)
            yield return null;
        
        // Still true only when the full wait elapsed; after CancelStun the flag is already false
        // and no speech is shown.
        if(isStunned)
            PlayerActor.ShowShortSpeech("Awake", 1.5f);

        stunParticle.Stop();

        EnemyMove.enabled = true;
        isStunned = false;
        rb.centerOfMass = oldCenterMass;
        rb.linearDamping = 2;

        EnemySounds.ChangeWorkingPitch(false);
        EnemySounds.ChangeMusicVolume(false);

        // A stun that ends from grabbing or holding turns the enemy on the player, and one that
        // ends while attacking sends it back to grabbing.
        if (State == EnemyStates.GrabTarget || State == EnemyStates.HoldTarget)
            ChangeState(EnemyStates.AttackTarget);
        else if (State == EnemyStates.AttackTarget)
            ChangeState(EnemyStates.GrabTarget);
    }
    /// <summary>
    /// Copies the x drive, cuts its spring to a tenth (for example 2000 becomes 200) and writes
    /// that drive to all three axes, then writes it back with the old spring once the stun ends.
    /// </summary>
    private System.Collections.IEnumerator TemporaryLosenJoint(ConfigurableJoint joint, float waitTime)
    {
        JointDrive newConfig = joint.xDrive;
        float oldSpring = newConfig.positionSpring;
        float hardness = oldSpring * 0.1f;

        newConfig.positionSpring = hardness;
        joint.xDrive = newConfig;
        joint.yDrive = newConfig;
        joint.zDrive = newConfig;

        //Wait loop
        for (float elapsedTime = 0f; isStunned && elapsedTime < waitTime; elapsedTime += Time.deltaTime)
            yield return null;

        newConfig.positionSpring = oldSpring;
        joint.xDrive = newConfig;
        joint.yDrive = newConfig;
        joint.zDrive = newConfig;
    }
    /// <summary>
    /// While stunned this only clears the flag, so StunRoutine finishes on its next frame and runs
    /// its usual recovery and state flip; otherwise it flips between grabbing and attacking at
    /// once.
    /// </summary>
    public void CancelStun()
    {
        if (isStunned)
        {
            isStunned = false;
            EnemyHands[HandSide.Right].CancelWeak();
            EnemyHands[HandSide.Left].CancelWeak();
            EnemyFace.CancelStun();
        }
        else
        {
            if (State == EnemyStates.GrabTarget || State == EnemyStates.HoldTarget)
                ChangeState(EnemyStates.AttackTarget);
            else if (State == EnemyStates.AttackTarget)
                ChangeState(EnemyStates.GrabTarget);
        }
    }
    public void ShutDown()
    {
        if (broken)
            return;

        // Stops any running stun; the loosened joints are destroyed in ShatterGolem below anyway.
        StopAllCoroutines();
        broken = true;
        EnemySounds.ShutDown();

        if (State == EnemyStates.HoldTarget)
            EnemyGrabing.Drop();

        stunParticle.Stop();

        Light[] lights = GetComponentsInChildren<Light>();
        foreach (Light l in lights)
            l.enabled = false;

        foreach(GameObject go in GOtoDisable)
            go.SetActive(false);

        EyesMat.DisableKeyword("_EMISSION");
        EmitPartMat.DisableKeyword("_EMISSION");
        DecalMat.SetFloat("_Emission", 0f);
        EyesMat.color = Color.black;
        // Applies the same material settings again after 0.2 seconds.
        StartCoroutine(DisableMaterials());

        EnemyMove.enabled = false;
        EnemyAttack.enabled = false;
        EnemyGrabing.enabled = false;
        EnemyFace.enabled = false;
        EnemyHand[] hands = GetComponentsInChildren<EnemyHand>();
        foreach (EnemyHand h in hands) 
            h.enabled = false;
        ShatterGolem();

        // The saved flag makes later Starts extract the core after one frame.
        FindAnyObjectByType<CutSceneTrigger>().EnemyDefeated();

        PlayerActor.StartConversation("Defeated");
        PlayerPrefs.SetInt("Defeated", 1);
        PlayerPrefs.Save();
    }
    private System.Collections.IEnumerator DisableMaterials()
    {
        yield return new WaitForSeconds(0.2f);
        EyesMat.DisableKeyword("_EMISSION");
        EmitPartMat.DisableKeyword("_EMISSION");
        DecalMat.SetFloat("_Emission", 0f);
        EyesMat.color = Color.black;
    }

    public void ShatterGolem()
    {
        // Both lists are taken before any reparenting, while all parts are still children; the
        // rigidbody list also holds this object's own body.
        ConfigurableJoint[] joints = GetComponentsInChildren<ConfigurableJoint>();
        Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
        foreach (ConfigurableJoint j in joints)
        {
            // Destroy takes effect at the end of the frame, so the joint's transform can still be
            // detached on the next line.
            Destroy(j);
            j.transform.SetParent(null);
        }

        foreach (Rigidbody r in rbs)
        {
            r.isKinematic = false;
            r.useGravity = true;
            r.transform.SetParent(null);
            // Each part gets an impulse of 15 from this object's position with radius 2 and an
            // upward modifier of 5, scattering the pieces outward.
            r.AddExplosionForce(15, transform.position, 2, 5, ForceMode.Impulse);
        }

        GetComponent<Collider>().enabled = false;
        rb.centerOfMass = Vector3.zero;
        rb.automaticCenterOfMass = true;
        rb.angularDamping = 0;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (broken)
            return;

        // Hits from its own parts or from anything under a "Pal"-tagged root never stun.
        if (collision.transform.root == transform ||
            collision.transform.root.CompareTag("Pal"))
                return;

        // Turns the impulse into a force for one physics step; an impulse of 12 with a 0.02 s step
        // gives 600, which is above the default threshold of 500.
        float impactForce = collision.impulse.magnitude / Time.fixedDeltaTime;
        Vector3 direction = (transform.position - collision.contacts[0].point).normalized;

        if (impactForce > ThresholdForceToStun && immuneTimer <= 0)
            StunGolem(direction);
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Player") || other.CompareTag("Pal"))
        {
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
        }
    }
}
