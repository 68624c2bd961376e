/*
 * Builds the first level in code the way a loaded scene would. Make creates each root GameObject
 * inactive, then components are added and their serialized fields filled by name through Set
 * (HostLoop.Set). The roots are switched on together at the end, so every script's Awake and
 * OnEnable already see their references. The Canvas is activated early, before AddActor looks it
 * up, and AddActor repeats the same inactive, wire, activate order on its own objects.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

// The first level as its scene would hold it, built from the game's classes: objects inactive, components added,
// serialized fields set (HostLoop.Set), then activated. It runs no frames.
public class Level
{
    public GameObject Player, PauseScreen, Ground;
    public Rigidbody Body;
    public PlayerControl Control;
    public PlayerMove Move;
    public HoovesManager Hooves;
    public LevitationCtrl Levitation;
    public RagdollControl Ragdoll;
    public SnowLevelPlayerActor Actor;
    public Speech Speech;
    public Camera Camera;
    public CameraPivotCtrl Pivot;
    public Canvas Canvas;
    public Image Ring, WhiteScreen;
    public GameInitializer Initializer;
    /// <summary>
    /// Fixed at three: Build activates Checkpoints[0] to [2] by index, so a new length also needs
    /// that activation list changed.
    /// </summary>
    public Checkpoint[] Checkpoints = new Checkpoint[3];
    public MenuManager Menu;
    public Slider Slider;
    public Toggle Toggle;
    public PickableObject[] Pickables = new PickableObject[2];

    /// <summary>
    /// Spawn height of the player and the checkpoints. Hooves sit at -Height below the player, so
    /// at spawn y 1 they are at world y 0, the ground's top face.
    /// </summary>
    const float Height = 1f;
    /// <summary>
    /// Default is layer 0, the layer a new GameObject such as the ground keeps, so this mask is 1;
    /// the player and checkpoints on layer 2 fall outside it.
    /// </summary>
    static readonly LayerMask GroundMask = LayerMask.GetMask("Default");

    public static Level Build()
    {
        var l = new Level();
        GameObject canvas = Make("Canvas", null, Vector3.zero);
        l.Canvas = canvas.AddComponent<Canvas>();
        l.Ring = Make("Ring", canvas.transform, Vector3.zero).AddComponent<Image>();
        l.WhiteScreen = Make("WhiteScreen", canvas.transform, Vector3.zero).AddComponent<Image>();
        l.PauseScreen = Make("PauseScreen", canvas.transform, Vector3.zero);
        // Make does not deactivate a child, so the pause screen is hidden explicitly and stays
        // hidden after the Canvas is switched on.
        l.PauseScreen.SetActive(false);
        l.Slider = Make("Sensitivity", l.PauseScreen.transform, Vector3.zero).AddComponent<Slider>();
        l.Toggle = Make("AutoScroll", l.PauseScreen.transform, Vector3.zero).AddComponent<Toggle>();
        // Switched on before AddActor runs, so its Canvas lookup, which skips inactive objects by
        // default, finds this Canvas for the speech box.
        canvas.SetActive(true);

        for (int i = 0; i < l.Checkpoints.Length; i++)
        {
            // Checkpoints stand at z 0, 20 and 40, one unit up; number 0 shares the player's spawn
            // point.
            GameObject c = Make("Checkpoint " + i, null, new Vector3(0, Height, i * 20));
            c.layer = 2;
            c.AddComponent<BoxCollider>().isTrigger = true;
            l.Checkpoints[i] = c.AddComponent<Checkpoint>();
            l.Checkpoints[i].checkpointID = i;
        }

        l.Ground = Make("Ground", null, new Vector3(0, -0.5f, 0));
        // A 400 by 1 by 400 slab centred at y -0.5, so its top face lies at y 0.
        l.Ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);

        // The player: on "Ignore Raycast" so the hover and hoof rays (masked to the ground's layer) never meet its own body.
        GameObject p = l.Player = Make("Player", null, new Vector3(0, Height, 0));
        p.tag = "Player";
        p.layer = 2;
        l.Body = p.AddComponent<Rigidbody>();
        l.Body.mass = 50;
        l.Body.linearDamping = 2;
        l.Body.angularDamping = 10;
        l.Body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        p.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 1.6f);
        l.Control = p.AddComponent<PlayerControl>();
        l.Control.Head = Make("Head", p.transform, new Vector3(0, 0.6f, 0.9f)).transform;
        l.Move = Add<PlayerMove>(p, "mask", GroundMask);
        l.Hooves = p.AddComponent<HoovesManager>();
        l.Hooves.Hooves = new[] { Hoof(p, "BackRight", 0.5f, -0.5f), Hoof(p, "BackLeft", -0.5f, -0.5f), Hoof(p, "FrontLeft", -0.5f, 0.5f), Hoof(p, "FrontRight", 0.5f, 0.5f) };
        GameObject horn = Make("Horn", l.Control.Head, new Vector3(0, 0.3f, 0.2f));
        horn.AddComponent<AudioSource>();
        l.Levitation = Add<LevitationCtrl>(p, "Horn", horn);
        l.Ragdoll = p.AddComponent<RagdollControl>();
        l.Actor = AddActor<SnowLevelPlayerActor>(p.transform, out l.Speech);

        GameObject pivot = Make("CameraPivot", null, p.transform.position);
        l.Pivot = pivot.AddComponent<CameraPivotCtrl>();
        GameObject cam = Make("Main Camera", pivot.transform, new Vector3(0, 3, -6));
        cam.tag = "MainCamera";
        cam.transform.localRotation = Quaternion.Euler(15, 0, 0);
        l.Camera = cam.AddComponent<Camera>();
        cam.AddComponent<UniversalAdditionalCameraData>();
        Make("NoPostCamera", cam.transform, Vector3.zero).AddComponent<Camera>().enabled = false;

        for (int i = 0; i < l.Pickables.Length; i++)
        {
            GameObject g = Make("Crate " + i, null, new Vector3(i * 3 - 1.5f, 0.3f, 5));
            g.AddComponent<Rigidbody>().linearDamping = 2;
            g.AddComponent<BoxCollider>().size = Vector3.one * 0.6f;
            g.AddComponent<MeshFilter>().mesh = new Mesh();
            l.Pickables[i] = g.AddComponent<PickableObject>();
        }

        l.Initializer = Add<GameInitializer>(Make("GameInitializer", null, Vector3.zero), "PlayerRB", l.Body, "whiteScreen", l.WhiteScreen);
        l.Menu = Add<MenuManager>(Make("MenuManager", null, Vector3.zero), "PauseScreen", l.PauseScreen, "SensitivitySlider", l.Slider, "AutoScrollToggle", l.Toggle);
        // Set before the listener is added, so this starting value does not reach SetSensitivity
        // or PlayerPrefs.
        l.Slider.value = 1;
        l.Slider.onValueChanged.AddListener(l.Pivot.SetSensitivity);

        // Every root that Make left inactive must be listed here or it never wakes; Awake and
        // OnEnable run in this list's order.
        foreach (Component c in new Component[] { l.Checkpoints[0], l.Checkpoints[1], l.Checkpoints[2], l.Ground.transform, p.transform, pivot.transform, l.Pickables[0], l.Pickables[1], l.Initializer, l.Menu })
        {
            c.gameObject.SetActive(true);
        }
        return l;
    }

    // A speech box (on the Canvas, if any) and an actor of type T on a new child of parent, wired.
    public static T AddActor<T>(Transform parent) where T : Actor => AddActor<T>(parent, out _);

    static T AddActor<T>(Transform parent, out Speech speech) where T : Actor
    {
        // With no active Canvas the box becomes a root and Make deactivates it; the SetActive
        // below switches it on either way.
        GameObject box = Make("Speech", Object.FindAnyObjectByType<Canvas>()?.transform, Vector3.zero);
        box.SetActive(false);
        // Speech's Awake fetches these two components, so they are added while the box is still
        // inactive.
        box.AddComponent<TextMeshProUGUI>();
        box.AddComponent<TextLanguages>();
        speech = box.AddComponent<Speech>();
        GameObject g = Make(typeof(T).Name, parent, Vector3.zero);
        g.SetActive(false);
        T actor = Add<T>(g, "speech", speech);
        // The box wakes first and loads its lines before the actor that holds it as its speech is
        // activated.
        box.SetActive(true);
        g.SetActive(true);
        return actor;
    }

    static HoofControl Hoof(GameObject player, string name, float x, float z)
    {
        GameObject g = Make(name, player.transform, new Vector3(x, -Height, z));
        TwoBoneIKConstraint ik = g.AddComponent<TwoBoneIKConstraint>();
        ik.data.tip = g.transform;
        return Add<HoofControl>(g, "mask", GroundMask, "TwoBoneIK", ik);
    }

    // A new GameObject under parent at a local position, with components of the given types; a root is made inactive until the level is built.
    public static GameObject Make(string name, Transform parent, Vector3 at, params System.Type[] components)
    {
        var g = new GameObject(name);
        if (parent == null)
        {
            g.SetActive(false);
        }
        g.transform.SetParent(parent, false);
        g.transform.localPosition = at;
        foreach (System.Type t in components)
        {
            g.AddComponent(t);
        }
        return g;
    }

    // The scene's serialization: adds a component and sets its fields (name, value pairs).
    static T Add<T>(GameObject g, params object[] fields) where T : Component => Set(g.AddComponent<T>(), fields);

    // Sets c's fields from name, value pairs.
    public static T Set<T>(T c, params object[] fields)
    {
        // Fields come as name, value pairs: each name must be a string, and HostLoop.Set throws
        // for a field the component lacks.
        for (int i = 0; i < fields.Length; i += 2)
        {
            HostLoop.Set(c, (string)fields[i], fields[i + 1]);
        }
        return c;
    }
}
