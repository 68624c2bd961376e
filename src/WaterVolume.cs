/*
 * Simulates a body of water inside a box trigger. While a rigidbody stays inside, OnTriggerStay
 * pushes it up, drifts it along a wavy current and damps its motion, all in proportion to how deep
 * it sits. Any collider that enters plays a random splash. A tagged player also starts a timer,
 * and Update ends the level once that timer reaches timeToFail. Leaving the water resets the
 * timer.
 */
using UnityEngine;

public class WaterVolume : MonoBehaviour
{
    // Физические параметры
    [Header("Settings")]
    [SerializeField] private float MaxImmersion = 20;
    public float buoyancyForce = 15f;    // Сила всплытия
    public float waterDrag = 2f;          // Линейное сопротивление воды
    public float waterAngularDrag = 1f;   // Вращательное сопротивление воды
    public Vector3 flowDirection = Vector3.right; // Направление течения
    public float flowStrength = 5f;       // Сила течения

    // Звуки при входе в воду
    [SerializeField] private AudioClip[] splashSounds;

    [SerializeField] private float SinFreq = 2f;
    [SerializeField] private float SinAmpl = 0.2f;

    [Header("Fall Settings")]
    [SerializeField] private float timeToFail = 1.5f;
    public float playerWaterTimer = 0;
    private bool isPlayerInWater;
    /// <summary>
    /// BrrTimer is a cooldown of up to three seconds between player speech lines.
    /// </summary>
    private float BrrTimer;

    private SnowLevelPlayerActor actor;

    private void Start()
    {
        actor = FindAnyObjectByType<SnowLevelPlayerActor>();
    }

    private void Update()
    {
        if(BrrTimer > 0)
        {
            BrrTimer -= Time.deltaTime;
        }

        if (isPlayerInWater)
        {
            playerWaterTimer += Time.deltaTime;
            if (playerWaterTimer >= timeToFail)
            {
                // The flag is cleared before the restart, so the game-over path runs only once.
                isPlayerInWater = false;
                actor.StartConversation("GameOver");
                FindAnyObjectByType<GameInitializer>().RestartLevel();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Every collider that enters plays a splash, including ones without a rigidbody or tag.
        int index = Random.Range(0, splashSounds.Length);
        AudioSource.PlayClipAtPoint(splashSounds[index], other.transform.position);

        if (other.CompareTag("Player"))
        {
            isPlayerInWater = true;
            playerWaterTimer = 0;

            // A line is spoken only once the cooldown has run out, so quick re-entries stay
            // silent.
            if(BrrTimer <= 0)
            {
                other.GetComponentInChildren<Actor>().ShowShortSpeech("Brr", 1f);
                BrrTimer = 3f;
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        Rigidbody rb = other.attachedRigidbody;
        if (rb != null)
        {
            // Depth is measured from the top of the box down to the centre of mass, and is zero
            // when the centre of mass is above the top. For example, a top at y 5 and a centre at
            // y 3 give a depth of 2, which times a buoyancyForce of 15 is an upward acceleration
            // of 30.
            float immersionDepth = Mathf.Clamp(GetComponent<BoxCollider>().bounds.max.y - rb.worldCenterOfMass.y, 0, MaxImmersion);

            // Taking the collider point nearest to a spot ten units below the body places the lift
            // near its lowest part.
            Vector3 closestPoint = other.ClosestPoint(rb.position + Vector3.down * 10f);
            rb.AddForceAtPosition(Vector3.up * buoyancyForce * immersionDepth, closestPoint, ForceMode.Acceleration);

            float waveForce = Mathf.Sin(Time.time * SinFreq) * SinAmpl; // Частота 2, амплитуда 0.2
            // The wave pushes sideways across the current, and its direction swings back and forth
            // over time.
            Vector3 waveDirection = Vector3.Cross(flowDirection, Vector3.up) * waveForce;
            
            // Normalizing keeps the current's strength at flowStrength however large the wave term
            // gets.
            Vector3 finalFlow = (flowDirection + waveDirection).normalized;

            rb.AddForceAtPosition(finalFlow * flowStrength, closestPoint, ForceMode.Acceleration);

            // Linear and angular damping also scale with depth, so a body that is barely wet slows
            // only slightly.
            rb.AddForce(-rb.linearVelocity * waterDrag * immersionDepth, ForceMode.Acceleration);
            rb.AddTorque(-rb.angularVelocity * waterAngularDrag * immersionDepth, ForceMode.Acceleration);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isPlayerInWater = false;
            playerWaterTimer = 0;
        }
    }
}
