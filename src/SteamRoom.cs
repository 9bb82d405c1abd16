/*
 * Connects Steam lobbies to the network manager: HostLobby asks Steam for a public lobby, and when
 * Steam answers, OnLobbyCreated starts the host and stores the host's Steam ID under the lobby key
 * "HostAddress". A player who joins reads that key in OnLobbyEntered, uses it as the network
 * address and starts a client, while the host, which enters its own lobby too, stops there.
 * Listing takes two rounds of callbacks: OnLobbyList stores the lobby IDs and asks for each one's
 * data, and each data answer hands the whole list to ListLobbiesManager. The callbacks are
 * registered in Start and arrive only through SteamAPI.RunCallbacks.
 */
using System.Collections.Generic;
using Mirror;
using Steamworks;
using UnityEngine;

public class SteamRoom : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake takes the singleton; later ones leave it as it is.
    /// </summary>
    public static SteamRoom singleton;
    public ulong currentLobbyID;

    private List<CSteamID> lobbyIDs = new List<CSteamID>();

    protected Callback<LobbyCreated_t> lobbyCreated;
    protected Callback<LobbyEnter_t> lobbyEntered;
    protected Callback<LobbyMatchList_t> lobbyList;
    protected Callback<LobbyDataUpdate_t> lobbyDataUpdated;

    private void Awake()
    {
        if (singleton == null)
        {
            singleton = this;
        }
    }

    void Start()
    {
        lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        lobbyList = Callback<LobbyMatchList_t>.Create(OnLobbyList);
        lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
    }

    public void HostLobby()
    {
        // The lobby's member limit is the network manager's maxConnections.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, NetworkManager.singleton.maxConnections);
    }

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        // Set before the host starts: the room player for the host's own client reads it.
        currentLobbyID = callback.m_ulSteamIDLobby;
        NetworkManager.singleton.StartHost();

        SteamMatchmaking.SetLobbyData((CSteamID)currentLobbyID, "HostAddress", SteamUser.GetSteamID().ToString());
        SteamMatchmaking.SetLobbyData((CSteamID)currentLobbyID, "name", SteamFriends.GetPersonaName());
    }

    public void GetLobbiesList()
    {
        SteamMatchmaking.RequestLobbyList();
    }

    private void OnLobbyList(LobbyMatchList_t callback)
    {
        // Cleared on each new result, so IDs from an earlier listing are dropped.
        lobbyIDs.Clear();
        for (int i = 0; i < callback.m_nLobbiesMatching; i++)
        {
            CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
            lobbyIDs.Add(lobbyId);
            SteamMatchmaking.RequestLobbyData(lobbyId);
        }
    }

    private void OnLobbyDataUpdated(LobbyDataUpdate_t callback)
    {
        // Runs once per lobby data answer, each time with the whole list gathered so far.
        ListLobbiesManager.singleton.DisplayLobbies(lobbyIDs, callback);
    }

    public void JoinLobby(CSteamID lobbyId)
    {
        SteamMatchmaking.JoinLobby(lobbyId);
    }

    private void OnLobbyEntered(LobbyEnter_t callback)
    {
        currentLobbyID = callback.m_ulSteamIDLobby;

        // The host enters its own lobby too, and is already running.
        if (NetworkServer.active)
        {
            return;
        }

        NetworkManager.singleton.networkAddress = SteamMatchmaking.GetLobbyData((CSteamID)currentLobbyID, "HostAddress");
        NetworkManager.singleton.StartClient();
    }

    public void CancelLobby()
    {
        // Leaves the Steam lobby first, then stops the host or the client, chosen by whether the
        // server is running.
        SteamMatchmaking.LeaveLobby((CSteamID)currentLobbyID);

        if (NetworkServer.active)
        {
            NetworkManager.singleton.StopHost();
        }
        else
        {
            NetworkManager.singleton.StopClient();
        }
    }
}
