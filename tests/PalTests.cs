/*
 * Tests for the pal, the match and the water volume, each run on the scene that the constructor
 * builds after SceneTest has reset the engine. The static helpers build each object from
 * components with Level.Make and set its fields with Level.Set, and they activate it only once it
 * is configured, so components that start on activation see the set values. The tests drive time
 * with HostLoop.Run or HostLoop.Frame and fire collisions and triggers by SendMessage. They then
 * check the results through gaits, burning state, particle systems, agent velocity and the lines
 * the actor's speech box shows.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class PalTests : SceneTest
{
    /// <summary>
    /// The scene for this test; tests read its player, ground, actor, move, pickables and speech
    /// from it.
    /// </summary>
    readonly Level level;

    // Built here: field initializers would run before SceneTest's Reset.
    public PalTests() => level = Level.Build();

    // The pal (Sweetie, tagged "Pal") at pos: agent, AgentMove, hooves on the ground, head, kinematic bone; wandering, not in danger.
    internal static PalManager Pal(Vector3 pos)
    {
        GameObject g = Level.Make("Sweetie", null, pos, typeof(BoxCollider), typeof(NavMeshAgent), typeof(HoovesManager), typeof(AgentMove),
            typeof(PalManager), typeof(PalWandering), typeof(PalInDanger));
        g.tag = "Pal";
        g.layer = 2;
        // The gait test expects the pal to stop 1.9 to 2.5 units from the player, around this
        // stopping distance of 2.
        g.GetComponent<NavMeshAgent>().stoppingDistance = 2;
        // Starts disabled, so the pal only wanders; the mansion tests check that it becomes
        // enabled.
        g.GetComponent<PalInDanger>().enabled = false;
        Level.Make("Armature", g.transform, Vector3.zero);
        // Each hoof name's first letter picks front or back (z +0.5 or -0.5) and its second picks
        // left or right (x -0.3 or +0.3), so "BR" sits at (0.3, -0.5, -0.5), half a unit below the
        // centre; each hoof's mask is the Default layer.
        g.GetComponent<HoovesManager>().Hooves = "FL FR BL BR".Split().Select(n => Level.Set(Level.Make(n, g.transform,
            new Vector3(n[1] == 'L' ? -0.3f : 0.3f, -0.5f, n[0] == 'F' ? 0.5f : -0.5f), typeof(HoofControl)).GetComponent<HoofControl>(),
            "mask", LayerMask.GetMask("Default"))).ToArray();
        PalManager pal = g.GetComponent<PalManager>();
        pal.Bone = g.AddComponent<Rigidbody>();
        pal.Bone.isKinematic = true;
        pal.Head = Level.Make("Head", g.transform, new Vector3(0, 0.8f, 0.6f)).transform;
        // Activated last, after the bone, head and hooves are assigned.
        g.SetActive(true);
        return pal;
    }

    [Fact]
    public void PalGallopsTrotsAndWalksToPlayerByDistance()
    {
        // Starts 40 units out along z; after 0.5 s it must be galloping with a hoof mid-step and
        // have covered more than 2 units, after 3.5 s trotting, and after 13.5 s walking within
        // reach of the player.
        PalManager pal = Pal(new Vector3(0, 0.5f, 40));
        AgentMove move = pal.GetComponent<AgentMove>();
        HoovesManager hooves = pal.GetComponent<HoovesManager>();
        HostLoop.Run(0.5f);
        Assert.Equal(HorseGait.Gallop, hooves.Gait);
        Assert.Contains(hooves.Hooves, h => h.lerp < 1);
        Assert.True(pal.transform.position.z < 38, pal.transform.position.ToString());
        HostLoop.Run(3);
        Assert.Equal(HorseGait.Trot, hooves.Gait);
        HostLoop.Run(10);
        Assert.Equal(HorseGait.Walk, move.Gait);
        Assert.InRange(Vector3.Distance(pal.transform.position, level.Player.transform.position), 1.9f, 2.5f);
    }

    [Fact]
    public void PalInDangerHurriesAwayFromGolem()
    {
        // The checkpoint is stored before the Mansion is constructed, so it is already in place
        // when the mansion scene is built.
        PlayerPrefs.SetInt("MansonCheckpoint", 2);
        var m = new Mansion(level);
        HostLoop.Run(0.5f);
        Assert.True(m.Pal.GetComponent<PalInDanger>().enabled);
        Assert.Equal(HorseGait.Gallop, m.Pal.GetComponent<AgentMove>().Gait);
        // A positive dot product means the agent's velocity points away from the golem.
        Assert.True(Vector3.Dot(m.Pal.GetComponent<NavMeshAgent>().velocity, m.Pal.transform.position - m.Golem.transform.position) > 0);
    }

    // Both of the golem's hands meeting the pal in one grab window grab it once: dropped by a stun, it runs from the golem again.
    [Fact]
    public void PalGrabbedByBothHandsRunsAgainWhenDropped()
    {
        PlayerPrefs.SetInt("MansonCheckpoint", 2);
        var m = new Mansion(level);
        HostLoop.Run(2.1f);
        // The grab happens 2.1 s in; the second hand's trigger then meets the pal inside the same
        // grab window, before Hit(20) stuns the golem.
        m.Grab();
        m.Hands[1].SendMessage("OnTriggerEnter", m.Pal.GetComponent<Collider>());
        m.Hit(20);
        Assert.True(m.Pal.GetComponent<PalInDanger>().enabled);
        HostLoop.Run(0.5f);
        Assert.True(Vector3.Dot(m.Pal.GetComponent<NavMeshAgent>().velocity, m.Pal.transform.position - m.Golem.transform.position) > 0);
    }

    // A match lying ahead: black head (child 0), fire with its sound (child 1), smoke.
    static Match Match()
    {
        GameObject g = Level.Make("Match", null, new Vector3(0, 0.5f, 3), typeof(Rigidbody), typeof(BoxCollider), typeof(MeshFilter), typeof(AudioSource),
            typeof(PickableObject));
        Level.Make("BlackHead", g.transform, Vector3.up);
        Level.Make("Fire", g.transform, Vector3.up, typeof(ParticleSystem), typeof(AudioSource));
        Level.Make("Smoke", g.transform, Vector3.up, typeof(ParticleSystem));
        // The head is child 0 at local up; a strike counts only if it lands within 0.3 of the head
        // and is hard enough against the threshold of 100.
        Match m = Level.Set(g.AddComponent<Match>(), "ThresholdForceToFire", 100f, "HeadDistance", 0.3f);
        g.SetActive(true);
        return m;
    }

    // The match struck on the ground at a local point (its head is at up) with this impulse.
    void Strike(Match m, Vector3 at, float impulse) =>
        m.SendMessage("OnCollisionEnter", new Collision(level.Ground.GetComponent<Collider>(), Vector3.up, m.transform.TransformPoint(at), Vector3.up * impulse));

    [Fact]
    public void MatchLitByHardHeadHitBurnsOutAfterTenSecondsThenSmokesAndReturns()
    {
        var actor = Level.AddActor<MansonFirstPlayerActor>(level.Player.transform);
        Match m = Match();
        // One frame lets the match start before it is struck.
        HostLoop.Frame();
        Vector3 start = m.transform.position;
        Strike(m, Vector3.up, 3);
        Assert.True(m.isBurning);
        Assert.True(m.transform.GetChild(1).GetComponent<ParticleSystem>().isPlaying);
        // Moved one unit to the right so the final assertion can show that the match returned to
        // its start position.
        m.transform.position += Vector3.right;
        // 10.1 s is just past the ten-second burn; the burn-out line is any of three.
        HostLoop.Run(10.1f);
        Assert.False(m.transform.GetChild(1).GetComponent<ParticleSystem>().isPlaying);
        Assert.Contains(Said(actor), new[] { "The match burned out.", "Burned out again.", "Too bad." });
        // 5.1 s after burning out, the smoke plays and the match is back at the position it was
        // struck from.
        HostLoop.Run(5.1f);
        Assert.True(m.transform.Find("Smoke").GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(start, m.transform.position);
    }

    [Fact]
    public void MatchIgnoresWeakOrFarHitsAndSecondHardHitAfterASecondBurnsItSilentlyOnceFinished()
    {
        var actor = Level.AddActor<MansonFirstPlayerActor>(level.Player.transform);
        PlayerPrefs.SetInt("MansonCheckpoint", 2);
        Match m = Match();
        HostLoop.Frame();
        // Impulse 1 at the head is too weak, and impulse 3 at local zero lands 1 unit from the
        // head, beyond HeadDistance 0.3, so neither lights it.
        Strike(m, Vector3.up, 1);
        Strike(m, Vector3.zero, 3);
        Assert.False(m.isBurning);
        Strike(m, Vector3.up, 3);
        // A second hard hit straight after lighting leaves it burning.
        Strike(m, Vector3.up, 3);
        Assert.True(m.isBurning);
        HostLoop.Run(1.1f);
        // After 1.1 s, a hard hit puts it out with no line spoken, and a further hit does not
        // light it again.
        Strike(m, Vector3.up, 3);
        Assert.False(m.isBurning);
        Assert.Equal("", Said(actor));
        Strike(m, Vector3.up, 3);
        Assert.False(m.isBurning);
    }

    // A 4 x 2 x 4 water trigger around the second crate, with a splash sound.
    static WaterVolume Water()
    {
        // Centred at (1.5, 0, 5) with size 4 x 2 x 4, the trigger spans x -0.5 to 3.5, y -1 to 1
        // and z 3 to 7.
        GameObject g = Level.Make("Water", null, new Vector3(1.5f, 0, 5), typeof(BoxCollider));
        g.GetComponent<BoxCollider>().isTrigger = true;
        g.GetComponent<BoxCollider>().size = new Vector3(4, 2, 4);
        // The splash clip is 4410 mono samples at 44100 Hz, that is 0.1 s.
        WaterVolume w = Level.Set(g.AddComponent<WaterVolume>(), "splashSounds", new[] { AudioClip.Create("Splash", 4410, 1, 44100, false) });
        g.SetActive(true);
        return w;
    }

    [Fact]
    public void WaterSplashesFloatsDriftsAndSlowsBodiesAndFailsPlayerAfterTimeToFail()
    {
        WaterVolume water = Water();
        Collider player = level.Player.GetComponent<Collider>(), crate = level.Pickables[1].GetComponent<Collider>();
        HostLoop.Frame();
        water.SendMessage("OnTriggerEnter", player);
        // A played splash leaves a "One shot audio" object in the scene.
        Assert.NotNull(GameObject.Find("One shot audio"));
        Assert.Equal("Brr, cold!", Said(level.Actor));
        Rigidbody body = crate.attachedRigidbody;
        // Damping is zeroed so only the water changes the crate's velocity, which starts at 5
        // along -z.
        body.linearDamping = 0;
        body.linearVelocity = -Vector3.forward * 5;
        for (int i = 0; i < 10; i++)
        {
            water.SendMessage("OnTriggerStay", crate);
            HostLoop.Frame();
        }
        Vector3 v = body.linearVelocity;
        // After ten stays the crate must rise, drift toward +x and have slowed below 4.5 along -z.
        Assert.True(v.y > 0 && v.x > 0 && v.z > -4.5f, v.ToString());
        // The player has been in the water since the first enter; after 1.4 s more it says "Oh
        // no..." and loses movement, and after 1.1 s more it is destroyed.
        HostLoop.Run(1.4f);
        Assert.Equal("Oh no...", Said(level.Actor));
        Assert.False(level.Move.enabled);
        HostLoop.Run(1.1f);
        Assert.True(level.Player == null);
    }

    [Fact]
    public void WaterSaysBrrOncePerThreeSecondsAndLeavingInTimeDoesNotFail()
    {
        WaterVolume water = Water();
        Collider player = level.Player.GetComponent<Collider>();
        HostLoop.Frame();
        water.SendMessage("OnTriggerEnter", player);
        // Each stay lasts 1.2 s; re-entering at once speaks no line, because less than three
        // seconds have passed since "Brr, cold!".
        HostLoop.Run(1.2f);
        water.SendMessage("OnTriggerExit", player);
        water.SendMessage("OnTriggerEnter", player);
        Assert.Equal("", Said(level.Actor));
        HostLoop.Run(1.2f);
        water.SendMessage("OnTriggerExit", player);
        // Movement must still be enabled after 2 s out of the water; the last enter comes 4.4 s
        // after the first, so "Brr" is said again.
        HostLoop.Run(2);
        Assert.True(level.Move.enabled);
        water.SendMessage("OnTriggerEnter", player);
        Assert.Equal("Brr, cold!", Said(level.Actor));
    }
}
