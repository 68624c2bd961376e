/*
 * Tests for small scene tools: eye and lid material offsets on faces, the golem's face and neck
 * joint, mansion emission by player distance, river sound placement, followers, lookers, height
 * keeping, rich-text building and the hover body. Each test builds its own objects with
 * SceneTest.Add on the reset scene; no Level is built. The helpers add child points, a ground slab
 * and materials, compare positions within a tolerance, and read private fields by reflection. Each
 * test instance gets three fresh materials that Face hands to a face as its left eye, right eye
 * and lid, so assertions read the texture offsets and scales the face writes to them.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ToolTests : SceneTest
{
    /// <summary>
    /// The world position is set before parenting, and SetParent keeps world positions by default,
    /// so the point stays at pos; a null parent leaves it at the root.
    /// </summary>
    internal static Transform Child(Transform parent, Vector3 pos)
    {
        var t = new GameObject("point").transform;
        t.position = pos;
        t.SetParent(parent);
        return t;
    }

    /// <summary>
    /// The 1-unit-thick slab is centred half a unit below top, so its upper face lies at y = top;
    /// Ground(1.5f) centres it at y = 1.
    /// </summary>
    internal static void Ground(float top) => Add<BoxCollider>(Vector3.down * 0.5f + Vector3.up * top, "size", new Vector3(200, 1, 200));

    internal static Material Mat() => new Material(Shader.Find("Lit"));

    internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Reads a non-public instance field; used for the text maker's Result and MakeIT.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    Material left = Mat(), right = Mat(), lid = Mat();

    T Face<T>(Vector3 target, params object[] fields) where T : Component
    {
        // The caller's fields come first, then the three materials; the child point added next
        // marks the target that the eye offsets are asserted against.
        T face = Add<T>(Vector3.zero, [.. fields, "LeftEye", left, "RightEye", right, "EyeLid", lid]);
        Child(face.transform, target);
        return face;
    }

    [Fact]
    public void FaceEyesFollowTargetAndBlink()
    {
        Face<FaceControl>(Vector3.right);
        HostLoop.Frame();
        // A target straight to the right shifts the right eye's texture by 0.05 along x.
        Assert.Equal(new Vector2(0.05f, 0), right.mainTextureOffset);
        // After 3.1 s the lid is mid-blink at 0.14, and 0.5 s later it is open again at 0.
        HostLoop.Run(3.1f);
        Assert.Equal(0.14f, lid.mainTextureOffset.y, 3);
        HostLoop.Run(0.5f);
        Assert.Equal(0, lid.mainTextureOffset.y);
    }

    [Fact]
    public void ScaredFaceNarrowsEyes()
    {
        Face<FaceControl>(Vector3.right, "Scaried", true);
        HostLoop.Run(5);
        // After 5 s the scared eye's texture is scaled about 2x and offset to about (-0.36,
        // -0.45).
        Near(Vector2.one * 2, right.mainTextureScale, 0.05f);
        Near(new Vector2(-0.36f, -0.45f), right.mainTextureOffset);
    }

    [Fact]
    public void DizzyEyesCircleAndRecoveryLowersLids()
    {
        FaceControl face = Face<FaceControl>(Vector3.right);
        face.SendMessage("MakeDizzyEyes");
        HostLoop.Run(1);
        // Dizzy eyes circle with radius 0.05, and the left eye's y mirrors the right's.
        Assert.Equal(0.05f, right.mainTextureOffset.magnitude, 3);
        Assert.Equal(-right.mainTextureOffset.y, left.mainTextureOffset.y);
        face.SendMessage("StartRecover", 2f);
        HostLoop.Run(0.5f);
        // 0.5 s into a 2 s recovery, the lid sits at 0.06 and the eye follows the target to the
        // right again.
        Assert.Equal(0.06f, lid.mainTextureOffset.y, 3);
        Assert.Equal(new Vector2(0.05f, 0), right.mainTextureOffset);
    }

    [Fact]
    public void TestFaceEyesFollowTargetAndBlink()
    {
        // A target at (1, 1, 0) gives each eye its own offset, and the lid reads 0.195 at 3.3 s.
        Face<FaceTest>(new Vector3(1, 1, 0));
        HostLoop.Run(3.3f);
        Assert.Equal(new Vector2(0.045f, 0.065f), right.mainTextureOffset);
        Assert.Equal(new Vector2(0.06f, 0.07f), left.mainTextureOffset);
        Assert.Equal(0.195f, lid.mainTextureOffset.y, 3);
        HostLoop.Run(0.6f);
        Assert.Equal(0, lid.mainTextureOffset.y);
    }

    [Fact]
    public void GolemFaceFollowsTargetAndStunSpinsIt()
    {
        var body = Add<Rigidbody>(Vector3.zero);
        var neck = Add<ConfigurableJoint>(Vector3.up, typeof(Rigidbody), "connectedBody", body, "slerpDrive", new JointDrive { positionSpring = 100 });
        // The stand-in's joints only keep their settings: without gravity the neck stays on the body, which has no ground here.
        body.useGravity = neck.GetComponent<Rigidbody>().useGravity = false;
        Transform head = Child(body.transform, Vector3.forward), follow = Child(null, new Vector3(5, 1, 0));
        var face = Add<EnemyFace>(Vector3.up, "Eyes", left, "HeadTarget", head);
        face.transform.SetParent(neck.transform);
        Child(face.transform, Vector3.up + Vector3.forward);
        HostLoop.Frame();
        face.SetFollowTarget(follow);
        HostLoop.Frame();
        // After SetFollowTarget and one frame, the head point is moved onto the followed point at
        // (5, 1, 0).
        Assert.Equal(follow.position, head.position);
        Assert.Equal(new Vector2(0.1f, 0), left.mainTextureOffset);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, -90, 0), neck.targetRotation) < 1);
        face.StunHead(1);
        HostLoop.Frame();
        // A stun drops the neck's spring to 0 and spins the neck; after 1.1 s the spring is back
        // at 100.
        Assert.Equal(0, neck.slerpDrive.positionSpring);
        Assert.True(left.mainTextureOffset.y > 0 && neck.GetComponent<Rigidbody>().angularVelocity.magnitude > 0);
        HostLoop.Run(1.1f);
        Assert.Equal(100, neck.slerpDrive.positionSpring);
    }

    [Fact]
    public void MansionGlowsWithPlayerDistance()
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(30, 0, 0);
        Add<MansionLightController>(Vector3.zero, "mansionMaterial", left);
        HostLoop.Frame();
        Assert.True(left.IsKeywordEnabled("_EMISSION"));
        // At 30 units, red emission is 0.75 x 2^5.5, about 33.9; at 10 units it is 0.75 x 2 = 1.5.
        Assert.Equal(0.75f * Mathf.Pow(2, 5.5f), left.GetColor("_EmissionColor").r, 2);
        player.transform.position = new Vector3(10, 0, 0);
        HostLoop.Frame();
        Assert.Equal(0.75f * 2, left.GetColor("_EmissionColor").r, 2);
    }

    [Fact]
    public void RiverSoundStandsAtNearestPathPoint()
    {
        var player = Add<PlayerControl>(new Vector3(4, 0, 3));
        var source = Add<AudioSource>(Vector3.zero);
        Transform[] path = { Child(null, Vector3.zero), Child(null, new Vector3(10, 0, 0)), Child(null, new Vector3(10, 0, 10)) };
        Add<SplineRiverSound>(Vector3.zero, "riverPath", path, "riverSource", source);
        HostLoop.Frame();
        // The path runs (0,0,0) to (10,0,0) to (10,0,10); the player at (4,0,3) is nearest to
        // (4,0,0) on the first leg, and at (12,0,14) nearest to the end (10,0,10).
        Near(new Vector3(4, 0, 0), source.transform.position);
        player.transform.position = new Vector3(12, 0, 14);
        HostLoop.Frame();
        Near(new Vector3(10, 0, 10), source.transform.position);
    }

    [Fact]
    public void FollowerKeepsOffsetAndRotation()
    {
        Transform target = Child(null, Vector3.zero);
        var follower = Add<FollowObject>(Vector3.up * 2, "FollowTo", target, "keepOffset", true, "andRotation", true);
        HostLoop.Frame();
        target.position = new Vector3(5, 0, 0);
        target.rotation = Quaternion.Euler(0, 90, 0);
        HostLoop.Run(0.1f);
        // The offset of 2 up is kept; a 90-degree yaw leaves an up offset unchanged, so the
        // follower ends at (5, 2, 0).
        Near(new Vector3(5, 2, 0), follower.transform.position);
        Assert.True(target.rotation == follower.transform.rotation);
    }

    [Fact]
    public void LookersFacePlayerAndScaleForCamera()
    {
        Add<PlayerControl>(new Vector3(0, 0, 10));
        Add<Camera>(new Vector3(67, 0, 0)).tag = "MainCamera";
        var atPlayer = Add<LookAtIt>(Vector3.zero);
        var atCamera = Add<LookAtIt>(Vector3.zero, "ForCamera", true);
        HostLoop.Frame();
        Near(Vector3.forward, atPlayer.transform.forward);
        Near(Vector3.right, atCamera.transform.forward);
        // The player lies along +z and the camera along +x from the origin; the camera looker, 67
        // units away, is scaled to 5.
        Near(Vector3.one * 5, atCamera.transform.localScale);
    }

    [Fact]
    public void KeeperHoldsHeightOverGround()
    {
        Ground(0);
        Transform root = Child(null, Vector3.up * 5);
        var keeper = Add<KeepPosition>(Vector3.up * 2);
        keeper.transform.SetParent(root);
        HostLoop.Frame();
        Ground(1.5f);
        // A second slab raises the ground's top to 1.5, and the keeper moves from 2 to 3.5,
        // holding 2 units above it.
        HostLoop.Run(2);
        Near(Vector3.up * 3.5f, keeper.transform.position);
    }

    [Fact]
    public void StyledTextMakesRichTextAndResets()
    {
        var maker = Add<StyliishTextMaker>(Vector3.zero, "MainText", "Hi", "Bold", true, "Italic", true, "Size", 20, "TextColor", Color.red, "MakeIT", true);
        HostLoop.Frame();
        // Tags nest with color outermost, then size, italic and bold; MakeIT is cleared once the
        // result is made.
        Assert.Equal("<color=#FF0000><size=20><i><b>Hi</b></i></size></color>", Field(maker, "Result"));
        Assert.False((bool)Field(maker, "MakeIT"));
    }

    // Its four points' lift (UpForce at its start height) is set for its mass of 1; a jump comes back.
    [Fact]
    public void HoverTestHoldsHeightAndAxesPushAndTurnBody()
    {
        Ground(0);
        Add<Camera>(new Vector3(0, 3, -10)).tag = "MainCamera";
        // Four points each giving 9.81 / 4 sum to 9.81, matching gravity on the body's mass of 1.
        var body = Add<HoverTest>(Vector3.up, typeof(Rigidbody), "UpForce", 9.81f / 4).GetComponent<Rigidbody>();
        HostLoop.Run(3);
        Assert.InRange(body.position.y, 0.95f, 1.05f);
        Keyboard.current["w"].Set(1);
        Keyboard.current["d"].Set(1);
        HostLoop.Run(0.5f);
        Vector3 v = body.linearVelocity;
        Assert.True(v.x > 0 && v.z > 0, v.ToString());
        Assert.InRange(body.position.y, 0.95f, 1.05f);
        // W and D together push toward +x and +z and turn the body 20 to 45 degrees while it stays
        // upright.
        Assert.InRange(body.rotation.eulerAngles.y, 20, 45);
        Near(Vector3.up, body.transform.up);
        body.linearVelocity += Vector3.up * 4;
        HostLoop.Run(3);
        Assert.InRange(body.position.y, 0, 3);
    }
}
