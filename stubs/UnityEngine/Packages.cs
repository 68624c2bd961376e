// Stand-in for Unity (NavMeshAgent, PlayableDirector, Animation Rigging, URP camera data): a plain replacement so the game's scripts build and run outside the engine.
namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, stoppingDistance, baseOffset;
        public bool isStopped, updatePosition = true, updateRotation = true;
        public Vector3 velocity { get; set; }
        public bool hasPath { get; private set; }
        Vector3 dest, pos;

        Vector3 Pos => updatePosition ? transform.position : pos;
        public Vector3 nextPosition { get => Pos; set => pos = value; }
        public Vector3 destination { get => hasPath ? dest : Pos; set => SetDestination(value); }
        public float remainingDistance => hasPath ? Vector3.Distance(Pos, dest) : 0;
        public NavMeshPath path => new NavMeshPath { corners = hasPath ? new[] { Pos, dest } : new Vector3[0] };

        /// <summary>
        /// This always succeeds, and the agent then moves straight at the target with no navigation
        /// mesh; Unity plans a path over the baked mesh and can fail.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            dest = target;
            hasPath = true;
            return true;
        }

        private void Awake()
        {
            pos = transform.position;
        }

        private void Update()
        {
            Vector3 p = Pos, d = hasPath && !isStopped ? dest - p : Vector3.zero;
            float step = Mathf.Min(speed * Time.deltaTime, Mathf.Max(0, d.magnitude - stoppingDistance));
            velocity = Time.deltaTime > 0 ? d.normalized * step / Time.deltaTime : Vector3.zero;
            pos = p + d.normalized * step;
            if (updatePosition)
            {
                transform.position = pos;
            }
            if (updateRotation && step > 1e-4f && (d.x != 0 || d.z != 0))
            {
                transform.rotation = Quaternion.LookRotation(new Vector3(d.x, 0, d.z));
            }
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        public PlayState state { get; private set; }
        /// <summary>
        /// Only the state changes; no timeline is played.
        /// </summary>
        public void Play() => state = PlayState.Playing;
    }
}

namespace UnityEngine.Animations.Rigging
{
    public struct TwoBoneIKConstraintData
    {
        public Transform tip;
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        public TwoBoneIKConstraintData data;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public LayerMask volumeLayerMask = 1;
    }
}
