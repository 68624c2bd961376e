/*
 * Once the inspector flag is ticked, this test actor starts a "Hey" conversation five seconds
 * later. When its "First" speech ends, it sets SignTest's flag.
 */
using UnityEngine;

public class NPCTest : Actor
{
    [SerializeField] private bool test;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
        if (test)
        {
            // Clearing the flag first makes each tick schedule only one Invoke.
            test = false;
            Invoke("Test", 5);
        }
    }

    public void Test()
    {
        StartConversation("Hey");
    }

    protected override void SelectSpeech()
    {
        ShowSpeech("First");
    }

    public override void EndOfInteraction(string name)
    {
        base.EndOfInteraction(name);
        if (name == "First")
        {
            FindAnyObjectByType<SignTest>().test = true;
        }
    }
}
