using Mirror;
using UnityEngine;


public class CustomNetworkRoomPlayer : NetworkRoomPlayer
{
    private bool avatarReceived;

    #region Start & Stop Callbacks

    public override void OnStartServer() { }

    public override void OnStopServer() { }

    public override void OnStartClient() { }

    public override void OnStopClient() { }

    public override void OnStartLocalPlayer() { }

    public override void OnStartAuthority()
    {
        // RoomController.PlayerSetReady finds the local room player by this exact name. Renaming
        // it breaks the ready button.
        gameObject.name = "LocalRoomPlayerPrefab";
    }

    public override void OnStopAuthority() { }

    #endregion

    #region Room Client Callbacks

    /// <summary>
    /// This is a hook that is invoked on all player objects when entering the room.
    /// <para>Note: isLocalPlayer is not guaranteed to be set until OnStartLocalPlayer is called.</para>
    /// </summary>
    public override void OnClientEnterRoom()
    {
        Debug.Log("OnClientEnterRoom{} ->");
    }

    /// <summary>
    /// This is a hook that is invoked on all player objects when exiting the room.
    /// </summary>
    public override void OnClientExitRoom() { }

    /// <summary>
    /// This is a hook that is invoked on clients for all room player objects when the game object gets a new index value.
    /// </summary>
    public override void IndexChanged(int oldIndex, int newIndex)
    {
    }

    /// <summary>
    /// This is a hook that is invoked on clients when a RoomPlayer switches between ready or not ready.
    /// <para>This function is called when the a client player calls SendReadyToBeginMessage() or SendNotReadyToBeginMessage().</para>
    /// </summary>
    /// <param name="readyState">Whether the player is ready or not.</param>
    public override void ReadyStateChanged(bool oldReadyState, bool newReadyState)
    {
        Debug.Log("READY STATE CHANGE -> " + newReadyState.ToString());
        // Runs on every client for every room player, so each UI row follows its own player's
        // ready flag. It requires a CustomPlayer on the same object.
        GetComponent<CustomPlayer>().UpdatePlayerUiStatus(newReadyState);
    }
    #endregion

    public override void OnGUI() { base.OnGUI(); }

    public void SetReadyStatus(bool status)
    {
        // This is a Mirror command, so it reaches the server only from the object this client has
        // authority over.
        CmdChangeReadyState(status);
    }
}
