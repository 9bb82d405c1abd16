/*
 * Switches between the main menu and the lobby browser and fills the browser with one entry per
 * lobby. Opening the browser asks SteamRoom for lobbies. DisplayLobbies gets a list of lobby ids
 * and one lobby-data update, and adds an entry only for ids matching that update. Entries are kept
 * in listOfLobbies so going back can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class ListLobbiesManager : MonoBehaviour
{

    public static ListLobbiesManager singleton;
    public GameObject lobbyDataItemPrefab;

    public GameObject mainMenu;
    public GameObject lobbiesMenu;

    public GameObject lobbyListContent;

    public List<GameObject> listOfLobbies = new List<GameObject>();

    // Awake is called when the script instance is being loaded.
    private void Awake()
    {
        if (singleton == null)
        {
            singleton = this;
        }
    }

    public void GetListOfLobbies()
    {
        mainMenu.SetActive(false);
        lobbiesMenu.SetActive(true);

        SteamRoom.singleton.GetLobbiesList();
    }

    public void BackToMainMenu()
    {
        mainMenu.SetActive(true);
        lobbiesMenu.SetActive(false);

        DestroyLobbies();
    }


    public void DisplayLobbies(List<CSteamID> lobbyIDs, LobbyDataUpdate_t result)
    {
        for (int i=0; i<lobbyIDs.Count; i++)
        {
            // Only the lobby named by this update gets an entry; an id that appears twice in the
            // list gets two.
            if (lobbyIDs[i].m_SteamID == result.m_ulSteamIDLobby)
            {
                GameObject createdLobbyItem = Instantiate(lobbyDataItemPrefab);
                createdLobbyItem.GetComponent<LobbyDataEntry>().lobbyId = lobbyIDs[i];

                createdLobbyItem.GetComponent<LobbyDataEntry>().lobbyName = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "name");

                createdLobbyItem.GetComponent<LobbyDataEntry>().SetLobbyData();
                // SetParent keeps world scale by default, so localScale is reset to one to fit the
                // list layout.
                createdLobbyItem.transform.SetParent(lobbyListContent.transform);
                createdLobbyItem.transform.localScale = Vector3.one;
                listOfLobbies.Add(createdLobbyItem);
            }
        }
    }


    public void DestroyLobbies()
    {
        foreach(GameObject lobbyItem in listOfLobbies)
        {
            Destroy(lobbyItem);
        }
        // Cleared after destroying so the list holds no references to destroyed rows before the
        // next fill.
        listOfLobbies.Clear();
    }
}
