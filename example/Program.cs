// The Unity host's part: builds the lobby scene with the inspector's wiring, runs frames about 60 a second,
// turns typed commands into the scene's button clicks and prints the screen whenever it changes.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Prefabs are kept under an inactive holder, so they don't wake.
var prefabs = new GameObject("Prefabs");
prefabs.SetActive(false);

var row = Make("PlayerRow", prefabs.transform).AddComponent<CustomPlayerUI>();
row.profilePic = Make("Avatar", row.transform).AddComponent<RawImage>();
row.playerNameText = Text("PlayerName", row.transform);
row.playerStatusText = Text("Status", row.transform);

var roomPlayer = Make("RoomPlayer", prefabs.transform).AddComponent<CustomNetworkRoomPlayer>();
roomPlayer.gameObject.AddComponent<CustomPlayer>().playerUIPrefab = row.gameObject;

var entry = Make("LobbyEntry", prefabs.transform).AddComponent<LobbyDataEntry>();
entry.lobbyNameText = Text("LobbyName", entry.transform);

var networkManager = new GameObject("NetworkManager");
networkManager.AddComponent<CustomNetworkRoomManager>().roomPlayerPrefab = roomPlayer;
networkManager.AddComponent<SteamRoom>();
new GameObject("GameDataManager").AddComponent<GameDataManager>();

var canvas = new GameObject("Canvas", typeof(RectTransform));
var canvasUI = canvas.AddComponent<CustomCanvasUI>();
var lobbies = canvas.AddComponent<ListLobbiesManager>();
lobbies.lobbyDataItemPrefab = entry.gameObject;
lobbies.mainMenu = Make("MainMenu", canvas.transform);
// LobbiesMenu and MainPanel start inactive, so Screen leaves them and everything under them out
// until something activates them.
lobbies.lobbiesMenu = Make("LobbiesMenu", canvas.transform, false);
lobbies.lobbyListContent = Make("Content", lobbies.lobbiesMenu.transform);
canvasUI.mainPanel = (RectTransform)Make("MainPanel", canvas.transform, false).transform;
canvasUI.playersPanel = (RectTransform)Make("PlayersPanel", canvasUI.mainPanel).transform;
// The ready button is a text object labelled Ready under the main panel, so it is printed only
// while that panel is active.
canvas.AddComponent<RoomController>().readyButton = Text("ReadyButton", canvasUI.mainPanel, "Ready");

var commands = new ConcurrentQueue<string>();
// Console.ReadLine blocks, so it runs on its own thread and passes lines over through the queue;
// when input ends, the queued quit stops the loop, and as a background thread it doesn't keep the
// process alive.
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) commands.Enqueue(line);
    commands.Enqueue("quit");
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
string shown = null;
while (true)
{
    // Sleeps about 16 ms on top of the frame's own work; the stopwatch, not this figure, gives the
    // time passed to the frame.
    Thread.Sleep(16);
    try
    {
        // At most one command is handled a frame; the rest wait in the queue.
        if (commands.TryDequeue(out var command))
        {
            // A blank line splits into no words, so FirstOrDefault gives null and Click prints the
            // help line.
            var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.FirstOrDefault() == "quit") break;
            Click(words);
        }
        // The seconds since the clock last restarted, for example about 0.017, become the frame's
        // deltaTime.
        StandIn.Frame((float)clock.Elapsed.TotalSeconds);
        clock.Restart();
        // Steam callbacks run after the frame, so what they change shows in the screen printed
        // below.
        SteamAPI.RunCallbacks();
    }
    catch (Exception e)
    {
        Console.WriteLine(e);
    }
    var screen = Screen(canvas.transform, "");
    // Printed only when the text differs from the last one shown, so a scene that hasn't changed
    // prints nothing.
    if (screen != shown) Console.Write("=== screen\n" + (shown = screen) + "=== end\n");
}

void Click(string[] words)
{
    switch (words.FirstOrDefault())
    {
        case "host": SteamRoom.singleton.HostLobby(); break;
        case "lobbies": lobbies.GetListOfLobbies(); break;
        case "back": lobbies.BackToMainMenu(); break;
        // N counts from 1: join 1 picks the first entry of listOfLobbies.
        case "join": lobbies.listOfLobbies[int.Parse(words[1]) - 1].GetComponent<LobbyDataEntry>().JoinLobby(); break;
        case "ready": RoomController.singleton.PlayerSetReady(); break;
        case "close": RoomController.singleton.CloseLobby(); break;
        default: Console.WriteLine("commands: host, lobbies, back, join N, ready, close, quit"); break;
    }
}

static GameObject Make(string name, Transform parent, bool active = true)
{
    // Every object gets a RectTransform, and its active state is set before it is parented, so one
    // made inactive never counts as active under its parent, even for a moment; the caller adds
    // the components afterwards.
    var made = new GameObject(name, typeof(RectTransform));
    made.SetActive(active);
    made.transform.SetParent(parent);
    return made;
}

static TextMeshProUGUI Text(string name, Transform parent, string text = "")
{
    var made = Make(name, parent).AddComponent<TextMeshProUGUI>();
    made.text = text;
    return made;
}

// The active objects, each text with its colour and each image with its size.
static string Screen(Transform at, string indent)
{
    // The object passed in is always written, active or not; only children are filtered, so for
    // the starting Canvas the output has Canvas and MainMenu lines but nothing for LobbiesMenu or
    // MainPanel.
    var line = new StringBuilder(indent + at.gameObject.name);
    // The colour is written with the Color's own ToString.
    if (at.GetComponent<TextMeshProUGUI>() is { } text) line.Append($" \"{text.text}\" {text.color}");
    if (at.GetComponent<RawImage>() is { } image) line.Append(image.texture == null ? " [no image]" : $" [{image.texture.width}x{image.texture.height}]");
    line.Append('\n');
    // Each level indents two more spaces, and the recursion stops at an inactive child, so its
    // whole subtree is left out.
    foreach (Transform child in at)
        if (child.gameObject.activeSelf) line.Append(Screen(child, indent + "  "));
    return line.ToString();
}
