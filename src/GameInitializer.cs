/*
 * Sets up a scene on start: it sorts all Checkpoint objects by ID, may move the player rigidbody
 * to a saved or inspector-forced checkpoint, and fades a full-screen white image out. RestartLevel
 * turns off player movement, fades the white back in, then reloads the active scene. The reload
 * runs Awake again, which puts the player at the checkpoint stored in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;

public class GameInitializer : MonoBehaviour
{
    private Checkpoint[] AllCheckpoints;

    /// <summary>
    /// -1 means no override; any other value is saved as LastCheckpoint and wins over the stored
    /// one.
    /// </summary>
    [SerializeField] private int StartCheckpoint = -1;

    [SerializeField] private Rigidbody PlayerRB;

    [SerializeField] private Image whiteScreen;
    [SerializeField] private float fadeSpeed = 1f;

    private void Awake()
    {
        // When this key exists the scene is replaced at once and nothing below runs, so no
        // checkpoints are sorted and no fade starts.
        if (PlayerPrefs.HasKey("MansonCheckpoint"))
        {
            SceneManager.LoadScene("MansonFirst");
            return;
        }

        Checkpoint[] temp = FindObjectsByType<Checkpoint>(FindObjectsSortMode.None);
        // Sorting lets a checkpoint ID double as an array index, but only when IDs run 0 to n-1
        // without gaps.
        AllCheckpoints = temp.OrderBy(c => c.checkpointID).ToArray();

        // Starts fully opaque so FadeFromWhite can fade down from alpha 1.
        whiteScreen.color = new Color(1f, 1f, 1f, 1f);

        if (PlayerPrefs.HasKey("LastCheckpoint") || StartCheckpoint != -1)
        {
            // If only StartCheckpoint is set, GetInt returns 0 here, but that value is overwritten
            // just below.
            int lastCheckpointID = PlayerPrefs.GetInt("LastCheckpoint");
            if (StartCheckpoint != -1)
            {
                lastCheckpointID = StartCheckpoint;
                PlayerPrefs.SetInt("LastCheckpoint", lastCheckpointID);
            }

            // An out-of-range ID skips the teleport and leaves the player where the scene placed
            // them.
            if (lastCheckpointID >= 0 && lastCheckpointID < AllCheckpoints.Length)
            {
                StartCoroutine(TeleportPlayer(lastCheckpointID));
            }
        }

        StartCoroutine(FadeFromWhite());
    }

    private IEnumerator TeleportPlayer(int id)
    {
        // Moves the rigidbody after a physics step instead of during Awake.
        yield return new WaitForFixedUpdate();
        PlayerRB.position = AllCheckpoints[id].transform.position;
        PlayerRB.rotation = AllCheckpoints[id].transform.rotation;
    }

    public void RestartLevel()
    {
        PlayerRB.GetComponent<PlayerMove>().enabled = false;
        StartCoroutine(FadeToWhite());
    }

    private IEnumerator FadeFromWhite()
    {
        yield return new WaitForSeconds(1f);
        Color tempColor = whiteScreen.color;
        float alpha = 1f;
        while(alpha > 0f)
        {
            // After the one-second hold, the fade takes about 1/fadeSpeed seconds: 1 second at
            // fadeSpeed 1, half a second at 2.
            alpha -= Time.deltaTime * fadeSpeed;
            tempColor.a = Mathf.Clamp01(alpha);
            whiteScreen.color = tempColor;
            yield return null;
        }
        whiteScreen.gameObject.SetActive(false);
    }

    private IEnumerator FadeToWhite()
    {
        whiteScreen.gameObject.SetActive(true);
        Color tempColor = whiteScreen.color;
        float alpha = 0f;
        while(alpha < 1f)
        {
            alpha += Time.deltaTime * fadeSpeed;
            tempColor.a = Mathf.Clamp01(alpha);
            whiteScreen.color = tempColor;
            yield return null;
        }
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
