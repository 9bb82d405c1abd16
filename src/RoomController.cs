/*
 * Handles the lobby screen's buttons. The ready button toggles a local flag and sends it through
 * the room player found by the name its authority callback gives it. Close hands off to SteamRoom.
 */
using UnityEngine;
using TMPro;

public class RoomController : MonoBehaviour
{

    public static RoomController singleton;
    public bool localPlayerSetReady = false;

    public TextMeshProUGUI readyButton;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        if (singleton == null)
        {
            singleton = this;
        }
    }

    public void PlayerSetReady()
    {
        // The label shows what the next click will do, so it reads the opposite of the new state.
        if (localPlayerSetReady)
        {
            readyButton.text = "Ready";
            localPlayerSetReady = false;
        }
        else
        {
            readyButton.text = "Not Ready";
            localPlayerSetReady = true;
        }

        GameObject.Find("LocalRoomPlayerPrefab").GetComponent<CustomNetworkRoomPlayer>().SetReadyStatus(localPlayerSetReady);
    }

    public void CloseLobby()
    {
        Debug.Log("Close lobby");
        SteamRoom.singleton.CancelLobby();
    }
}
