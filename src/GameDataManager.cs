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
        // The first instance becomes the singleton. The object survives scene loads, and its list
        // goes with it.
        if (singleton == null)
        {
            singleton = this;
        }

        DontDestroyOnLoad(gameObject);
    }

    public void AddPlayerToList(GameObject player)
    {
        playerList.Add(player);
    }

}
