/*
 * Base for talking characters. While the actor is enabled, a Player-tagged collider entering its
 * trigger calls SelectSpeech, which subclasses override to choose a speech. The show methods pass
 * a name to the linked Speech box: time 0 gives a speech the player advances, and a positive time
 * gives a timed short one.
 */
using UnityEngine;

public class Actor : MonoBehaviour
{
    [SerializeField] private Speech speech;

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        if (enabled && other.CompareTag("Player"))
        {
            SelectSpeech();
        }
    }

    protected virtual void SelectSpeech()
    {
    }

    public virtual void EndOfInteraction(string name)
    {
    }

    public virtual void MakeAction(string action)
    {
    }

    public void ShowSpeech(string name)
    {
        StartConversation(name);
    }

    public void StartConversation(string name)
    {
        speech.Play(this, name, 0);
    }

    public void ShowShortSpeech(string name, float time)
    {
        speech.Play(this, name, time);
    }
}
