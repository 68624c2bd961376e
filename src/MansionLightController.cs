using UnityEngine;

public class MansionLightController : MonoBehaviour
{
    [Header("Targets")]
    [SerializeField] private Transform player;      // Assign your player prefab's transform
    [SerializeField] private Material mansionMaterial;  // Assign the material using this shader

    [Header("Distance Settings")]
    [SerializeField] private float startFadeDistance = 50f;
    [SerializeField] private float endFadeDistance = 10f;

    [Header("Intensity Settings")]
    [SerializeField] private float maxIntensity = 10f;
    [SerializeField] private float minIntensity = 1f;
    [SerializeField] private Color baseColor = new Color(0.75f, 0.48f, 0f); // Your RGB code

    private int emissionPropertyID;

    void Start()
    {
        // Create a failsafe if the player isn't dragged in the inspector
        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player").transform;
        }

        emissionPropertyID = Shader.PropertyToID("_EmissionColor");
        mansionMaterial.EnableKeyword("_EMISSION");
    }
    

    void Update()
    {
        // Calculate distance between mansion and player
        float dist = Vector3.Distance(transform.position, player.position);

        // Calculate a percentage (0 to 1) based on your defined distances
        // normalize makes 0 the closest and 1 the furthest
        float normalization = Mathf.Clamp01((dist - endFadeDistance) / (startFadeDistance - endFadeDistance));

        // Calculate linear intensity
        float evIntensity = Mathf.Lerp(minIntensity, maxIntensity, normalization);

        float hdrMultiplier = Mathf.Pow(2.0f, evIntensity);

        // Apply it to the final emission color
        // Start with your base color, then multiply it map it in RGB
        Color finalEmissionColor = new Color(
            baseColor.r * hdrMultiplier,
            baseColor.g * hdrMultiplier,
            baseColor.b * hdrMultiplier,
            1f
        );
        mansionMaterial.SetColor(emissionPropertyID, finalEmissionColor);
    }

}
