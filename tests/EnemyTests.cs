/*
 * Drives three kinds of enemy against the player of a level built fresh for each test, with the
 * level's crates switched off. Enemy places a 100-mass box enemy at (0, 1, 8) with a pickable core
 * and a goal, and keeps the core in a field a test reads later; Part adds further pickable pieces.
 * Pick presses or releases the left mouse button for one frame. PullAway picks and then moves the
 * player's body 6 m back, dragging the held part away from its enemy. Assertions read the shared
 * eyes material, the enemies' bodies and the level's player.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;
using static ToolTests;

public class EnemyTests : SceneTest
{
    /// <summary>
    /// Built in the constructor, which xUnit runs once for every test, so each test starts with its
    /// own level.
    /// </summary>
    readonly Level level;
    /// <summary>
    /// Shared by every enemy a test makes; tests read its emission keyword and colours to tell the
    /// enemy's state.
    /// </summary>
    readonly Material eyes = Mat();
    /// <summary>
    /// Set by each call to Enemy, so after several calls it holds only the last enemy's core.
    /// </summary>
    Rigidbody core;

    public EnemyTests()
    {
        level = Level.Build();
        eyes.EnableKeyword("_EMISSION");
        // Crates are switched off so the player's pick finds the enemy's parts rather than a
        // crate.
        foreach (PickableObject crate in level.Pickables)
        {
            crate.gameObject.SetActive(false);
        }
    }

    // A pickable part (the player's Pick takes the one straight ahead) under parent.
    static Rigidbody Part(Transform parent, Vector3 pos, params object[] fields)
    {
        // The part always gets a Rigidbody, a BoxCollider and a MeshFilter; any extra fields
        // follow them in the list passed to Add.
        var part = Add<PickableObject>(pos, [typeof(Rigidbody), typeof(BoxCollider), typeof(MeshFilter), .. fields]);
        // SetParent keeps the world position by default, so pos stays the part's place in the
        // world.
        part.transform.SetParent(parent);
        return part.GetComponent<Rigidbody>();
    }

    // An enemy of mass 100 (a 1 m box) at (0, 1, 8) with its core (as a child) at corePos and a goal ahead.
    Rigidbody Enemy<T>(Vector3 corePos, params object[] fields) where T : Component
    {
        var at = new Vector3(0, 1, 8);
        // The core is made without a parent at corePos and moved under the enemy only once the
        // enemy exists, keeping its world position.
        core = Part(null, corePos);
        // The one goal lies 30 m further along z, at (0, 1, 38).
        var enemy = Add<T>(at, [typeof(Rigidbody), typeof(BoxCollider), "Eyes", eyes, "Core", core, "goals", new[] { Child(null, at + Vector3.forward * 30) }, .. fields]).GetComponent<Rigidbody>();
        enemy.mass = 100;
        core.transform.SetParent(enemy.transform);
        return enemy;
    }

    void Pick(bool press = true)
    {
        Mouse.current["leftButton"].Set(press ? 1 : 0);
        HostLoop.Frame();
    }

    // The player picks the core ahead and steps back 6 m.
    void PullAway()
    {
        Pick();
        // Moving the body straight back 6 m drags the held part away from its enemy; the second of
        // running lets the enemy react.
        level.Body.position += Vector3.forward * -6;
        HostLoop.Run(1);
    }

    static Color Html(string hex) => ColorUtility.TryParseHtmlString("#" + hex, out Color c) ? c : default;

    static readonly Vector3 Ahead = new Vector3(0, 1, 4), Aside = new Vector3(4, 3, 9);

    [Fact]
    public void BigEnemyPickedPartTurnsEyesAndKnocksPlayer()
    {
        // The big enemy's own core goes aside, so the extra part placed Ahead is the one the
        // player picks; the pick point is a bare transform at the origin.
        Part(Enemy<BigEnemyPhysic>(Aside, "pickPoint", Child(null, Vector3.zero)).transform, Ahead);
        HostLoop.Frame();
        Pick();
        // Picking a part turns the eyes FFC600 at once; 6.1 s later they are FF0019 and the player
        // has been knocked back along -z.
        Assert.Equal(Html("FFC600"), eyes.GetColor("_EmissionColor"));
        HostLoop.Run(6.1f);
        Assert.Equal(Html("FF0019"), eyes.GetColor("_EmissionColor"));
        Assert.True(level.Body.linearVelocity.z < -0.5f, level.Body.linearVelocity.ToString());
    }

    [Fact]
    public void BigEnemyCarriesFinishTargetUntilCoreIsPulledAway()
    {
        Transform pickPoint = Child(null, new Vector3(0, 3, 8));
        Rigidbody big = Enemy<BigEnemyPhysic>(Ahead, "pickPoint", pickPoint);
        // The pick point is made at (0, 3, 8), 2 m above the enemy, then parented so it moves with
        // it.
        pickPoint.SetParent(big.transform);
        var pal = Add<NavMeshAgent>(new Vector3(0.5f, 1, 8), typeof(BoxCollider));
        pal.tag = "Finish";
        HostLoop.Frame();
        // The trigger is sent by hand with the pal tagged Finish; within 0.1 s the pal hangs from
        // the pick point with its agent off.
        big.SendMessage("OnTriggerEnter", pal.GetComponent<Collider>());
        HostLoop.Run(0.1f);
        Assert.Same(pickPoint, pal.transform.parent);
        Assert.False(pal.enabled);
        // Pulling the core away drops the pal, turns its agent back on and blacks out the eyes.
        PullAway();
        Assert.Null(pal.transform.parent);
        Assert.True(pal.enabled);
        Assert.Equal(Color.black, eyes.color);
    }

    // Its lift (UpForce at its start height) is set for its mass of 100.
    [Fact]
    public void HoverEnemyHoversAtStartHeightRestsAtGoalThenPatrols()
    {
        // 981 is mass 100 times 9.81, so the lift just matches the weight; the first goal is the
        // enemy's own start (0, 1, 8), where it rests, and the second lies 32 m on.
        Rigidbody enemy = Enemy<EnemyPhysics>(Aside, "UpForce", 981f, "goals", new[] { Child(null, new Vector3(0, 1, 8)), Child(null, new Vector3(0, 1, 40)) });
        HostLoop.Run(4.5f);
        Assert.Equal(1, enemy.position.y, 1);
        // At 4.5 s it still rests at the first goal with no z speed; a second later it heads for
        // the second goal.
        Assert.Equal(0, enemy.linearVelocity.z, 5);
        HostLoop.Run(1);
        Assert.True(enemy.linearVelocity.z > 0);
        Assert.Equal(1, enemy.position.y, 1);
    }

    [Fact]
    public void HoverEnemyKnockedOutTenSecondsByHeavyHitOnly()
    {
        Rigidbody enemy = Enemy<EnemyPhysics>(Aside, "UpForce", 981f);
        var rock = Add<BoxCollider>(Vector3.zero, typeof(Rigidbody));
        HostLoop.Frame();
        // A hit at 20 m/s from the rock at its starting mass leaves the eyes not green; the same
        // hit with the rock's mass raised to 2 knocks the enemy out.
        enemy.SendMessage("OnCollisionEnter", new Collision(rock, Vector3.right * 20, Vector3.zero));
        Assert.NotEqual(Color.green, eyes.color);
        rock.attachedRigidbody.mass = 2;
        enemy.SendMessage("OnCollisionEnter", new Collision(rock, Vector3.right * 20, Vector3.zero));
        // Knocked out for 10 s: at 9.9 s the eyes are green and the 1 m box lies at 0.5 m, its
        // half height; at 10.1 s they are black and by 10.6 s it hovers above 1 m again.
        HostLoop.Run(9.9f);
        Assert.Equal(Color.green, eyes.color);
        Assert.Equal(0.5f, enemy.position.y, 1);
        Assert.Equal(0, enemy.linearVelocity.z, 5);
        HostLoop.Run(0.2f);
        Assert.Equal(Color.black, eyes.color);
        HostLoop.Run(0.5f);
        Assert.True(enemy.position.y > 1);
    }

    [Fact]
    public void HoverEnemyCoreLetGoReturnsButPulledAwayBreaksIt()
    {
        Enemy<EnemyPhysics>(Ahead);
        HostLoop.Frame();
        Pick();
        // The core is non-kinematic only while held and turns kinematic again when let go; pulled
        // away, it breaks the enemy and the eyes lose emission.
        Assert.False(core.isKinematic);
        Pick(false);
        Assert.True(core.isKinematic);
        PullAway();
        Assert.Equal(Color.black, eyes.color);
        Assert.False(eyes.IsKeywordEnabled("_EMISSION"));
    }

    [Fact]
    public void TestEnemySeesPlayerComesAndHandHitsOnlyInAttack()
    {
        Rigidbody enemy = Add<TestEnemy>(new Vector3(0, 1, 10), typeof(Rigidbody), typeof(Animator)).GetComponent<Rigidbody>();
        enemy.mass = 100;
        // Yawed 90°, so it starts facing +x; after the player enters its trigger it turns to face
        // -z toward them and moves that way.
        enemy.rotation = Quaternion.Euler(0, 90, 0);
        var hands = new Rigidbody[2];
        for (int i = 0; i < 2; i++)
        {
            // i * 2 - 1 gives x = -1 for the point named Left and x = 1 for Right, each 2 m up and
            // 1 m nearer the player than the enemy.
            Transform point = Child(enemy.transform, new Vector3(i * 2 - 1, 2, 9));
            point.name = i == 0 ? "Left" : "Right";
            hands[i] = Part(enemy.transform, point.position, typeof(HandPhysics));
            // The hand's Point field is set directly to the point its part started at.
            HostLoop.Set(hands[i].GetComponent<HandPhysics>(), "Point", point);
        }
        Collider player = level.Player.GetComponent<Collider>();
        HostLoop.Frame();
        enemy.SendMessage("OnTriggerEnter", player);
        HostLoop.Run(0.5f);
        Assert.True(enemy.linearVelocity.z < 0);
        Assert.True(enemy.transform.forward.z < -0.9f, enemy.transform.forward.ToString());
        foreach (Rigidbody hand in hands)
        {
            // Outside an attack, neither hand's touch stops the player's movement.
            hand.SendMessage("OnTriggerEnter", player);
        }
        Assert.True(level.Move.enabled);
        // The animator's left flag picks which hand attacks; after that side's attack event only
        // its touch knocks the player off at over 5 m/s, with movement back after about 2 s.
        int side = enemy.GetComponent<Animator>().GetBool("left") ? 0 : 1;
        enemy.SendMessage(side == 0 ? "LeftAtack" : "RightAtack", 1);
        hands[side].SendMessage("OnTriggerEnter", player);
        Assert.False(level.Move.enabled);
        Assert.True(level.Body.linearVelocity.magnitude > 5);
        HostLoop.Run(2.1f);
        Assert.True(level.Move.enabled);
    }
}
