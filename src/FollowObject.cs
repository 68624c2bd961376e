/*
 * Moves this object toward FollowTo every physics step, and can also copy its rotation. With
 * keepOffset set, the position gap measured in Start is kept. A lerp of 1 snaps straight to the
 * target, and smaller values close that fraction of the gap each step.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
    [SerializeField] Transform FollowTo;
    [SerializeField][Range(0, 1)] float lerp = 1;
    [SerializeField] bool andRotation;
    [SerializeField] bool keepOffset;
    Vector3 offset = Vector3.zero;

    private void Start()
    {
        if(keepOffset)
        {
            offset = transform.position - FollowTo.position;
        }
    }

    private void FixedUpdate()
    {
        transform.position = Vector3.Lerp(transform.position, FollowTo.position + offset, lerp);

        if(andRotation)
        {
            transform.rotation = FollowTo.rotation;
        }
    }
}
