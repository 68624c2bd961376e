using UnityEngine;

public class CameraPivotCtrl : MonoBehaviour
{
    [SerializeField] private float followSpeed = 5f;

    private Transform Player;
    private Vector3 targetPoint;

    private void Start()
    {
        Player = FindAnyObjectByType<PlayerControl>().transform;
    }

    public void SetTargetPoint(Vector3 point)
    {
        targetPoint = point;
    }

    private void LateUpdate()
    {
        Vector3 goal = targetPoint == Vector3.zero ? Player.position : targetPoint;
        transform.position = Vector3.Lerp(transform.position, goal, Time.deltaTime * followSpeed);
    }
}
