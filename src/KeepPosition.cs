/*
 * Holds the object at a fixed height above the ground found under its starting local point, recast
 * through the root's transform, easing toward that height each frame.
 */
using UnityEngine;

public class KeepPosition : MonoBehaviour
{
    private float distance;
    private Vector3 startPos;

    void Start()
    {
        startPos = transform.localPosition;
        distance = Vector3.Distance(transform.position, Ground());
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.Lerp(transform.position, Ground() + Vector3.up * distance, Time.deltaTime * 10);
    }

    Vector3 Ground()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.root.TransformPoint(startPos), Vector3.down, out hit))
        {

             return hit.point;
        }
        // With no ground hit, the target works out to the current position, so the object stays
        // put.
        return transform.position - Vector3.up * distance;
    }

}
