/*
 * Animates a face by moving and scaling textures on the eye, eyelid and mouth materials. Each
 * frame Update either tracks the first child's direction with the pupils, draws circling dizzy
 * eyes, or, when Scaried, blends the eyes towards a doubled scale and narrow offset before
 * tracking. A blink coroutine starts whenever elapsedTime reaches BlinkingTime; MakeDizzyEyes
 * pushes that timer far negative to stop blinking, and StartRecover forces a blink that reopens
 * only to a raised lid height for a while.
 */
using UnityEngine;

public class FaceControl : MonoBehaviour
{
    [SerializeField] private float speed = 1;
    [SerializeField] private float BlinkingSpeed = 4;
    [SerializeField] private float CloseTime = 0.1f;
    [SerializeField] private float BlinkingTime = 3;
    [SerializeField] private float DizzySpeed = 15;
    [SerializeField] private Vector2 LeftNarrowOffset = new Vector2(-0.55f, -0.45f);
    [SerializeField] private Vector2 RightNarrowOffset = new Vector2(-0.45f, -0.45f);
    [SerializeField] private Material LeftEye, RightEye, EyeLid, Mouth;
    [SerializeField] public bool Scaried;
    private Transform EyeTarget;
    private bool isBlinking;
    private float elapsedTime;
    private bool isDizzy;

    /// <summary>
    /// EyeLidHeight is how far a blink reopens; it starts at EyeLidRestPoint and is raised to 0.06
    /// during recovery.
    /// </summary>
    private float EyeLidHeight, EyeLidMaxY = 0.14f;
    [SerializeField] private float EyeLidRestPoint;

    private float xRatio = 0.05f, yRatio = -0.05f, xMax = 0.05f, yMax = 0.06f;

    void Start()
    {
        // The face needs at least one child, whose local position is the gaze target.
        EyeTarget = transform.GetChild(0);
        EyeLidHeight = EyeLidRestPoint;
    }

    private void OnDisable()
    {
        LeftEye.mainTextureOffset = Vector2.zero;
        LeftEye.mainTextureScale = Vector2.one;
        RightEye.mainTextureOffset = Vector2.zero;
        RightEye.mainTextureScale = Vector2.one;
        EyeLid.mainTextureOffset = Vector2.up * EyeLidRestPoint;
    }
    void Update()
    {
        if(Scaried)
        {
            if (isDizzy)
            {
                LeftEye.mainTextureScale = Vector2.one;
                RightEye.mainTextureScale = Vector2.one;
                DizzyEyeAnimation();
            }
            else
            {
                RightEye.mainTextureScale = Vector2.Lerp(RightEye.mainTextureScale, Vector2.one * 2, Time.deltaTime * speed);
                RightEye.mainTextureOffset = Vector2.Lerp(RightEye.mainTextureOffset, RightNarrowOffset, Time.deltaTime * speed);
                LeftEye.mainTextureScale = Vector2.Lerp(LeftEye.mainTextureScale, Vector2.one * 2, Time.deltaTime * speed);
                LeftEye.mainTextureOffset = Vector2.Lerp(LeftEye.mainTextureOffset, LeftNarrowOffset, Time.deltaTime * speed);
                if(Mouth != null)
                    Mouth.mainTextureOffset = Vector2.right * 0.335f;

                // Tracking waits until the scale has nearly reached (2, 2), whose magnitude is
                // about 2.83; at scale (1, 1) the magnitude is only 1.41.
                if (RightEye.mainTextureScale.magnitude >= 2.8f)
                    EyeTracking();
            }
        }
        else
        {
            if(Mouth != null)
                Mouth.mainTextureOffset = Vector2.left * 0.335f;
            LeftEye.mainTextureScale = Vector2.one;
            RightEye.mainTextureScale = Vector2.one;

            if (isDizzy)
                DizzyEyeAnimation();
            else
                EyeTracking();
        }

        elapsedTime += Time.deltaTime;
        if (elapsedTime >= BlinkingTime && !isBlinking)
            StartCoroutine(Blinking());
    }
    public void MakeDizzyEyes()
    {
        isDizzy = true;
        // Holds off blinking for about 1000 seconds, and Blinking leaves the timer alone while
        // dizzy.
        elapsedTime = -1000;
    }
    public void StartRecover(float waitTime)
    {
        isDizzy = false;
        // Setting the timer to BlinkingTime starts a blink on the next Update.
        elapsedTime = BlinkingTime;
        StartCoroutine(Recovering(waitTime));
    }
    private System.Collections.IEnumerator Recovering(float waitTime)
    {
        EyeLidHeight = 0.06f;

        yield return new WaitForSeconds(waitTime);
        EyeLidHeight = EyeLidRestPoint;
    }
    private void EyeTracking()
    {
        // Uses only the direction, so the distance to the target has no effect; for (0.6, 0.8) the
        // offsets are 0.03 and -0.04, or 0.06 and -0.08 when scared.
        Vector3 targetDir = EyeTarget.localPosition.normalized;

        float XOffset = Mathf.Clamp(targetDir.x * xRatio, -xMax, xMax);
        float yOffset = Mathf.Clamp(targetDir.y * yRatio, -yMax, yMax);

        if (Scaried)
        {
            XOffset = Mathf.Clamp(targetDir.x * xRatio * 2, -xMax*1.8f, xMax * 1.8f);
            yOffset = Mathf.Clamp(targetDir.y * yRatio * 2, -yMax * 1.8f, yMax * 1.8f);
        }

        Vector2 eyeOffset = new Vector2(XOffset, yOffset);

        if (Scaried)
        {
            RightEye.mainTextureOffset = eyeOffset + RightNarrowOffset;
            LeftEye.mainTextureOffset = eyeOffset + LeftNarrowOffset;
        }
        else
        {
            RightEye.mainTextureOffset = eyeOffset;
            LeftEye.mainTextureOffset = eyeOffset;
        }
    }
    private void DizzyEyeAnimation()
    {
        // Traces a circle of radius 0.05 at DizzySpeed radians per second; the left eye's Y is
        // mirrored, so the two eyes turn in opposite directions.
        float maxOffset = xMax;
        float angle = Time.time * DizzySpeed;
        float X = Mathf.Cos(angle) * maxOffset;
        float Y = Mathf.Sin(angle) * maxOffset;
        RightEye.mainTextureOffset = new Vector2(X, Y);
        LeftEye.mainTextureOffset = new Vector2(X, -Y);
    }

    private System.Collections.IEnumerator Blinking()
    {
        isBlinking = true;
        float height = 0;
        // At the default speed of 4 per second the lid reaches 0.14 in about 0.035 seconds,
        // clamped so it never overshoots.
        while (height < EyeLidMaxY)
        {
            height += Time.deltaTime * BlinkingSpeed;
            if (height > EyeLidMaxY)
                height = EyeLidMaxY;

            EyeLid.mainTextureOffset = Vector2.up * height;
            yield return null;
        }

        yield return new WaitForSeconds(CloseTime);

        // Reopens only to EyeLidHeight, so during recovery the lid stays partly closed at 0.06.
        while (height > EyeLidHeight)
        {
            height -= Time.deltaTime * BlinkingSpeed;
            if (height < EyeLidHeight)
                height = EyeLidHeight;
            EyeLid.mainTextureOffset = Vector2.up * height;
            yield return null;
        }


        isBlinking = false;
        if (!isDizzy)
            elapsedTime = 0;
    }
}
