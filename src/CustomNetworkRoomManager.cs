using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;
using Steamworks;
using System.Linq;

public class CustomNetworkRoomManager : NetworkRoomManager
{
    #region Server Callbacks

    /// <summary>
    /// This is called on the server when the server is started - including when a host is started.
    /// </summary>
    public override void OnRoomStartServer() { }

    /// <summary>
    /// This is called on the server when the server is stopped - including when a host is stopped.
    /// </summary>
    public override void OnRoomStopServer() { }

    /// <summary>
    /// This is called on the host when a host is started.
    /// </summary>
    public override void OnRoomStartHost() { }

    /// <summary>
    /// This is called on the host when the host is stopped.
    /// </summary>
    public override void OnRoomStopHost() { }
    #endregion

    #region Room Server Callbacks

    /// <summary>
    /// This is called on the server when a new client connects to the server.
    /// </summary>
    /// <param name="conn">The new connection.</param>
    public override void OnRoomServerConnect(NetworkConnectionToClient conn) { }

    /// <summary>
    /// This is called on the server when a client disconnects.
    /// </summary>
    /// <param name="conn">The connection that disconnected.</param>
    public override void OnRoomServerDisconnect(NetworkConnectionToClient conn) { }

    /// <summary>
    /// This is called on the server when a networked scene finishes loading.
    /// </summary>
    /// <param name="sceneName">Name of the new scene.</param>
    public override void OnRoomServerSceneChanged(string sceneName) { }

    /// <summary>
    /// useful for assigning a different prefab to the player
    /// </summary>
    /// <param name="conn"></param>
    /// <returns></returns>
    public override GameObject OnRoomServerCreateRoomPlayer(NetworkConnectionToClient conn)
    {
        Debug.Log("OnRoomServerCreateRoomPlayer{} ->");

        // The connection id is used directly as the position in the Steam lobby member list.
        int index = conn.connectionId;
        // Queries the lobby stored in SteamRoom.singleton.currentLobbyID, so a lobby must already
        // be created or joined.
        CSteamID cSteamID = SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)SteamRoom.singleton.currentLobbyID, index);
        // Stored as a plain ulong for the SyncVar. CustomPlayerUI casts it back to CSteamID for
        // avatar lookups.
        ulong steamId = (ulong)cSteamID;

        // This is the persona name as this Steam client knows it. It reaches clients through the
        // playerName SyncVar.
        string name = SteamFriends.GetFriendPersonaName(cSteamID);

        // The fields below are set on the server before this method returns, so clients receive
        // them in the spawn data for the room player. The prefab must carry a CustomPlayer.
        GameObject roomPlayerObject = Instantiate(roomPlayerPrefab).gameObject;

        roomPlayerObject.GetComponent<CustomPlayer>().playerName = name;
        roomPlayerObject.GetComponent<CustomPlayer>().playerSteamId = steamId;
        roomPlayerObject.GetComponent<CustomPlayer>().playerConnectionId = index;

        // Runs on the server only. The list gains one entry for each room player created here.
        GameDataManager.singleton.AddPlayerToList(roomPlayerObject);

        

        // Mirror's room manager adds the returned object as this connection's player.
        return roomPlayerObject;
    }


    /// <summary>
    /// This allows customization of the creation of the GamePlayer object on the server.
    /// <para>By default, the gamePlayer is instantiated from the gamePlayer prefab, but this function allows that behaviour to be customized. The object returned from the function will be used to replace the room-player on the server.</para>
    /// </summary>
    /// <param name="conn">The connection the player object is for.</param>
    /// <param name="roomPlayer">The room player object for this connection.</param>
    /// <returns>A new GamePlayer object.</returns>
    public override GameObject OnRoomServerCreateGamePlayer(NetworkConnectionToClient conn, GameObject roomPlayer)
    {
        Debug.Log("OnRoomServerCreateGamePlayer{conn, roomPlayer} ->");
        // Keeps the default, which creates the game player prefab for this connection.
        return base.OnRoomServerCreateGamePlayer(conn, roomPlayer);
    }

    /// <summary>
    /// Called on the server when a client adds a new player with ClientScene.AddPlayer.
    /// <para>The default implementation for this function creates a new player object from the roomPlayer prefab.</para>
    /// </summary>
    /// <param name="conn">Connection from client.</param>
    public override void OnRoomServerAddPlayer(NetworkConnectionToClient conn)
    {
        Debug.Log("OnRoomServerAddPlayer{conn} ->");

        base.OnRoomServerAddPlayer(conn);
    }

    /// <summary>
    /// This is called on the server when it is told that a client has finished switching from the room scene to a game player scene.
    /// </summary>
    /// <param name="conn">The connection of the player.</param>
    /// <param name="roomPlayer">The room player object.</param>
    /// <param name="gamePlayer">The game player object.</param>
    /// <returns>False to not allow this player to replace the room player.</returns>
    public override bool OnRoomServerSceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer, GameObject gamePlayer)
    {
        Debug.Log("OnRoomServerSceneLoadedForPlayer{conn, roomPlayer, gamePlayer} ->");
        // The base result decides whether the game player replaces the room player. False keeps
        // the room player.
        return base.OnRoomServerSceneLoadedForPlayer(conn, roomPlayer, gamePlayer);
    }


    /// <summary>
    /// This is called on the server when all the players in the room are ready.
    /// <para>The default implementation of this function uses ServerChangeScene() to switch to the game player scene. By implementing this callback you can customize what happens when all the players in the room are ready, such as adding a countdown or a confirmation for a group leader.</para>
    /// </summary>
    public override void OnRoomServerPlayersReady()
    {
    }

    /// <summary>
    /// This is called on the server when CheckReadyToBegin finds that players are not ready
    /// <para>May be called multiple times while not ready players are joining</para>
    /// </summary>
    public override void OnRoomServerPlayersNotReady()
    {
    }
    #endregion

    #region Room Client Callbacks

    /// <summary>
    /// This is a hook to allow custom behaviour when the game client enters the room.
    /// </summary>
    public override void OnRoomClientEnter() { }

    /// <summary>
    /// This is a hook to allow custom behaviour when the game client exits the room.
    /// </summary>
    public override void OnRoomClientExit() { }

    /// <summary>
    /// This is called on the client when it connects to server.
    /// </summary>
    public override void OnRoomClientConnect() { }

    /// <summary>
    /// This is called on the client when disconnected from a server.
    /// </summary>
    public override void OnRoomClientDisconnect() { }

    /// <summary>
    /// This is called on the client when a client is started.
    /// </summary>
    public override void OnRoomStartClient() { }

    /// <summary>
    /// This is called on the client when the client stops.
    /// </summary>
    public override void OnRoomStopClient() { }

    /// <summary>
    /// This is called on the client when the client is finished loading a new networked scene.
    /// </summary>
    public override void OnRoomClientSceneChanged() { }

    /// <summary>
    /// Called on the client when adding a player to the room fails.
    /// <para>This could be because the room is full, or the connection is not allowed to have more players.</para>
    /// </summary>
    public override void OnRoomClientAddPlayerFailed() { }
    #endregion

    public override void OnGUI()
    {
        // Calls the base so the room manager's own on-screen GUI still draws when it is enabled.
        base.OnGUI();
    }
}
