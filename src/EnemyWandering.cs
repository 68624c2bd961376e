/*
 * While isWorking is set, sends the enemy along its waypoints in a repeating loop, handing each
 * one to EnemyManager.SetTarget after every five-second wait.
 */
using UnityEngine;

public class EnemyWandering : MonoBehaviour
{
    [SerializeField] private Transform[] Waypoints;

    [System.NonSerialized] public bool isWorking;
    private EnemyManager EnemyManager;
    private int waypointID;
    private float WaitingTime = 5;
    private float waitTimer;
    void Start()
    {
        EnemyManager = GetComponent<EnemyManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if(isWorking)
        {
            waitTimer += Time.deltaTime;
            if(waitTimer >= WaitingTime)
            {
                waitTimer = 0;
                NextWaypoint();
                // The index is advanced before use, so the first target sent is Waypoints[1], not
                // Waypoints[0].
                EnemyManager.SetTarget(Waypoints[waypointID]);
            }
        }
    }
    private void NextWaypoint()
    {
        waypointID++;
        if(waypointID == Waypoints.Length)
            waypointID = 0;
    }
}
