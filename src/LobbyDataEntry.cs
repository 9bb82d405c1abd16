/*
 * One lobby-browser row: it shows the lobby name, with "Empty" when the name is blank, and
 * JoinLobby passes its lobby id to SteamRoom.
 */
using UnityEngine;
using Steamworks;
using TMPro;

public class LobbyDataEntry : MonoBehaviour
{

    public CSteamID lobbyId;
    public string lobbyName;
    public TextMeshProUGUI lobbyNameText;

    public void SetLobbyData()
    {
        if (lobbyName == "")
        {
            lobbyNameText.text = "Empty";
        }
        else
        {
            lobbyNameText.text = lobbyName;
        }

    }

    public void JoinLobby()
    {
        SteamRoom.singleton.JoinLobby(lobbyId);
    }
}
