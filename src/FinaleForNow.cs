/*
 * Any collider entering this trigger locks the player's movement, fades a full-screen image to
 * white over about one second and then loads the "MansonFirst" scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FinaleForNow : MonoBehaviour
{
    [SerializeField] private Image whiteScreen;

    private void OnTriggerEnter(Collider other)
    {
        FindAnyObjectByType<PlayerMove>().isLocked = true;
        StartCoroutine(FadeToWhite());
    }
    System.Collections.IEnumerator FadeToWhite()
    {
        whiteScreen.gameObject.SetActive(true);
        Color tempColor = whiteScreen.color;
        float alpha = 0;
        // Alpha grows by the frame time, so the fade lasts about a second regardless of frame
        // rate.
        while(alpha < 1)
        {
            alpha += Time.deltaTime;
            tempColor.a = Mathf.Clamp01(alpha);
            whiteScreen.color = tempColor;
            yield return null;
        }

        SceneManager.LoadScene("MansonFirst");
    }
}
