using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class CustomPlayer : NetworkBehaviour
{
    [Header("Player UI")]
    public GameObject playerUIPrefab;

    public List<CustomPlayer> playersList = new List<CustomPlayer>();

    private GameObject playerUIObject;
    private CustomPlayerUI playerUI;
    private bool avatarReceived;


    #region SyncVar Hooks
    public event Action<string> OnPlayerNameChanged;
    public event Action<bool> OnPlayerStatusChanged;
    public event Action<Texture2D> OnPlayerImageChanged;
    public event Action<ulong> OnPlayerSteamIdChanged;


    [Header("SyncVars")]
    [SyncVar(hook = nameof(PlayerNameChanged))]
    public string playerName = "Player";

    [SyncVar(hook = nameof(PlayerStatusChanged))]
    public bool playerStatus;

    [SyncVar(hook = nameof(PlayerImageChanged))]
    public Texture2D playerImage;

    [SyncVar]
    public ulong playerSteamId;

    [SyncVar]
    public int playerConnectionId;


    void PlayerNameChanged(string _, string newPlayerName)
    {
        OnPlayerNameChanged?.Invoke(newPlayerName);
    }

    void PlayerStatusChanged(bool _, bool newPlayerStatus)
    {
        OnPlayerStatusChanged?.Invoke(newPlayerStatus);
    }

    void PlayerImageChanged(Texture2D _, Texture2D newPlayerImage)
    {
        OnPlayerImageChanged?.Invoke(newPlayerImage);
    }

    void PlayerSteamIdChanged(ulong _, ulong newPlayerSteamId)
    {
        Debug.Log("PlayerSteamIdChanged{} ->");
        OnPlayerSteamIdChanged?.Invoke(playerSteamId);
    }

    #endregion


    #region Status callbacks from UI

    public void UpdatePlayerUiStatus(bool status)
    {
        // Called on clients from ReadyStateChanged. The write changes only the local copy, so the
        // event is raised directly to refresh the row.
        playerStatus = status;
        OnPlayerStatusChanged?.Invoke(status);
    }
    #endregion


    #region Start & Stop Callbacks

    /// <summary>
    /// This is invoked for NetworkBehaviour objects when they become active on the server.
    /// <para>This could be triggered by NetworkServer.Listen() for objects in the scene, or by NetworkServer.Spawn() for objects that are dynamically created.</para>
    /// <para>This will be called for objects on a "host" as well as for object on a dedicated server.</para>
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Each player keeps its own list, so here the list holds only itself.
        playersList.Add(this);

        // Calls UpdateData every second, first after a one-second delay. OnStopServer cancels it.
        InvokeRepeating(nameof(UpdateData), 1, 1);
    }

    [ServerCallback]
    internal static void ResetPlayerNumbers()
    {
    }

    /// <summary>
    /// This function is called on the server every second by InvokeRepeating.
    /// </summary>
    [ServerCallback]
    void UpdateData()
    {
    }

    /// <summary>
    /// This is invoked on behaviours when the server has stopped.
    /// </summary>
    public override void OnStopServer()
    {
        CancelInvoke();
        playersList.Remove(this);
    }


    /// <summary>
    /// Called on every NetworkBehaviour when it is activated on a client.
    /// </summary>
    public override void OnStartClient()
    {
        Debug.Log("OnStartClient{} -> ");

        // Needs CustomCanvasUI.instance to be awake and a CustomPlayerUI on the prefab. Every
        // client builds one row per player.
        playerUIObject = Instantiate(playerUIPrefab, CustomCanvasUI.instance.playersPanel);
        playerUI = playerUIObject.GetComponent<CustomPlayerUI>();

        // Plain assignment replaces any earlier subscribers, so the UI row is the only listener.
        OnPlayerNameChanged = playerUI.OnPlayerNameChanged;
        OnPlayerStatusChanged = playerUI.OnPlayerStatusChanged;
        OnPlayerImageChanged = playerUI.OnPlayerImageChanged;
        OnPlayerSteamIdChanged = playerUI.OnPlayerSteamIdChanged;

        // Pushes the values received before the delegates existed, so the row starts filled in.
        // The Steam ID call also starts the avatar lookup.
        OnPlayerNameChanged(playerName);
        OnPlayerStatusChanged(playerStatus);
        OnPlayerImageChanged(playerImage);
        OnPlayerSteamIdChanged(playerSteamId);
    }

    /// <summary>
    /// Called when the local player object has been set up.
    /// <para>This happens after OnStartClient(), as it is triggered by an ownership message from the server.</para>
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        Debug.Log("OnStartLocalPlayer{} -> " + GetComponent<CustomNetworkRoomPlayer>().index);
        // Relies on OnStartClient having already run to create playerUI.
        playerUI.SetLocalPlayer();

        // Only the local player's object opens the main panel.
        CustomCanvasUI.instance.mainPanel.gameObject.SetActive(true);
    }

    public override void OnStopLocalPlayer()
    {
        
    }

    /// <summary>
    /// This is invoked on clients when the server has caused this object to be destroyed.
    /// <para>This can be used as a hook to invoke effects or do client specific cleanup.</para>
    /// </summary>
    public override void OnStopClient()
    {
        // Cleared before the row is destroyed so a late hook cannot write into the destroyed UI.
        OnPlayerNameChanged = null;
        OnPlayerStatusChanged = null;
        OnPlayerImageChanged = null;
        OnPlayerSteamIdChanged = null;

        Destroy(playerUIObject);
    }

    #endregion
}
