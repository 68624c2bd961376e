/*
 * Each LateUpdate, when TargetForEyes is set, turns Head a step toward it by deltaTime times
 * headTurnSpeed, about 0.083 of the way at 60 frames per second.
 */
using UnityEngine;

public class PlayerControl : MonoBehaviour
{
    public Transform Head;
    [System.NonSerialized] public Transform TargetForEyes;
    [SerializeField] private float headTurnSpeed = 5f;

    private void LateUpdate()
    {
        if (TargetForEyes != null)
        {
            Quaternion look = Quaternion.LookRotation(TargetForEyes.position - Head.position);
            Head.rotation = Quaternion.Slerp(Head.rotation, look, Time.deltaTime * headTurnSpeed);
        }
    }
}
