/*
 * Animates a pair of eye materials and an eyelid material by shifting their texture offsets. Each
 * frame, Update steers both eyes from the direction of the first child transform and starts the
 * Blinking coroutine once BlinkingTime seconds pass or the test flag is ticked. The blinking flag
 * keeps a second coroutine from starting while one runs, and the coroutine resets elapsedTime when
 * it finishes.
 */
using System.Collections;
using UnityEngine;

public class FaceTest : MonoBehaviour
{
    [SerializeField] private float BlinkingSpeed = 1;
    [SerializeField] [Range(0, 1)] private float CloseTime = 0.3f;
    [SerializeField] private float BlinkingTime = 3;
    [SerializeField] private float xSign = 1;
    [SerializeField] private float ySign = 1;
    [SerializeField] private bool test;
    [SerializeField] private Material EyeLid;
    [SerializeField] private Material LeftEye;
    [SerializeField] private Material RightEye;

    private Transform target;

    bool blinking;
    float elapsedTime = 0;

    void Start()
    {
        // The first child is the look target, so its local position relative to this object sets
        // the gaze.
        target = transform.GetChild(0);

        // Offsets are zeroed at start so every material begins from its unshifted texture
        // position.
        LeftEye.mainTextureOffset = Vector2.zero;
        RightEye.mainTextureOffset = Vector2.zero;
        EyeLid.mainTextureOffset = Vector2.zero;
    }

    void Update()
    {
        // elapsedTime keeps growing during a blink, and the blinking guard stops a restart until
        // the coroutine zeroes it.
        elapsedTime += Time.deltaTime;
        if (elapsedTime >= BlinkingTime && !blinking)
        {
            StartCoroutine(Blinking());
        }

        // Ticking test starts one blink at once and then clears itself, so it works like a button.
        if(test)
        {
            if (!blinking)
            {
                StartCoroutine(Blinking());
            }

            test = false;
        }

        // Normalizing keeps only the direction, so for (3,4,0) the result is (0.6,0.8,0). The
        // right eye clamps that to (0.045,0.065), and the left eye to (0.06,0.07).
        Vector3 LocalDirectionPos = target.localPosition.normalized;

        float x = Mathf.Clamp(LocalDirectionPos.x * xSign, -0.045f, 0.045f);
        float y = Mathf.Clamp(LocalDirectionPos.y * ySign, -0.065f, 0.065f);
        Vector2 offset = new Vector2(x, y);

        RightEye.mainTextureOffset = offset;
        LeftEye.mainTextureOffset = offset;

        x = Mathf.Clamp(LocalDirectionPos.x * xSign, -0.03f, 0.06f);
        y = Mathf.Clamp(LocalDirectionPos.y * ySign, -0.06f, 0.07f);
        offset = new Vector2(x, y);
        // This write replaces the left-eye offset set just above, so the left eye ends up with the
        // wider ranges.
        LeftEye.mainTextureOffset = offset;
    }

    IEnumerator Blinking()
    {
        blinking = true;
        float i = 0;
        // The lid offset rises to 0.195 at BlinkingSpeed units per second, which takes 0.195 s at
        // speed 1. It then holds for CloseTime and falls back to 0.
        while (i < 0.195f)
        {
            i += Time.deltaTime * BlinkingSpeed;
            if(i > 0.195f)
            {
                i = 0.195f;
            }

            EyeLid.mainTextureOffset = Vector2.up * i;

            yield return null;
        }

        yield return new WaitForSeconds(CloseTime);

        while (i > 0)
        {
            i -= Time.deltaTime * BlinkingSpeed;

            if(i < 0)
            {
                i = 0;
            }

            EyeLid.mainTextureOffset = Vector2.up * i;

            yield return null;
        }

        blinking = false;
        elapsedTime = 0;
    }
}
