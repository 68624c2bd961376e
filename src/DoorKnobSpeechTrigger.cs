/*
 * Shows speech when this object is picked up: the knob marked last starts the TheEnd conversation,
 * and the others show a one-second Locked line.
 */
using UnityEngine;

public class DoorKnobSpeechTrigger : MonoBehaviour
{
    public bool last;
    Actor actor;

    bool isPicked;

    private void OnEnable()
    {
        // The handlers are attached here and removed in OnDisable, so they are live only while
        // this component is enabled. The object must carry a PickableObject.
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
        actor = FindAnyObjectByType<MansonFirstPlayerActor>();
    }

    void Picked()
    {
        isPicked = true;

        if (last)
        {
            actor.StartConversation("TheEnd");
        }
        else if (enabled)
        {
            actor.ShowShortSpeech("Locked", 1f);
        }
    }

    void Release()
    {
        isPicked = false;
    }

}
