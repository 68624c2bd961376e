using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PlayerTests : SceneTest
{
    readonly Level l;

    public PlayerTests()
    {
        l = Level.Build();
    }

    /// <summary>
    /// Horizontal length only: (3, 7, 4) gives 5.
    /// </summary>
    static float Flat(Vector3 v) => new Vector3(v.x, 0, v.z).magnitude;

    /// <summary>
    /// Names ending in Button, and "scroll", are mouse controls; the rest are keys. A value stays
    /// held until it is set again.
    /// </summary>
    static void Hold(string key, float value = 1) => (key.EndsWith("Button") || key == "scroll" ? Mouse.current[key] : Keyboard.current[key]).Set(value);

    // Movement (and the head's eyes): W pushes the body along the camera's direction, the hover lifts it back, the hooves step along (the rig riding them),
    // the pivot follows, Run gallops.
    [Fact]
    public void MovesTurnsAndGallops()
    {
        var target = new GameObject("Target").transform;
        // The target lies about 10 to the -x side, so the head's forward should turn to -x.
        target.position = new Vector3(-10, 1.6f, 0.9f);
        l.Control.TargetForEyes = target;
        var rig = new GameObject("Rig");
        // Kept inactive until its hooves are set, so the rig starts with them.
        rig.SetActive(false);
        rig.transform.SetParent(l.Player.transform, false);
        rig.transform.localPosition = Vector3.up * 0.5f;
        HostLoop.Set(rig.AddComponent<HoppingRig>(), "Hooves", l.Hooves.Hooves.Select(h => h.transform).ToArray());
        rig.SetActive(true);
        HostLoop.Run(1);
        Assert.True(Vector3.Angle(l.Control.Head.forward, -Vector3.right) < 5);

        l.Body.position = new Vector3(0, 0.6f, 0);
        // With the pivot yawed 90°, W pushes along +x.
        l.Pivot.transform.rotation = Quaternion.Euler(0, 90, 0);
        Hold("w");
        HostLoop.Run(3);
        Assert.InRange(l.Body.rotation.eulerAngles.y, 85, 95);
        Assert.True(l.Body.position.x > 5);
        Assert.InRange(l.Body.position.y, 0.9f, 1.5f);
        Assert.All(l.Hooves.Hooves, h => Assert.True(Flat(h.transform.position - l.Body.position) < 1.5f));
        Assert.True(Flat(l.Pivot.transform.position - l.Body.position) < 1.5f);
        Assert.InRange(Flat(l.Body.linearVelocity), 3, 6);
        // The rig rides 1.5 above the hooves' average height, checked to two decimals.
        Assert.Equal(1.5f, rig.transform.position.y - l.Hooves.Hooves.Average(h => h.transform.position.y), 2);

        // W is still held; Shift adds the gallop.
        Hold("leftShift");
        HostLoop.Run(2);
        Assert.True(Flat(l.Body.linearVelocity) > 6);
    }

    // Moves the mouse by dx each frame, for that many frames.
    internal static void Look(float dx, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Mouse.current["delta/x"].Set(dx);
            HostLoop.Frame();
        }
    }

    // Look: the mouse moved right turns the camera right; W then walks that way; Pick takes the crate on that side, which follows the aim.
    [Fact]
    public void LookTurnsCameraForWalkAndAim()
    {
        // Ten frames of 10 mouse units turn the pivot 15°, which is 0.15° per unit.
        Look(10, 10);
        Assert.Equal(15, l.Pivot.transform.rotation.eulerAngles.y, 1);
        Hold("w");
        HostLoop.Run(0.5f);
        // Released so the pick below happens with the body still.
        Hold("w", 0);
        Assert.InRange(l.Body.rotation.eulerAngles.y, 5, 20);
        Assert.True(l.Body.position.x > 0.1f && l.Body.position.z > 0.5f);
        Hold("leftButton");
        HostLoop.Frame();
        // With the body turned right, Pick takes crate 1, not crate 0.
        Assert.True(l.Pickables[1].isPicked() && !l.Pickables[0].isPicked());
        Look(10, 30);
        HostLoop.Run(1);
        Assert.True(l.Pickables[1].transform.position.x > 4, l.Pickables[1].transform.position.ToString());
    }

    // The floor follower: a part under the body turns its up to the slope beneath it.
    [Fact]
    public void FloorFollowerTiltsToSlope()
    {
        Transform slope = Add<BoxCollider>(new Vector3(50, 0.5f, 0), "size", new Vector3(4, 1, 4)).transform;
        slope.rotation = Quaternion.Euler(20, 0, 0);
        FollowingFloor floor = Add<FollowingFloor>(new Vector3(50, 1.5f, 0));
        HostLoop.Run(1);
        Assert.True(Vector3.Angle(floor.transform.up, slope.up) < 1);
    }

    // Levitation (and the selection copies under the crate): Pick takes a crate ahead, which follows the aim with its line while the pivot leans to it;
    // letting go drops it.
    [Fact]
    public void PickFollowsAimAndDrops()
    {
        HostLoop.Frame();
        PickableObject crate = l.Pickables[0];
        // The children are always in this order. When idle, only the Selection copy is active.
        Assert.Equal(new[] { "Selection", "Selected", "Picked", "Adopted", "Ripple" }, crate.transform.Cast<Transform>().Select(t => t.name));
        Assert.Equal(new[] { true, false, false, false, false }, crate.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));

        Hold("leftButton");
        HostLoop.Run(0.5f);
        crate = l.Pickables.Single(p => p.isPicked());
        // While picked, Selection, Picked, Adopted and Ripple are on; Selected stays off.
        Assert.Equal(new[] { true, false, true, true, true }, crate.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));
        Assert.True(l.Pivot.transform.position.z > 0.5f);

        // Yawing the camera pivot to +x carries the crate there.
        l.Pivot.transform.rotation = Quaternion.Euler(0, 90, 0);
        HostLoop.Run(2);
        Assert.True(crate.transform.position.x > 3);
        Assert.True(crate.GetComponent<LineRenderer>().enabled);

        Hold("leftButton", 0);
        HostLoop.Frame();
        Assert.False(crate.isPicked());
        Assert.Equal(new[] { true, false, false, false, false }, crate.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));
        Assert.False(crate.GetComponent<LineRenderer>().enabled);
    }

    // Select highlights (ring on), Pick while selecting takes that one; scroll pushes it, yaw turns it, Select locks it; F throws it.
    [Fact]
    public void SelectPickScrollYawLockThrow()
    {
        HostLoop.Frame();
        Hold("rightButton");
        HostLoop.Frame();
        // Exactly one crate is Selected, and its Selection copy is hidden.
        PickableObject crate = l.Pickables.Single(p => p.transform.Find("Selected").gameObject.activeSelf);
        Assert.False(crate.transform.Find("Selection").gameObject.activeSelf);
        Assert.True(l.Ring.enabled);

        Hold("leftButton");
        HostLoop.Frame();
        Assert.True(crate.isPicked());
        // Releasing Select keeps the pick but turns the ring off.
        Hold("rightButton", 0);
        HostLoop.Frame();
        Assert.False(l.Ring.enabled);

        float before = Flat(crate.transform.position - l.Body.position);
        for (int i = 0; i < 10; i++)
        {
            Hold("scroll");
            HostLoop.Frame();
        }
        Hold("e");
        HostLoop.Run(1);
        Assert.True(Flat(crate.transform.position - l.Body.position) > before + 1);
        Assert.True(crate.GetComponent<Rigidbody>().angularVelocity.y > 0.5f);
        Hold("e", 0);

        // Select again while holding locks the crate.
        Hold("rightButton");
        HostLoop.Frame();
        Assert.True(crate.isLocked());

        Hold("f");
        HostLoop.Frame();
        Assert.False(crate.isPicked());
        Assert.True(crate.GetComponent<Rigidbody>().linearVelocity.magnitude > 20);
    }

    // Pick skips a crate behind a wall for the next one; a picked crate hitting the player makes it say "Ouch" and drops.
    [Fact]
    public void PickSkipsBlockedAndOuchDrops()
    {
        // The wall at z 3 stands between the body and crate 0 at z 5, so crate 1 is picked
        // instead.
        l.Pickables[0].transform.position = new Vector3(0, 0.3f, 5);
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0, 0.5f, 3);
        wall.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1, 0.2f);
        HostLoop.Frame();
        Hold("leftButton");
        HostLoop.Frame();
        Assert.True(l.Pickables[1].isPicked());
        Assert.False(l.Pickables[0].isPicked());

        // A collision with the player's collider, as if the held crate flew into it.
        l.Pickables[1].SendMessage("OnCollisionEnter", new Collision(l.Player.GetComponent<Collider>(), Vector3.zero, l.Body.position));
        Assert.False(l.Pickables[1].isPicked());
        Assert.Equal("Ouch!", l.Speech.GetComponent<TMP_Text>().text);
    }
}
