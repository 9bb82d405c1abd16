using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class GameDataManager : NetworkBehaviour
{

    public static GameDataManager singleton;

    [SyncVar]
    public List<GameObject> playerList = new List<GameObject>();

    private void Awake()
    {
        // The first instance becomes the singleton. Only that object survives scene loads, and its list
        // goes with it; a later copy goes with its scene.
        if (singleton == null)
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void AddPlayerToList(GameObject player)
    {
        // A new list: a SyncVar is sent only when it is assigned, not when its contents change.
        playerList = new List<GameObject>(playerList) { player };
    }

}
