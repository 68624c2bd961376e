/*
 * Each frame sets only this object's height to the average height of the assigned hoof transforms
 * plus the vertical gap measured in Start, so the body follows its hooves.
 */
using UnityEngine;

public class HoppingRig : MonoBehaviour
{
    [SerializeField] private Transform[] Hooves;
    private Vector3 Offset;

    private void Start()
    {
        Offset = transform.position - CalculateMiddlePoint();
    }

    private void Update()
    {
        Vector3 pos = transform.position;
        pos.y = (CalculateMiddlePoint() + Offset).y;
        transform.position = pos;
    }

    private Vector3 CalculateMiddlePoint()
    {
        Vector3 middlePoint = Vector3.zero;
        foreach (Transform t in Hooves)
        {
            middlePoint += t.position;
        }

        return middlePoint /= Hooves.Length;
    }
}
