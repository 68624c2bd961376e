/*
 * Picks a pal up and puts it back. A grab disables its NavMeshAgent, makes Bone non-kinematic and
 * disables each PalBehaviour that was on, remembering them. A drop reverses this and re-enables
 * only those.
 */
using UnityEngine;
using UnityEngine.AI;

public class PalManager : MonoBehaviour
{
    public Transform Head;
    public Rigidbody Bone;

    private NavMeshAgent agent;
    private PalBehaviour[] stopped;
    private bool isGrabed;

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    public void BeGrabed()
    {
        // A second grab returns here, so the remembered list is not replaced by the now
        // all-disabled set.
        if (isGrabed)
        {
            return;
        }
        isGrabed = true;
        agent.enabled = false;
        Bone.isKinematic = false;
        stopped = System.Array.FindAll(GetComponents<PalBehaviour>(), b => b.enabled);
        foreach (PalBehaviour b in stopped)
        {
            b.enabled = false;
        }
    }

    public void BeDroped()
    {
        isGrabed = false;
        Bone.isKinematic = true;
        agent.enabled = true;
        foreach (PalBehaviour b in stopped)
        {
            b.enabled = true;
        }
    }
}
