/*
 * Base class for pal components. It caches the AgentMove, the PalManager and the player transform,
 * and owns its own MyControls, enabled while the component is enabled. A coroutine calls the
 * overridable LiteUpdate about every 0.15 seconds.
 */
using System.Collections;
using UnityEngine;

public class PalBehaviour : MonoBehaviour
{
    private float liteUpdateDeltaTime = 0.15f;

    protected Transform Player;
    protected AgentMove AgentMove;
    protected PalManager PalManager;
    private Coroutine liteUpdate = null;
    protected MyControls Inputs;

    protected virtual void Awake()
    {
        Inputs = new MyControls();
    }

    protected virtual void OnEnable()
    {
        Inputs.Enable();
        liteUpdate = StartCoroutine(LiteUpdateCoroutine());
    }

    protected virtual void OnDisable()
    {
        Inputs.Disable();

        if (liteUpdate != null)
        {
            StopCoroutine(liteUpdate);
            liteUpdate = null;
        }
    }

    protected virtual void Start()
    {
        this.AgentMove = GetComponent<AgentMove>();

        Player = FindAnyObjectByType<PlayerControl>().transform;

        this.PalManager = GetComponent<PalManager>();
    }

    protected virtual void LiteUpdate()
    {
        
    }

    private IEnumerator LiteUpdateCoroutine()
    {
        while (true)
        {
            // WaitForSeconds uses scaled time, so LiteUpdate stops while the game is paused at a
            // time scale of 0.
            yield return new WaitForSeconds(liteUpdateDeltaTime);

            LiteUpdate();
        }
    }
    
}
