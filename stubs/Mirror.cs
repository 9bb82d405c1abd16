// Stand-in for Mirror, with TCP on 127.0.0.1 in place of a Steam peer-to-peer transport: the host listens at the
// port from the setting MIRROR_PORT (default 7777) and clients connect there, whatever networkAddress holds.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Mirror;

[AttributeUsage(AttributeTargets.Field)]
public class SyncVarAttribute : Attribute
{
    public string hook;
}

/// <summary>
/// Only a marker here; Mirror's weaver makes a [ServerCallback] method return at once when the
/// server isn't active, which this stub doesn't do.
/// </summary>
public class ServerCallbackAttribute : Attribute { }

public static class NetworkServer
{
    public static bool active { get; internal set; }
}

public class NetworkConnectionToClient
{
    public int connectionId;
    internal Link link; // null for the host's own client
    internal uint playerId;
}

record Message(string op, uint id, bool owner = false, string[] values = null);

// One JSON line a message; a thread queues those that arrive, then null when the connection closes.
class Link
{
    readonly TcpClient tcp;
    readonly StreamWriter writer;
    internal readonly ConcurrentQueue<Message> inbox = new ConcurrentQueue<Message>();

    internal Link(TcpClient tcp)
    {
        this.tcp = tcp;
        writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(tcp.GetStream());
        Task.Run(() =>
        {
            try { for (string line; (line = reader.ReadLine()) != null;) inbox.Enqueue(JsonSerializer.Deserialize<Message>(line)); }
            catch (IOException) { }
            inbox.Enqueue(null);
        });
    }

    internal void Send(Message message)
    {
        try { writer.WriteLine(JsonSerializer.Serialize(message)); }
        catch (IOException) { }
    }

    internal void Close() => tcp.Close();
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool isServer { get; internal set; }
    public bool isClient { get; internal set; }
    public bool isLocalPlayer { get; internal set; }
    public bool hasAuthority { get; internal set; }
    public uint netId { get; internal set; }

    public virtual void OnStartServer() { }
    public virtual void OnStopServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStopClient() { }
    public virtual void OnStartLocalPlayer() { }
    public virtual void OnStopLocalPlayer() { }
    public virtual void OnStartAuthority() { }
    public virtual void OnStopAuthority() { }
}

public class NetworkRoomPlayer : NetworkBehaviour
{
    [SyncVar(hook = nameof(ReadyStateChanged))]
    public bool readyToBegin;

    [SyncVar(hook = nameof(IndexChanged))]
    public int index;

    public virtual void ReadyStateChanged(bool oldReadyState, bool newReadyState) { }
    public virtual void IndexChanged(int oldIndex, int newIndex) { }
    public virtual void OnClientEnterRoom() { }
    public virtual void OnClientExitRoom() { }
    public virtual void OnGUI() { }

    // A command: it runs on the server, and only for the client that owns this player.
    public void CmdChangeReadyState(bool readyState) => ((NetworkRoomManager)NetworkManager.singleton).Command(netId, readyState);
}

// The network work is the room manager's: a room is the only kind of network game here.
public abstract class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton;
    public string networkAddress = "localhost";
    public int maxConnections = 100;

    /// <summary>
    /// Every Awake takes the singleton with no check for a manager already there, unlike Mirror,
    /// which by default destroys a second manager and keeps the first.
    /// </summary>
    void Awake() => singleton = this;

    public abstract void StartHost();
    public abstract void StartClient();
    public abstract void StopHost();
    public abstract void StopClient();
}

public class NetworkRoomManager : NetworkManager
{
    public NetworkRoomPlayer roomPlayerPrefab;

    readonly Dictionary<uint, GameObject> spawned = new Dictionary<uint, GameObject>();
    readonly Dictionary<uint, string[]> sent = new Dictionary<uint, string[]>();
    readonly List<NetworkConnectionToClient> connections = new List<NetworkConnectionToClient>();
    TcpListener listener;
    Link toServer;
    uint lastNetId;
    int lastConnectionId;

    static int Port => int.Parse(Environment.GetEnvironmentVariable("MIRROR_PORT") ?? "7777");

    public override void StartHost()
    {
        listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        NetworkServer.active = true;
        lastConnectionId = -1;
        OnRoomStartServer();
        OnRoomStartHost();
        OnRoomStartClient();
        Connect(null);
        OnRoomClientConnect();
        OnRoomClientEnter();
    }

