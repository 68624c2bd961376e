/*
 * Stores this checkpoint's ID in PlayerPrefs as LastCheckpoint when a Player-tagged collider
 * enters its trigger, then saves.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    public int checkpointID;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            PlayerPrefs.SetInt("LastCheckpoint", checkpointID);
            PlayerPrefs.Save();
        }
    }
}
