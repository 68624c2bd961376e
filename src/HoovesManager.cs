/*
 * Schedules the four HoofControl steps into a gait. A player horse chooses its gait each frame
 * from horizontal Rigidbody speed, while other horses follow the Gait field that AgentMove writes.
 * Walk moves one hoof at a time in the cycle 0, 3, 1, 2. Trot alternates the pairs 0 with 2 and 1
 * with 3. Gallop times hooves 1, 3 and 2 from hoof 0's progress. The index mapping assumes exactly
 * four hooves, so array order decides which leg is which.
 */
using UnityEngine;
using UnityEngine.AI;

public enum HorseGait {Walk, Trot, Gallop}

public class HoovesManager : MonoBehaviour
{
    private Rigidbody rb;
    [SerializeField] private float RigVelocity;

    public HorseGait Gait;

    private NavMeshAgent agent;

    #region Legs
    /// <summary>
    /// A hoof steps once its goal is farther than this; Trot also uses 2x and 3x of it.
    /// </summary>
    [SerializeField] private float LegStepDistance = 0.5f;
    /// <summary>
    /// Player thresholds, both strict: speed 4 trots, 7 gallops, and exactly 3 still walks.
    /// </summary>
    [SerializeField] private float TrotSpeed = 3f;
    [SerializeField] private float GallopSpeed = 6f;

    public HoofControl[] Hooves;

    /// <summary>
    /// CurrentHoof is the last hoof started and NextHoof the one the cycle expects next.
    /// </summary>
    private int CurrentHoof;
    private int NextHoof = 2;

    private bool isPlayer;
    #endregion

    private void Start()
    {
        isPlayer = CompareTag("Player");

        if (isPlayer)
        {
            rb = GetComponent<Rigidbody>();
        }
        else
        {
            agent = GetComponentInParent<NavMeshAgent>();
        }
    }

    private void Update()
    {
        if (isPlayer)
        {
            PlayerVelocityCheck();
        }
        else
        {
            AgentSpeedCheck();
        }
    }

    private void AgentSpeedCheck()
    {
        switch (Gait)
        {
            case HorseGait.Walk:
                Walk();
                break;
            case HorseGait.Trot:
                Trot();
                break;
            case HorseGait.Gallop:
                Gallop();
                break;

        }
    }

    private void PlayerVelocityCheck()
    {
        RigVelocity = RigVelocityWithoutY();
        if (RigVelocity > GallopSpeed)
        {
            Gallop();
        }
        else if (RigVelocity > TrotSpeed)
        {
            Trot();
        }
        else
        {
            Walk();
        }
    }

