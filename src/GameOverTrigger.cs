/*
 * On the first entry of a collider with an attached Rigidbody whose root is tagged "Pal", enables
 * the first child object and starts the "GameOver" conversation on the MansonFirstPlayerActor
 * found in the scene.
 */
using UnityEngine;

public class GameOverTrigger : MonoBehaviour
{
    private GameObject FinalCamera;

    private void Start()
    {
        FinalCamera = transform.GetChild(0).gameObject;
    }

    private void OnTriggerEnter(Collider other)
    {
        // The activeSelf check means later entries do nothing once the child is active.
        if (!FinalCamera.activeSelf && other.attachedRigidbody != null && other.transform.root.CompareTag("Pal"))
        {
            FinalCamera.SetActive(true);
            FindAnyObjectByType<MansonFirstPlayerActor>().StartConversation("GameOver");
        }
    }
}
