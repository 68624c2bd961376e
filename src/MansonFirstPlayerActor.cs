/*
 * Shows one of three short speeches, Burned1 to Burned3, for two seconds each.
 */
using UnityEngine;

public class MansonFirstPlayerActor : Actor
{
    public void RandomMatchBurnedSpeech()
    {
        ShowShortSpeech("Burned" + Random.Range(1, 4), 2f);
    }
}
