/*
 * Simulates a match that lights when its head is struck hard enough, burns for up to ten seconds,
 * then smokes and returns to its starting pose. Collisions start or end the burn, and Update runs
 * the burning and burned countdowns. The PickableObject events track whether the match is held, so
 * it can be released before the reset. Once the saved checkpoint is 2 or more, burning out no
 * longer triggers the actor's speech.
 */
using UnityEngine;

public class Match : MonoBehaviour
{
    [SerializeField] private float ThresholdForceToFire;
    [SerializeField] private float HeadDistance;

    private MansonFirstPlayerActor actor;


    private ParticleSystem fireParticle;
    private ParticleSystem smokeParticle;
    private GameObject BlackHead;

    private bool burned = false;
    public bool isBurning = false;
    private bool isPicked = false;
    private float fireTimer = 0;
    private float burnedTimer = 0;
    private Vector3 originalPos;
    private Quaternion originalRot;

    public bool finished = false;

    private void OnEnable()
    {
        GetComponent<PickableObject>().OnObjectPicked += Picked;
        GetComponent<PickableObject>().OnObjectReleased += Release;
    }

    private void OnDisable()
    {
        GetComponent<PickableObject>().OnObjectPicked -= Picked;
        GetComponent<PickableObject>().OnObjectReleased -= Release;
    }


    private void Start()
    {
        // Expects child 0 to be the blackened head, child 1 the fire particles with an
        // AudioSource, and a child named Smoke.
        fireParticle = transform.GetChild(1).GetComponent<ParticleSystem>();
        smokeParticle = transform.Find("Smoke").GetComponent<ParticleSystem>();
        BlackHead = transform.GetChild(0).gameObject;
        BlackHead.SetActive(false);
        originalPos = transform.position;
        originalRot = transform.rotation;
        actor = FindAnyObjectByType<MansonFirstPlayerActor>();
        if (PlayerPrefs.HasKey("MansonCheckpoint") && PlayerPrefs.GetInt("MansonCheckpoint") >= 2)
        {
            finished = true;
        }
    }

    private void Update()
    {
        if(fireTimer > 0 )
        {
            fireTimer -= Time.deltaTime;
            if( fireTimer <= 0)
            {
                fireTimer = 0;
                Burned();
            }
        }

        if( burnedTimer > 0)
        {
            burnedTimer -= Time.deltaTime;
            if(burnedTimer <= 0)
            {
                // The first time the timer reaches zero, the smoke starts and the timer is
                // re-armed with one frame's time, so the reset happens on the next frame. If the
                // smoke is already playing, the reset happens now.
                if (smokeParticle.isPlaying)
                {
                    if (isPicked)
                    {
                        GetComponent<PickableObject>().ReleaseMe();
                    }
                    // Velocities are cleared so the match settles at its starting pose instead of
                    // keeping its last motion.
                    GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
                    GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
                    BlackHead.SetActive(false);
                    burned = false;
                    transform.position = originalPos;
                    transform.rotation = originalRot;
                    burnedTimer = 0;
                }
                else
                {
                    smokeParticle.Play();
                    burnedTimer = Time.deltaTime;
                }
            }
        }
    }

    private void Picked()
    {
        isPicked = true;
    }
    private void Release()
    {
        isPicked = false;
    }

    private void Burned()
    {
        fireParticle.Stop();
        fireParticle.GetComponent<AudioSource>().Stop();
        burned = true;
        isBurning = false;
        fireTimer = 0;
        burnedTimer = 5;
        if (!finished)
        {
            actor.RandomMatchBurnedSpeech();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (burned) { return; }

        // The contact point is measured against one local unit up the match, where the head is.
        // Dividing the impulse by the fixed step gives an average force.
        float d  = Vector3.Distance(collision.contacts[0].point, transform.TransformPoint(Vector3.up));
        float impulse = collision.impulse.magnitude/Time.fixedDeltaTime;

        if ( !isBurning && d < HeadDistance && impulse > ThresholdForceToFire)
        {
            BlackHead.SetActive(true);
            fireParticle.Play();
            fireParticle.GetComponent<AudioSource>().Play();
            GetComponent<AudioSource>().Play();
            isBurning = true;
            fireTimer = 10; //10 seconds

        }

        // This cannot pass on the hit that lit the match, because the timer is then 10. A hard hit
        // after at least one second of burning puts it out early.
        if(isBurning && fireTimer <= 9 && impulse > ThresholdForceToFire)
        {
            Burned();
        }
    }
}