    public override void StartClient()
    {
        // The connection is made at once, and a failure only logs and returns with none of the
        // client hooks run; Mirror connects in the background, runs its start hook anyway and
        // reports a failure as a disconnect.
        try { toServer = new Link(new TcpClient("127.0.0.1", Port)); }
        catch (SocketException e) { Debug.Log(e.Message); return; }
        OnRoomStartClient();
        OnRoomClientConnect();
        OnRoomClientEnter();
    }

    public override void StopHost()
    {
        connections.ToList().ForEach(Disconnect);
        listener.Stop();
        NetworkServer.active = false;
        OnRoomStopHost();
        OnRoomStopClient();
        OnRoomStopServer();
    }

    public override void StopClient()
    {
        if (toServer == null) return;
        toServer.Close();
        toServer = null;
        spawned.Values.ToList().ForEach(Unspawn);
        spawned.Clear();
        OnRoomClientExit();
        OnRoomClientDisconnect();
        OnRoomStopClient();
    }

    void LateUpdate()
    {
        if (NetworkServer.active)
        {
            while (listener.Pending()) Connect(new Link(listener.AcceptTcpClient()));
            foreach (var conn in connections.ToList())
                while (conn.link != null && conn.link.inbox.TryDequeue(out var message))
                    if (message == null) Disconnect(conn);
                    else Command(conn, message.id, bool.Parse(message.values[0]));
            // The SyncVars that changed go to every client; their hooks run on the host too.
            foreach (var (id, player) in spawned.ToList())
            {
                // Values are compared and sent every frame, with no sync interval; Mirror's
                // NetworkBehaviour by default sends changes at most every 0.1 s.
                var values = Values(player);
                if (values.SequenceEqual(sent[id])) continue;
                Sync(player, sent[id], values, true);
                sent[id] = values;
                Send(conn => new Message("sync", id, false, values));
            }
        }
        while (toServer != null && toServer.inbox.TryDequeue(out var message))
            if (message == null) StopClient();
            else if (message.op == "spawn")
            {
                var player = spawned[message.id] = Instantiate(roomPlayerPrefab).gameObject;
                Sync(player, Values(player), message.values, false);
                StartOnClient(player, message.id, message.owner);
            }
            else if (!spawned.TryGetValue(message.id, out var player)) continue;
            else if (message.op == "sync") Sync(player, Values(player), message.values, true);
            else if (spawned.Remove(message.id)) Unspawn(player);
    }

    void Send(Func<NetworkConnectionToClient, Message> message) => connections.ForEach(conn => conn.link?.Send(message(conn)));

    // The host's own client is connection 0, the others count up in order of connection. A newcomer gets the
    // players already there; its own goes to every client.
    void Connect(Link link)
    {
        var conn = new NetworkConnectionToClient { connectionId = ++lastConnectionId, link = link, playerId = ++lastNetId };
        connections.Add(conn);
        OnRoomServerConnect(conn);
        foreach (var (id, player) in spawned) link?.Send(new Message("spawn", id, false, sent[id]));
        var created = spawned[conn.playerId] = OnRoomServerCreateRoomPlayer(conn) ?? Instantiate(roomPlayerPrefab).gameObject;
        sent[conn.playerId] = Values(created);
        foreach (var behaviour in created.GetComponents<NetworkBehaviour>())
        {
            behaviour.isServer = true;
            behaviour.OnStartServer();
        }
        StartOnClient(created, conn.playerId, link == null);
        Send(c => new Message("spawn", conn.playerId, c == conn, sent[conn.playerId]));
        PlayersChanged();
    }

    void Disconnect(NetworkConnectionToClient conn)
    {
        connections.Remove(conn);
        conn.link?.Close();
        if (spawned.Remove(conn.playerId, out var player)) Unspawn(player);
        Send(c => new Message("destroy", conn.playerId));
        OnRoomServerDisconnect(conn);
        PlayersChanged();
    }

    internal void Command(uint id, bool readyState)
    {
        if (NetworkServer.active) Command(connections.Find(c => c.link == null), id, readyState);
        else toServer?.Send(new Message("CmdChangeReadyState", id, false, new[] { readyState.ToString() }));
    }

    void Command(NetworkConnectionToClient from, uint id, bool readyState)
    {
        if (from.playerId != id) return;
        spawned[id].GetComponent<NetworkRoomPlayer>().readyToBegin = readyState;
        PlayersChanged();
    }

    // Numbers the room players in order, then checks whether all of them are ready.
    void PlayersChanged()
    {
        var players = spawned.OrderBy(p => p.Key).Select(p => p.Value.GetComponent<NetworkRoomPlayer>()).ToList();
        for (int i = 0; i < players.Count; i++) players[i].index = i;
        // No minimum player count is checked, unlike Mirror's room manager with its minPlayers;
        // with no players left, All is true on the empty list, so the ready hook runs.
        if (players.All(p => p.readyToBegin)) OnRoomServerPlayersReady();
        else OnRoomServerPlayersNotReady();
    }

