using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DialogueTests : SceneTest
{
    /// <summary>
    /// A tagged rigid body whose collider the trigger receives, for entries by something other than
    /// the level's player.
    /// </summary>
    static Collider Body(string tag)
    {
        var g = new GameObject(tag);
        g.tag = tag;
        g.AddComponent<Rigidbody>();
        return g.AddComponent<BoxCollider>();
    }

    // Dialogue: lines in the current language, on by themselves with auto-scroll, a line's action (SignTest's "stop" starts NPCTest's "Hey"),
    // the end of NPCTest's "First" sets SignTest.test so the sign no longer calls.
    [Fact]
    public void ConversationsChain()
    {
        Level l = Level.Build();
        var npc = Level.AddActor<NPCTest>(null);
        var sign = Level.AddActor<SignTest>(null);
        Collider player = l.Player.GetComponent<Collider>();
        HostLoop.Frame();
        // Set after the first frame, since the menu's start restores it from saved settings.
        Speech.isAutoScrollEnabled = true;

        sign.SendMessage("OnTriggerEnter", player);
        Assert.Equal("The sign says:", Said(sign));
        l.Menu.SwitchLanguage(1);
        Assert.Equal("На табличке написано:", Said(sign));
        // Just past the sign's 3 s line, auto-scroll reaches "stop", whose action starts the NPC's
        // "Hey".
        HostLoop.Run(3.1f);
        Assert.Equal("СТОП.", Said(sign));
        Assert.Equal("Эй!", Said(npc));
        l.Menu.SwitchLanguage(0);
        Assert.Equal("Hey!", Said(npc));

        npc.SendMessage("OnTriggerEnter", player);
        Assert.Equal("Hello!", Said(npc));
        // By 6.1 s the NPC's conversation has ended, which sets sign.test, so entering the sign
        // again starts nothing.
        HostLoop.Run(6.1f);
        Assert.Equal("", Said(npc));
        Assert.True(sign.test);
        sign.SendMessage("OnTriggerEnter", player);
        HostLoop.Run(3.1f);
        Assert.Equal("", Said(npc));
    }

    // Without auto-scroll a line waits for the read-on key (Space); the last one ends the conversation.
    [Fact]
    public void ReadOnKeyWithoutAutoScroll()
    {
        var actor = Level.AddActor<MansonFirstPlayerActor>(null);
        HostLoop.Frame();
        Speech.isAutoScrollEnabled = false;
        actor.StartConversation("Core1");
        // Without auto-scroll the line still stands after 5 s.
        HostLoop.Run(5);
        Assert.Equal("Its core came loose!", Said(actor));
        foreach (string line in new[] { "Once more!", "" })
        {
            // Down for one frame, then up, so each pass is one fresh press.
            Keyboard.current["space"].Set(1);
            HostLoop.Frame();
            Keyboard.current["space"].Set(0);
            HostLoop.Frame();
            Assert.Equal(line, Said(actor));
        }
    }

    // A short speech shows for its time; the burned-match speech is one of three, at random, for 2 s.
    [Fact]
    public void ShortSpeechesLastTheirTime()
    {
        var actor = Level.AddActor<MansonFirstPlayerActor>(null);
        HostLoop.Frame();
        actor.ShowShortSpeech("Awake", 1);
        HostLoop.Run(0.9f);
        Assert.Equal("It's waking up!", Said(actor));
        HostLoop.Run(0.2f);
        Assert.Equal("", Said(actor));

        var seen = new HashSet<string>();
        // If the three speeches are equally likely, 30 draws all miss one with odds near 3 ×
        // (2/3)^30 ≈ 1.6e-5.
        for (int i = 0; i < 30; i++)
        {
            actor.RandomMatchBurnedSpeech();
            seen.Add(Said(actor));
        }
        Assert.Equal(3, seen.Count);
        // All draws fall in one frame, so 2 s from then the last one clears.
        HostLoop.Run(1.9f);
        Assert.NotEqual("", Said(actor));
        HostLoop.Run(0.2f);
        Assert.Equal("", Said(actor));
    }

    // A picked door knob says "Locked" for 1 s; the last one starts "TheEnd".
    [Fact]
    public void DoorKnob()
    {
        Level l = Level.Build();
        var actor = Level.AddActor<MansonFirstPlayerActor>(l.Player.transform);
        // Moved out of the way so the pick lands on the first pickable, which carries the knob
        // trigger.
        l.Pickables[1].transform.position = new Vector3(0, 0.3f, -50);
        var knob = l.Pickables[0].gameObject.AddComponent<DoorKnobSpeechTrigger>();
        HostLoop.Frame();
        Mouse.current["leftButton"].Set(1);
        HostLoop.Frame();
        Assert.Equal("It's locked.", Said(actor));
        HostLoop.Run(1.1f);
        Assert.Equal("", Said(actor));

        // Released first, so the next press counts as a new pick.
        Mouse.current["leftButton"].Set(0);
        HostLoop.Frame();
        knob.last = true;
        Mouse.current["leftButton"].Set(1);
        HostLoop.Frame();
        Assert.Equal("The door opens.", Said(actor));
    }

    // Game over: the pal (not the player) entering turns the final camera on and starts "GameOver", once.
    [Fact]
    public void GameOverOnce()
    {
        var actor = Level.AddActor<MansonFirstPlayerActor>(null);
        var trigger = new GameObject("GameOver").AddComponent<GameOverTrigger>();
        var cam = new GameObject("FinalCamera");
        cam.transform.SetParent(trigger.transform);
        cam.SetActive(false);
        HostLoop.Frame();
        Speech.isAutoScrollEnabled = true;

        // The player's entry must not start the game over.
        trigger.SendMessage("OnTriggerEnter", Body("Player"));
        Assert.False(cam.activeSelf);
        Collider pal = Body("Pal");
        trigger.SendMessage("OnTriggerEnter", pal);
        Assert.True(cam.activeSelf);
        Assert.Equal("Oh no...", Said(actor));
        // After 3.1 s the conversation has moved on; a second entry by the pal doesn't start it
        // again.
        HostLoop.Run(3.1f);
        trigger.SendMessage("OnTriggerEnter", pal);
        Assert.Equal("Let's try again.", Said(actor));
    }
}
