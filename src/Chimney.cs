/*
 * Plays the particle systems on this object and its active children.
 */
using UnityEngine;

public class Chimney : MonoBehaviour
{
    public void TestStart()
    {
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
        {
            p.Play();
        }
    }
}