    static void StartOnClient(GameObject player, uint id, bool owner)
    {
        var behaviours = player.GetComponents<NetworkBehaviour>();
        foreach (var behaviour in behaviours)
        {
            behaviour.netId = id;
            behaviour.isClient = true;
            behaviour.isLocalPlayer = behaviour.hasAuthority = owner;
            behaviour.OnStartClient();
        }
        if (owner)
        {
            foreach (var behaviour in behaviours) behaviour.OnStartAuthority();
            foreach (var behaviour in behaviours) behaviour.OnStartLocalPlayer();
        }
        player.GetComponent<NetworkRoomPlayer>().OnClientEnterRoom();
    }

    static void Unspawn(GameObject player)
    {
        foreach (var behaviour in player.GetComponents<NetworkBehaviour>())
        {
            if (behaviour.isLocalPlayer) behaviour.OnStopLocalPlayer();
            if (behaviour.hasAuthority) behaviour.OnStopAuthority();
            behaviour.OnStopClient();
            if (behaviour.isServer) behaviour.OnStopServer();
        }
        Destroy(player);
    }

    // Only the SyncVars that are strings, numbers or bools are sent.
    static (NetworkBehaviour behaviour, FieldInfo field)[] SyncVars(GameObject player) =>
        (from behaviour in player.GetComponents<NetworkBehaviour>()
         from field in behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
         where field.IsDefined(typeof(SyncVarAttribute)) && (field.FieldType.IsPrimitive || field.FieldType == typeof(string))
         select (behaviour, field)).ToArray();

    static string[] Values(GameObject player) =>
        SyncVars(player).Select(v => Convert.ToString(v.field.GetValue(v.behaviour), CultureInfo.InvariantCulture)).ToArray();

    // Sets the values that changed, then runs their hooks with the old and the new value.
    static void Sync(GameObject player, string[] before, string[] after, bool hooks)
    {
        var vars = SyncVars(player);
        var changed = Enumerable.Range(0, vars.Length).Where(i => before[i] != after[i]).ToList();
        object Value(int i, string text) => Convert.ChangeType(text, vars[i].field.FieldType, CultureInfo.InvariantCulture);
        changed.ForEach(i => vars[i].field.SetValue(vars[i].behaviour, Value(i, after[i])));
        foreach (int i in changed)
            if (hooks && vars[i].field.GetCustomAttribute<SyncVarAttribute>().hook is { } hook)
                vars[i].behaviour.GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Invoke(vars[i].behaviour, new[] { Value(i, before[i]), Value(i, after[i]) });
    }

    public virtual void OnRoomStartServer() { }
    public virtual void OnRoomStopServer() { }
    public virtual void OnRoomStartHost() { }
    public virtual void OnRoomStopHost() { }
    public virtual void OnRoomServerConnect(NetworkConnectionToClient conn) { }
    public virtual void OnRoomServerDisconnect(NetworkConnectionToClient conn) { }
    public virtual void OnRoomServerSceneChanged(string sceneName) { }
    public virtual GameObject OnRoomServerCreateRoomPlayer(NetworkConnectionToClient conn) => null;
    /// <summary>
    /// Empty here; Mirror's room manager changes to its gameplay scene by default.
    /// </summary>
    public virtual void OnRoomServerPlayersReady() { }
    public virtual void OnRoomServerPlayersNotReady() { }

    // The room never changes scene here, so no game player is made.
    public virtual GameObject OnRoomServerCreateGamePlayer(NetworkConnectionToClient conn, GameObject roomPlayer) => null;
    public virtual void OnRoomServerAddPlayer(NetworkConnectionToClient conn) { }
    public virtual bool OnRoomServerSceneLoadedForPlayer(NetworkConnectionToClient conn, GameObject roomPlayer, GameObject gamePlayer) => true;

    public virtual void OnRoomClientEnter() { }
    public virtual void OnRoomClientExit() { }
    public virtual void OnRoomClientConnect() { }
    public virtual void OnRoomClientDisconnect() { }
    public virtual void OnRoomStartClient() { }
    public virtual void OnRoomStopClient() { }
    public virtual void OnRoomClientSceneChanged() { }
    public virtual void OnRoomClientAddPlayerFailed() { }
    /// <summary>
    /// Draws nothing, where Mirror's room manager draws its room GUI when showRoomGUI is on.
    /// </summary>
    public virtual void OnGUI() { }
}
