/*
 * Keeps the pal in haste. While the enemy is closer than safeDistance on the ground plane, it
 * sends the pal straight away to that distance: an enemy 10 away gives a point 5 farther out.
 */
using UnityEngine;

public class PalInDanger : PalBehaviour
{
    [SerializeField] private float safeDistance = 15f;

    private Transform Enemy;

    protected override void Start()
    {
        base.Start();
        Enemy = FindAnyObjectByType<EnemyManager>().transform;
    }

    protected override void LiteUpdate()
    {
        Vector3 away = transform.position - Enemy.position;
        away.y = 0;
        AgentMove.isHaste = true;
        if (away.magnitude < safeDistance)
        {
            AgentMove.GoToPoint(transform.position + away.normalized * (safeDistance - away.magnitude));
        }
    }
}
