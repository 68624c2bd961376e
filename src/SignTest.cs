/*
 * Shows "Text" as its speech and, on a "stop" action, makes NPCTest talk unless its flag is
 * already set.
 */
using UnityEngine;

public class SignTest : Actor
{

    public bool test;


    public override void MakeAction(string action)
    {
        if (!test && action == "stop")
        {
            FindAnyObjectByType<NPCTest>().Test();
        }
    }
    protected override void SelectSpeech()
    {
        ShowSpeech("Text");
    }

}