    private void Walk()
    {
        // A fresh cycle starts only when all four hooves are planted, from whichever hoof lags its
        // goal the most.
        bool canCheckFarthestLeg = true;
        foreach (HoofControl h in Hooves)
        {
            if (h.lerp != 1)
            {
                canCheckFarthestLeg = false;
                break;
            }
        }

        if (canCheckFarthestLeg)
        {
            int farestHoof = 0;
            float maxDistance = Hooves[farestHoof].distanceToGoal;

            for (int i = 1; i < Hooves.Length; i++)
            {
                if (Hooves[i].distanceToGoal > maxDistance)
                {
                    farestHoof = i;
                    maxDistance = Hooves[farestHoof].distanceToGoal;
                }
            }

            if (Hooves[farestHoof].distanceToGoal > LegStepDistance)
            {
                Hooves[farestHoof].StartStepping(0);
                CurrentHoof = farestHoof;
                NextHoof = WalkNextHoof(farestHoof);
            }
        }
        else
        {
            int farestHoof = 0;
            float maxDistance = Hooves[farestHoof].distanceToGoal;

            for (int i = 1; i < Hooves.Length; i++)
            {
                if (Hooves[i].distanceToGoal > maxDistance)
                {
                    farestHoof = i;
                    maxDistance = Hooves[farestHoof].distanceToGoal;
                }
            }

            // Next in order may start once the current hoof is halfway and its own goal is more
            // than LegStepDistance away.
            if (Hooves[CurrentHoof].lerp >= 0.5f && Hooves[NextHoof].distanceToGoal > LegStepDistance)
            {
                Hooves[NextHoof].StartStepping(0);
                CurrentHoof = NextHoof;
                NextHoof = WalkNextHoof(CurrentHoof);
            }
            else
            {
                // Otherwise the farthest hoof may break the order. Speed 4 hurries the current
                // hoof to land, and the farthest hoof becomes current.
                if (Hooves[CurrentHoof].lerp >= 0.5f)
                {
                    if (maxDistance > LegStepDistance)
                    {
                        Hooves[CurrentHoof].speed = 4f;
                        Hooves[farestHoof].StartStepping(0);
                        CurrentHoof = farestHoof;
                        NextHoof = WalkNextHoof(farestHoof);
                    }
                }
                else
                {
                    // Before halfway, only a large lag (0.75 with the default 0.5) starts a second
                    // hoof, and CurrentHoof stays unchanged.
                    if (maxDistance > LegStepDistance * 1.5f)
                    {
                        Hooves[CurrentHoof].speed = 4f;
                        Hooves[farestHoof].StartStepping(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walk order 0→3→1→2→0; indices outside 0..3 return -1.
    /// </summary>
    private int WalkNextHoof(int hoof)
    {
        switch (hoof)
        {
            case 3: return 1;
            case 1: return 2;
            case 0: return 3;
            case 2: return 0;
        }

        return -1;
    }

    private void Trot()
    {
        // If hoof 0 or 1 is current and the next lags more than 1.0 by default, only the current
        // diagonal pair (0 with 2, 1 with 3) is slowed.
        if ((CurrentHoof == 0 || CurrentHoof == 1) && Hooves[NextHoof].distanceToGoal > LegStepDistance*2)
        {
            Hooves[CurrentHoof].speed = 2;
            Hooves[CurrentHoof].slowdown = 0.5f;
            Hooves[CurrentHoof + 2].speed = 2;
            Hooves[CurrentHoof + 2].slowdown = 0.5f;
        }
        else
        {
            // StartStepping below resets these to defaults, so a hoof that starts this frame runs
            // on defaults until the next call.
            foreach (var leg in Hooves)
            {
                leg.speed = 2;
                leg.slowdown = 0.6f;
                leg.height = 0.8f;
                leg.goalMaxDistance = 0.5f;
            }
        }

        // When one front hoof passes 0.74, its opposite diagonal pair starts; calls on hooves
        // already mid-step are ignored.
        if (Hooves[0].lerp >= 0.74f)
        {
            Hooves[1].StartStepping();
            Hooves[3].StartStepping();
            CurrentHoof = 1;
            NextHoof = 0;
        }
        if (Hooves[1].lerp >= 0.74f)
        {
            Hooves[0].StartStepping();
            Hooves[2].StartStepping();
            CurrentHoof = 0;
            NextHoof = 1;
        }

        // Any hoof lagging more than 1.5 (default) steps regardless of the pattern.
        foreach (var h in Hooves)
        {
            if (h.distanceToGoal > LegStepDistance * 3) h.StartStepping();
        }
    }

    private void Gallop()
    {
        // Front hooves step faster but ease more: rate 3, slowing to 2.1; back hooves run at 2,
        // slowing only to 1.8.
        foreach (var h in Hooves)
        {
            if (h.side == HoofControl.HoofSide.Front)
            {
                h.speed = 3f;
                h.slowdown = 0.3f;
            }
            else
            {
                h.speed = 2f;
                h.slowdown = 0.1f;
            }

            h.height = 1.1f;
        }

        // With hooves 0 and 2 both planted, a gallop cycle starts at hoof 0 with back offset 1.
        if (Hooves[0].lerp == 1 && Hooves[2].lerp == 1)
        {
            Hooves[0].StartStepping(1f);
            CurrentHoof = 0;
        }

        // When hoof 2 is current and past 0.9, hoof 0 restarts. Otherwise hoof 0's lerp picks the
        // next hoof: 1 for 0.15–0.3, 3 for 0.3–0.5 and 2 for 0.5–0.7. That gives the cycle 0, 1,
        // 3, 2.
        if (CurrentHoof == 2 && Hooves[2].lerp > 0.9f)
        {
            Hooves[0].StartStepping(1f);
            CurrentHoof = 0;
        }
        else
        {
            if (Hooves[0].lerp < 0.7f)
            {
                if (Hooves[0].lerp < 0.5f)
                {
                    if (Hooves[0].lerp < 0.3f)
                    {
                        if (Hooves[0].lerp > 0.15f)
                        {
                            CurrentHoof = 1;
                            Hooves[CurrentHoof].StartStepping(1f);
                        }
                    }
                    else
                    {
                        CurrentHoof = 3;
                        Hooves[CurrentHoof].StartStepping(1f);
                    }
                }
                else
                {
                    CurrentHoof = 2;
                    Hooves[CurrentHoof].StartStepping(1f);
                }
            }
        }
    }

    private int GallopNextHoof(int hoof)
    {
        switch (hoof)
        {
            case 3: return 2;
            case 1: return 3;
            case 0: return 1;
            case 2: return 0;
        }

        return -1;
    }

    /// <summary>
    /// Vertical speed is ignored: velocity (3, 5, 4) gives 5.
    /// </summary>
    private float RigVelocityWithoutY()
    {
        Vector3 vel = rb.linearVelocity;
        vel.y = 0;

        return vel.magnitude;
    }
}
