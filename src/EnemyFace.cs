/*
 * Animates an enemy's eyes and head each frame. Unless stunned, it moves the eye and head target
 * points onto a follow target, or back to their start positions. It then shifts the eye material's
 * texture offset and sets the head joint's target rotation so the head faces its target. A stun
 * swaps the joint drives for a springless damped drive and spins the head with random torque. It
 * also scrolls the eye texture until time runs out or CancelStun clears the flag. The drives saved
 * in Start are then restored.
 */
using System.Collections;
using UnityEngine;

public class EnemyFace : MonoBehaviour
{
    [SerializeField] private Material Eyes;

    [SerializeField] private Transform HeadTarget;
    private Transform EyesTarget;
    private Transform FollowTarget;

    private ConfigurableJoint HeadJoint;

    private bool isStun;

    public bool AimAndTracking = true;
    private float xRatio = 0.1f;
    private float yRatio = -0.1f;
    private float xMax = 0.12f;
    private float yMax = 0.12f;

    private Vector3 EyesStartPosition;
    private Vector3 HeadStartPosition;

    private JointDrive normalSlerpDrive;
    private JointDrive normalXYZDrive;

    void Start()
    {
        EyesTarget = transform.GetChild(0);
        HeadJoint = transform.parent.GetComponent<ConfigurableJoint>();

        EyesStartPosition = EyesTarget.localPosition;
        HeadStartPosition = HeadTarget.localPosition;

        normalSlerpDrive = HeadJoint.slerpDrive;
        // Only the x drive is saved; it is later restored to all three axes.
        normalXYZDrive = HeadJoint.xDrive;
    }

    private void OnDisable()
    {
        // Keeps the eyes from staying shifted after a disable during a stun or tracking.
        Eyes.mainTextureOffset = Vector2.zero;
    }

    void Update()
    {
        if (isStun)
        {
            Eyes.mainTextureOffset += Vector2.up * Time.deltaTime * 5;
        }
        else
        {
            if (FollowTarget != null)
            {
                HeadTarget.position = EyesTarget.position = FollowTarget.position;
            }
            else
            {
                EyesTarget.localPosition = EyesStartPosition;
                HeadTarget.localPosition = HeadStartPosition;
            }

            if (AimAndTracking)
            {
                EyeTracking();
                HeadAim();
            }
        }
    }

    private void EyeTracking()
    {
        // Normalizing keeps only direction: a local position (0,2,0) becomes (0,1,0), giving
        // offset (0,-0.1) since yRatio flips vertical.
        Vector3 targetPos = EyesTarget.localPosition.normalized;
        float clampedX = Mathf.Clamp(targetPos.x * xRatio, -xMax, xMax);
        float clampedY = Mathf.Clamp(targetPos.y * yRatio, -yMax, yMax);
        Vector2 NewOffset = new Vector2(clampedX, clampedY);
        Eyes.mainTextureOffset = NewOffset;
    }

    private void HeadAim()
    {
        Vector3 dirToTarget = (HeadTarget.position - HeadJoint.transform.position).normalized;
        // Expresses the look rotation relative to the connected body.
        Quaternion jointRot = Quaternion.Inverse(HeadJoint.connectedBody.rotation) * Quaternion.LookRotation(dirToTarget, Vector3.up);
        // The joint's target rotation takes the inverse of the desired local rotation.
        HeadJoint.targetRotation = Quaternion.Inverse(jointRot);
    }

    public void SetFollowTarget(Transform target)
    {
        FollowTarget = target;
    }

    public void StunHead(float waitTime)
    {
        // Stops a second routine from adding torque and restoring drives early.
        if (isStun) return;
        StartCoroutine(StunHeadRoutine(waitTime));
    }

    public void CancelStun()
    {
        // The routine's loop sees this next frame and restores the drives.
        isStun = false;
    }

    private IEnumerator StunHeadRoutine(float waitTime)
    {
        isStun = true;
        // Zero spring with damping lets the head flop without snapping back.
        JointDrive weakDrive = new JointDrive
        {
            positionSpring = 0f,
            positionDamper = 10f,
            maximumForce = float.MaxValue
        };

        HeadJoint.slerpDrive = weakDrive;
        HeadJoint.xDrive = weakDrive;
        HeadJoint.yDrive = weakDrive;
        HeadJoint.zDrive = weakDrive;

        // VelocityChange applies the spin regardless of the head's mass.
        HeadJoint.GetComponent<Rigidbody>().AddTorque(Random.onUnitSphere * 50f, ForceMode.VelocityChange);

        for (float elapsedTime = 0f; isStun && elapsedTime < waitTime; elapsedTime += Time.deltaTime)
        {
            yield return null;
        }

        HeadJoint.slerpDrive = normalSlerpDrive;
        HeadJoint.xDrive = normalXYZDrive;
        HeadJoint.yDrive = normalXYZDrive;
        HeadJoint.zDrive = normalXYZDrive;

        isStun = false;
    }
}
