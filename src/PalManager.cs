using UnityEngine;
using UnityEngine.AI;

public class PalManager : MonoBehaviour
{
    public Transform Head;
    public Rigidbody Bone;

    private NavMeshAgent agent;
    private PalBehaviour[] stopped;

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    public void BeGrabed()
    {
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
        Bone.isKinematic = true;
        agent.enabled = true;
        foreach (PalBehaviour b in stopped)
        {
            b.enabled = true;
        }
    }
}
