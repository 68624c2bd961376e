/*
 * Drives a horse moved by a NavMeshAgent. Each frame it picks a gait from the remaining path
 * distance, with closer thresholds while isHaste is set. It then sets the agent's speed for that
 * gait and copies the gait into the HoovesManager on the same object, which steps the legs to
 * match. Last, it lowers the body and bobs the first child armature according to hoof step
 * progress and how close the agent is to its gait speed. Start must run before any other member,
 * because it caches the agent, the manager and the armature.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class AgentMove : MonoBehaviour
{
    /// <summary>
    /// Speed caps written to agent.speed for each gait; VisualHopping also uses the current cap as
    /// the denominator of the speed ratio.
    /// </summary>
    [SerializeField] private float WalkMaxSpeed = 1.3f;
    [SerializeField] private float TrotMaxSpeed = 3.5f;
    [SerializeField] private float GallopMaxSpeed = 6f;

    private NavMeshAgent agent;

    private HoovesManager HoovesManager;

    public HorseGait Gait;

    /// <summary>
    /// When true, Update calls ChooseGaitInHaste, so the horse gallops until it is within 3 units
    /// of its stopping distance instead of 30.
    /// </summary>
    [NonSerialized] public bool isHaste;

    private Transform visualArmature;
    /// <summary>
    /// Rest local position of the armature, captured in Start; each frame's hop is added on top of
    /// it.
    /// </summary>
    private Vector3 visualHopOffset;

    /// <summary>
    /// Amount baseOffset drops at full gait speed: at a speed ratio of 1 the offset is standOffset
    /// - 0.25.
    /// </summary>
    [SerializeField] private float moveOffsetRatio = 0.25f;

    [SerializeField] private LayerMask mask;
    /// <summary>
    /// Replaced in Start by the agent's starting baseOffset, which VisualHopping treats as the
    /// standing height.
    /// </summary>
    [SerializeField] private float standOffset;

    private void Start()
    {
        // Assumes the first child is the visual armature that gets bobbed.
        visualArmature = transform.GetChild(0);
        visualHopOffset = visualArmature.localPosition;
        HoovesManager = GetComponent<HoovesManager>();
        agent = GetComponent<NavMeshAgent>();
        standOffset = agent.baseOffset;
    }

    private void Update()
    {
        // With the agent disabled, only the field is reset to Walk; agent speed,
        // HoovesManager.Gait and the armature offset keep their last values.
        if (!agent.enabled)
        {
            Gait = HorseGait.Walk;
            return;
        }

        if (!isHaste)
        {
            ChooseGaitByRemainingDistance();
        }
        else
        {
            ChooseGaitInHaste();
        }

        VisualHopping();
    }

    /// <summary>
    /// Maps the Gait field to agent speed and passes it to HoovesManager, so both always see the
    /// same gait after a choose call.
    /// </summary>
    private void ChangeGait()
    {
        switch (Gait)
        {
            case HorseGait.Walk:
                agent.speed = WalkMaxSpeed;
                break;
            case HorseGait.Trot:
                agent.speed = TrotMaxSpeed;
                break;
            case HorseGait.Gallop:
                agent.speed = GallopMaxSpeed;
                break;
        }
        HoovesManager.Gait = Gait;
    }

    private void ChangeGait(HorseGait gait)
    {
        Gait = gait;
        switch (Gait)
        {
            case HorseGait.Walk:
                agent.speed = WalkMaxSpeed;
                break;
            case HorseGait.Trot:
                agent.speed = TrotMaxSpeed;
                break;
            case HorseGait.Gallop:
                agent.speed = GallopMaxSpeed;
                break;
        }
        HoovesManager.Gait = Gait;
    }

    private void ChooseGaitInHaste()
    {
        float stopingDistance = agent.stoppingDistance;
        // With stoppingDistance 1: remaining 5 (> 4) gallops, 3 (> 1) trots, and 1 or less walks.
        if (agent.remainingDistance > stopingDistance + 3f) Gait = HorseGait.Gallop;
        else if (agent.remainingDistance > stopingDistance) Gait = HorseGait.Trot;
        else Gait = HorseGait.Walk;

        ChangeGait();
    }

    private void ChooseGaitByRemainingDistance()
    {
        float stopingDistance = agent.stoppingDistance;
        // With stoppingDistance 1: remaining 40 (> 31) gallops, 10 (> 4) trots, and 4 or less
        // walks.
        if (agent.remainingDistance > stopingDistance + 30f) Gait = HorseGait.Gallop;
        else if (agent.remainingDistance > stopingDistance + 3f) Gait = HorseGait.Trot;
        else Gait = HorseGait.Walk;

        ChangeGait();
    }

    public void GoToPoint(Vector3 point)
    {
        // Re-paths only when the new point lies farther than stoppingDistance from the current
        // destination, so small target changes do not trigger SetDestination every call.
        if (agent.enabled && Vector3.Distance(agent.destination, point) > agent.stoppingDistance)
        {
            agent.SetDestination(point);
        }
    }

    public void StopImmediately()
    {
        if (agent.enabled)
        {
            // Stops by making the current position the destination; remaining distance then drops,
            // so the next Update picks Walk.
            agent.SetDestination(transform.position);
        }
    }

    private void VisualHopping()
    {
        float lerp = 0;
        // Indexes four hooves, so HoovesManager.Hooves needs at least four entries.
        for(int i = 0; i < 4; i++)
        {
            float hoofLerp = HoovesManager.Hooves[i].lerp;
            if (hoofLerp < 1)
            {
                // Planted hooves (lerp 1) are skipped; sin peaks at 1 when a hoof is halfway (lerp
                // 0.5), and the body rises with the highest of them.
                float sin = Mathf.Sin(hoofLerp * Mathf.PI);
                lerp = Mathf.Max(lerp, sin);
            }
        }

        float mul = 0;
        switch (Gait)
        {
            case HorseGait.Walk:
                mul = 0.05f;
                break;
            case HorseGait.Trot:
                mul = 0.2f;
                break;
            case HorseGait.Gallop:
                mul = 0.4f;
                break;
        }

        // Example: velocity 3 at Trot cap 3.5 gives 0.857; Mathf.Lerp below clamps any ratio above
        // 1.
        float agentVelocityRatio = agent.velocity.magnitude / agent.speed;

        agent.baseOffset = Mathf.Lerp(standOffset, standOffset - moveOffsetRatio, agentVelocityRatio);

        // Example: hop 1, Trot multiplier 0.2, ratio 0.857 raises the armature by about 0.17 above
        // its rest position.
        Vector3 offset = new Vector3(0f, lerp * mul * agentVelocityRatio, 0f) + visualHopOffset;

        visualArmature.localPosition = offset;
    }
}
