/*
 * Builds the mansion boss fight on top of a first level and tests its cutscene, checkpoint start
 * and golem. Mansion switches off the level's initializer and crates, adds the player's and pal's
 * actors, and assembles the golem from jointed parts, with faces, chimney smoke, a stool and the
 * cutscene wired in by field name. Its Grab, Hit and Pull helpers imitate the grab animation
 * event, a stool blow of a given impulse and the player's pull on the core. MansionTests builds
 * the level in its constructor and a Mansion per test, then asserts on what the actors say, saved
 * PlayerPrefs, the golem's state and sounds, and the faces.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using Xunit;
using static PalTests;
using static SceneTest;

// The mansion around the first level's player: its actors, the pal, the golem (built hidden, as the cutscene shows it), the faces,
// the chimney, a stool and the cutscene. The level's crates and GameInitializer belong to the snowy level, not here.
internal class Mansion
{
    /// <summary>
    /// Handles the tests read after building; Working and Music are two of the golem's four audio
    /// sources.
    /// </summary>
    internal MansonFirstPlayerActor Actor;
    internal PalManager Pal;
    internal GameObject Golem;
    internal EnemyHand[] Hands = new EnemyHand[2];
    internal PickableObject Core;
    internal FaceControl[] Faces;
    internal AudioSource Working, Music;
    internal ParticleSystem Smoke;
    internal CutSceneTrigger Cut;
    internal Transform Deploy;
    internal Collider Stool;

    internal Mansion(Level level)
    {
        // Off so the initializer cannot act on mansion prefs: a saved MansonCheckpoint of 2, which
        // a test here sets, makes it load MansonFirst.
        level.Initializer.gameObject.SetActive(false);
        foreach (PickableObject crate in level.Pickables)
        {
            // Crates are off so the player's pick finds only the golem's core and hands.
            crate.gameObject.SetActive(false);
        }
        Actor = Level.AddActor<MansonFirstPlayerActor>(level.Player.transform);
        Pal = PalTests.Pal(new Vector3(3, 0.5f, 3));
        Level.AddActor<MansonFirstSweetieActor>(Pal.transform);

        // The golem faces the player 4.5 m ahead, its core before its body, its hands on jointed arms following the rig's targets.
        Golem = Level.Make("Ponamaton", null, new Vector3(0, 1, 4.5f), typeof(Rigidbody), typeof(BoxCollider), typeof(Animator), typeof(NavMeshAgent),
            typeof(ParticleSystem), typeof(EnemyMove), typeof(EnemyAttack), typeof(EnemyWandering));
        Transform t = Golem.transform;
        // Yawed 180°, so its forward, and every local +z offset below, points along world -z.
        t.rotation = Quaternion.Euler(0, 180, 0);
        Rigidbody rb = Golem.GetComponent<Rigidbody>();
        (rb.mass, rb.linearDamping, rb.angularDamping) = (150, 2, 8);
        // Four sources, passed to EnemySounds below in the order voice, working, core, music.
        AudioSource[] s = Enumerable.Range(0, 4).Select(_ => Golem.AddComponent<AudioSource>()).ToArray();
        (Working, Music) = (s[1], s[3]);
        Level.Set(Golem.AddComponent<EnemySounds>(), "voice", s[0], "working", s[1], "core", s[2], "music", s[3], "noises", new AudioClip[1]);
        // Rig targets sit 1.5 m to each side, 1.5 m up and 0.5 m forward in the golem's frame.
        Transform[] rig = { Level.Make("LeftTarget", t, new Vector3(-1.5f, 1.5f, 0.5f)).transform, Level.Make("RightTarget", t, new Vector3(1.5f, 1.5f, 0.5f)).transform };
        Level.Set(Golem.AddComponent<EnemyGrabing>(), "LeftRigTarget", rig[0], "RightRigTarget", rig[1]);
        // One material serves as eyes, emission, decal and face material throughout.
        var mat = new Material(Shader.Find("Lit"));
        Deploy = Level.Make("DeployPoint", null, new Vector3(30, 1, 4.5f)).transform;
        // The deploy point lies 30 m along x from the golem; a grabbed pal is carried toward it.
        Level.Set(Golem.AddComponent<EnemyManager>(), "GOtoDisable", new GameObject[0], "EyesMat", mat, "EmitPartMat", mat, "DecalMat", mat, "DeployPoint", Deploy);
        for (int i = 0; i < 2; i++)
        {
            // Worked for the left arm: the shoulder sits at (-1.5, 2.5, 0) and the hand's (0, -1,
            // 0.5) below it brings the hand back to the target's (-1.5, 1.5, 0.5), while the
            // shoulder keeps its start rotation.
            Transform shoulder = Joint("Shoulder", t, rig[i].localPosition + new Vector3(0, 1, -0.5f));
            // rig[i].name[0] is 'L' or 'R', so the hands are LHand and RHand; each is pickable.
            Transform hand = Joint(rig[i].name[0] + "Hand", shoulder, new Vector3(0, -1, 0.5f), typeof(SphereCollider), typeof(MeshFilter), typeof(PickableObject));
            Hands[i] = Level.Set(hand.gameObject.AddComponent<EnemyHand>(), "TargetPoint", rig[i]);
        }
        // The face hangs 0.5 m in front of a Head joint 2 m up; a test later finds Head by name to
        // switch its gravity.
        Transform face = Level.Make("Face", Joint("Head", t, new Vector3(0, 2, 0)), Vector3.forward * 0.5f).transform;
        Level.Make("EyesTarget", face, Vector3.forward);
        Level.Set(face.gameObject.AddComponent<EnemyFace>(), "Eyes", mat, "HeadTarget", Level.Make("HeadTarget", t, Vector3.forward * 3).transform);
        var at = new Vector3(0, 0, 1.3f);
        // Core and its anchor share the local point (0, 0, 1.3) in front of the body, so the
        // anchor given to EnemyCore marks the core's starting place.
        Core = Level.Make("Core", t, at, typeof(Rigidbody), typeof(SphereCollider), typeof(MeshFilter), typeof(PickableObject)).GetComponent<PickableObject>();
        Level.Set(Core.gameObject.AddComponent<EnemyCore>(), "anchorPoint", Level.Make("CoreAnchor", t, at).transform);

        // Faces[0] is wired as the Rarity face and Faces[1] as the Sweetie face below.
        Faces = new[] { Face(mat), Face(mat) };
        GameObject chimney = Level.Make("Chimney", null, new Vector3(0, 10, 30), typeof(Chimney));
        Smoke = Level.Make("Smoke", chimney.transform, Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        Stool = Level.Make("Stool", null, new Vector3(-5, 0.3f, 0), typeof(Rigidbody), typeof(BoxCollider), typeof(MeshFilter)).GetComponent<Collider>();
        // Kinematic so it stays put; it serves as the other collider in Hit's collisions.
        Stool.attachedRigidbody.isKinematic = true;
        // The cutscene object's one Light fills both HornLight and MainLight.
        GameObject cut = Level.Make("CutScene", null, Vector3.zero, typeof(PlayableDirector), typeof(Light), typeof(AudioSource)), examinables = Level.Make("Examinables", null, Vector3.zero);
        Cut = Level.Set(cut.AddComponent<CutSceneTrigger>(), "ExaminableActors", examinables, "SoftWallObject", Level.Make("SoftWall", null, Vector3.zero),
            "DoorKnob", Level.Make("DoorKnob", null, Vector3.zero), "HornLight", cut.GetComponent<Light>(), "MainLight", cut.GetComponent<Light>(), "Ponamaton", Golem,
            "RarityFace", Faces[0], "SweetieFace", Faces[1], "music", cut.GetComponent<AudioSource>(), "stool", Stool.attachedRigidbody, "whiteScreen", level.WhiteScreen);
        // Only these are switched on, after every field is set; the golem stays hidden until the
        // cutscene or a test turns it on.
        foreach (GameObject g in new[] { Faces[0].gameObject, Faces[1].gameObject, chimney, Stool.gameObject, examinables, cut })
        {
            g.SetActive(true);
        }
    }

    // A body under parent at a local position, joined to the parent's body.
    static Transform Joint(string name, Transform parent, Vector3 at, params Type[] types)
    {
        GameObject g = Level.Make(name, parent, at, [typeof(Rigidbody), typeof(ConfigurableJoint), .. types]);
        // Every parent passed here, the golem or a shoulder, has a Rigidbody for the joint to
        // connect to.
        g.GetComponent<ConfigurableJoint>().connectedBody = parent.GetComponent<Rigidbody>();
        return g.transform;
    }

    static FaceControl Face(Material mat)
    {
        GameObject g = Level.Make("Face", null, Vector3.zero);
        // Each face gets an EyeTarget child 1 m ahead.
        Level.Make("EyeTarget", g.transform, Vector3.forward);
        return Level.Set(g.AddComponent<FaceControl>(), "LeftEye", mat, "RightEye", mat, "EyeLid", mat);
    }

    // The grab animation's event opens the grab, then the first hand meets the pal.
    internal void Grab()
    {
        Golem.SendMessage("GrabEvent", 1);
        // Only the first hand touches the pal.
        Hands[0].SendMessage("OnTriggerEnter", Pal.GetComponent<Collider>());
    }

    // The stool hits the golem's front with this impulse.
    internal void Hit(float impulse) =>
        Golem.SendMessage("OnCollisionEnter", new Collision(Stool, -Vector3.forward, Golem.transform.position + Golem.transform.forward, -Vector3.forward * impulse));

    // The player picks the core ahead, scrolls it toward itself (all the way by default), holds it, and lets go.
    internal static void Pull(float scroll = -120, float hold = 0.5f)
    {
        Mouse.current["leftButton"].Set(1);
        HostLoop.Frame();
        // The pick stays held while scrolling; the default -120 scrolls the core all the way in,
        // while smaller amounts such as -5.5 keep it short of ripping out.
        Mouse.current["scroll"].Set(scroll);
        HostLoop.Run(hold);
        Mouse.current["leftButton"].Set(0);
        // The 2 s after release let the core settle and the golem react before a test asserts.
        HostLoop.Run(2);
    }
}

public class MansionTests : SceneTest
{
    /// <summary>
    /// One level per test, which each test wraps in its own Mansion.
    /// </summary>
    readonly Level level;

    // Built here: field initializers would run before SceneTest's Reset.
    public MansionTests() => level = Level.Build();

    [Fact]
    public void CutFadesToWhitePlaysCutsceneAndItsEndStartsBossFight()
    {
        var m = new Mansion(level);
        HostLoop.Frame();
        foreach (string key in new[] { "c", "u", "t" })
        {
            // Holding c, u and t together starts the cutscene; 1.1 s later the white screen is
            // fully opaque and the camera pivot is off.
            Keyboard.current[key].Set(1);
        }
        HostLoop.Run(1.1f);
        Assert.Equal(1, level.WhiteScreen.color.a);
        Assert.False(level.Pivot.enabled);
        Assert.Equal(PlayState.Playing, m.Cut.GetComponent<PlayableDirector>().state);
        // EndCutscene is set directly, as the timeline's end would set it; on the next frame the
        // boss fight starts.
        HostLoop.Set(m.Cut, "EndCutscene", true);
        HostLoop.Frame();
        Assert.True(m.Golem.activeSelf);
        Assert.True(m.Faces[0].Scaried && m.Faces[1].Scaried);
        Assert.True(m.Pal.GetComponent<PalInDanger>().enabled);
        Assert.False(m.Pal.GetComponent<PalWandering>().enabled);
        Assert.Equal("What is that thing?!", Said(m.Actor));
        // The cutscene's end saves mansion checkpoint 2, the value the next test starts from.
        Assert.Equal(2, PlayerPrefs.GetInt("MansonCheckpoint"));
        Assert.True(m.Smoke.isPlaying);
    }

    [Fact]
    public void AtCheckpointTwoCutsceneEndsAtOnceAndStaysCalmWhenDefeated()
    {
        // With checkpoint 2 and Defeated saved before the build, the cutscene is over within 0.1 s
        // and the golem is there but calm: faces unscared, pal wandering, its collider off.
        PlayerPrefs.SetInt("MansonCheckpoint", 2);
        PlayerPrefs.SetInt("Defeated", 1);
        var m = new Mansion(level);
        HostLoop.Run(0.1f);
        Assert.True(m.Golem.activeSelf);
        Assert.True(m.Smoke.isPlaying);
        Assert.False(m.Faces[0].Scaried);
        Assert.True(m.Pal.GetComponent<PalWandering>().enabled);
        Assert.False(m.Golem.GetComponent<Collider>().enabled);
        Assert.Equal("It's over.", Said(m.Actor));
    }

    [Fact]
    public void GolemGrabsPalOnGrabEventAndCarriesItToDeployPoint()
    {
        var m = new Mansion(level);
        // Turned on directly, skipping the cutscene.
        m.Golem.SetActive(true);
        HostLoop.Run(0.1f);
        Assert.True(m.Golem.GetComponent<Animator>().GetBool("Grab"));
        m.Grab();
        // A hand holds the pal when any of its joints connects to the pal's Bone.
        Predicate<EnemyHand> holdsPal = h => h.GetComponents<ConfigurableJoint>().Any(j => j.connectedBody == m.Pal.Bone);
        Assert.Contains(m.Hands, holdsPal);
        Assert.False(m.Pal.GetComponent<NavMeshAgent>().enabled);
        Assert.False(m.Pal.GetComponent<PalWandering>().enabled);
        Assert.Equal("Let her go!", Said(m.Actor));
        // The deploy point starts 30 m away; within 2 s of the grab the golem is more than 5 m
        // nearer.
        float far = Vector3.Distance(m.Golem.transform.position, m.Deploy.position);
        HostLoop.Run(2);
        Assert.True(Vector3.Distance(m.Golem.transform.position, m.Deploy.position) < far - 5);

        // Sent on to a point, then let go.
        EnemyGrabing grabing = m.Golem.GetComponent<EnemyGrabing>();
        // SendTarget then Drop frees the pal from every hand and turns its agent back on.
        grabing.SendTarget(m.Deploy);
        grabing.Drop();
        HostLoop.Frame();
        Assert.DoesNotContain(m.Hands, holdsPal);
        Assert.True(m.Pal.GetComponent<NavMeshAgent>().enabled);
    }

    [Fact]
    public void GolemStunnedByHardHitsAfterImmunitySaysStun1ThenStunNDropsPalAndRecovers()
    {
        var m = new Mansion(level);
        m.Golem.SetActive(true);
        EnemyManager golem = m.Golem.GetComponent<EnemyManager>();
        NavMeshAgent pal = m.Pal.GetComponent<NavMeshAgent>();
        HostLoop.Run(0.1f);
        m.Grab();
        m.Hit(20);
        HostLoop.Run(2);
        // A 5 impulse two seconds on does not stun; the next 20 does, which frees the pal to
        // wander again.
        m.Hit(5);
        Assert.False(golem.isStun);
        m.Hit(20);
        Assert.True(golem.isStun);
        Assert.Equal("It's stunned!", Said(m.Actor));
        Assert.True(pal.enabled && m.Pal.GetComponent<PalWandering>().enabled);
        // While stunned the working sound plays at half pitch and the music at 0.3 volume; both
        // return to 1 when it wakes about 100 s later.
        Assert.Equal((0.5f, 0.3f), (m.Working.pitch, m.Music.volume));
        HostLoop.Run(100.2f, 0.1f);
        Assert.False(golem.isStun);
        Assert.Equal("It's waking up!", Said(m.Actor));
        Assert.Equal((1f, 1f), (m.Working.pitch, m.Music.volume));

        // After waking, the right-hand blow stops the player's movement, the next grab no longer
        // says "Let her go!", and the second stun has its own line.
        m.Golem.SendMessage("RightAtack", 1);
        m.Hands[1].SendMessage("OnTriggerEnter", level.Player.GetComponent<Collider>());
        Assert.False(level.Move.enabled);
        HostLoop.Frame();
        m.Grab();
        Assert.False(pal.enabled);
        Assert.NotEqual("Let her go!", Said(m.Actor));
        m.Hit(20);
        Assert.Equal("Stunned again!", Said(m.Actor));
    }

    // The golem's blow makes the player's face circle its eyes; when control comes back its lids are lowered for the recover time, then rest.
    [Fact]
    public void GolemBlowMakesPlayerFaceDizzyThenRecover()
    {
        Material eye = new Material(Shader.Find("Lit")), lid = new Material(Shader.Find("Lit"));
        // The face is put on the player's head before the Mansion is built.
        GameObject face = Level.Make("Face", level.Control.Head, Vector3.zero);
        Level.Make("EyeTarget", face.transform, Vector3.forward);
        Level.Set(face.AddComponent<FaceControl>(), "LeftEye", eye, "RightEye", eye, "EyeLid", lid);
        var m = new Mansion(level);
        m.Golem.SetActive(true);
        HostLoop.Run(0.1f);
        m.Golem.SendMessage("RightAtack", 1);
        m.Hands[1].SendMessage("OnTriggerEnter", level.Player.GetComponent<Collider>());
        HostLoop.Run(1);
        // Dizzy, the eye texture offset circles at radius 0.05.
        Assert.Equal(0.05f, eye.mainTextureOffset.magnitude, 3);
        HostLoop.Run(1.6f);
        // 2.6 s after the blow control is back, the eyes are centred and the lid offset is 0.06; 5
        // s later the lid is at 0 again.
        Assert.True(level.Move.enabled);
        Assert.Equal(Vector2.zero, eye.mainTextureOffset);
        Assert.Equal(0.06f, lid.mainTextureOffset.y, 3);
        HostLoop.Run(5);
        Assert.Equal(0, lid.mainTextureOffset.y);
    }

    // The first pull, begun as the grab reaches out, holds the core short of the rip distance until its stability is worn away: the golem
    // turns to attack and its rig stops reaching for the pal. The next pull starts from full stability. Joints don't hold in the stand-in,
    // so the head's gravity is off until the golem shatters.
    [Fact]
    public void GolemCorePulledThreeTimesShutsItDownAndCalmsFaces()
    {
        var m = new Mansion(level);
        Rigidbody head = m.Golem.transform.Find("Head").GetComponent<Rigidbody>();
        // Off here and turned on again by the shattering, which the end of the test checks.
        head.useGravity = false;
        m.Golem.SetActive(true);
        m.Faces[0].Scaried = true;
        HostLoop.Run(0.1f);
        // The Grabing event starts the reach before the first pull.
        m.Golem.SendMessage("Grabing", 1);
        // A short scroll of -5.5 held 3.8 s wears the stability down without ripping the core out;
        // the core ends unheld.
        Mansion.Pull(-5.5f, 3.8f);
        Assert.Equal("Its core came loose!", Said(m.Actor));
        Assert.False(m.Core.isPicked());
        Transform rig = m.Golem.transform.Find("LeftTarget");
        // Reset to zero, the rig target stays there on the next frame, so it no longer reaches for
        // the pal.
        rig.localPosition = Vector3.zero;
        HostLoop.Frame();
        Assert.Equal(Vector3.zero, rig.localPosition);
        // A second short pull still only loosens the core, since stability was full again.
        Mansion.Pull(-4, 1);
        Assert.Equal("Its core came loose!", Said(m.Actor));
        // Each full pull gets further: the third says the core is almost out, the fourth ends the
        // fight and saves Defeated as 1.
        Mansion.Pull();
        Assert.Equal("The core is almost out!", Said(m.Actor));
        Assert.False(PlayerPrefs.HasKey("Defeated"));
        Mansion.Pull();
        Assert.Equal("It's over.", Said(m.Actor));
        Assert.Equal(1, PlayerPrefs.GetInt("Defeated"));
        Assert.True(head.useGravity);
        // The fight's end calms the face the test had scared.
        Assert.False(m.Faces[0].Scaried);
    }
}
