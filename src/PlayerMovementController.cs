/*
 * Renames the object on Start when this client has authority over it, so it can be found by name.
 */
using Mirror;
using UnityEngine;

public class PlayerMovementController : NetworkBehaviour
{
    void Start()
    {
        if (hasAuthority)
        {
            this.gameObject.name = "LocalPlayerPrefab";
        }
    }
}
